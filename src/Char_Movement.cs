/*
 * Builds and serializes the parameter objects that describe a character movement command, computes
 * formation offsets between characters, picks a moving animation from the character's current
 * speed, and turns player input into MoveToward commands. CreateCommandParams maps a movement type
 * to an empty parameter subclass, while each subclass's MakeParams fills a fresh instance
 * directly. Every ImportFromJsonObject and ExportToJsonObject override calls the base version
 * first and then handles its own keys. MoveToTargetCharacterFormationParams gets its starting
 * direction from CharacterFormationUtil. CharacterMovingAnimAsist needs OwnerCharacter set before
 * its init call, and CharacterMovingControlAsist reads back the active MoveToward params to decide
 * whether to reissue the command.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Holds the movement parameter types and the factory that creates them by movement type, and keeps
/// no state of its own.
/// </summary>
public class InternalMovement {
	#region Constructor
	public InternalMovement() {
	}
	#endregion
	// ----------------------------------------------------
	// Create Command Internal Params from CharacterParams
	// ----------------------------------------------------
	public static CommandParams CreateCommandParams(CharacterMovement.MOVEMENT_TYPE movementType) {
		// Only MoveToward, MoveToPosition, MoveToAxisPosition, MoveToCharacterFormation and
		// MoveToTargetCharacterFormation get an instance. None, Idle, Push, LocateToPosition and
		// any unlisted value return null, so callers must check for it. The instance has default
		// fields, which can then be filled, for example by ImportFromJsonObject.
		CommandParams	newParams = null;
		switch(movementType) {
		case CharacterMovement.MOVEMENT_TYPE.None:
		case CharacterMovement.MOVEMENT_TYPE.Idle:
			break;
		case CharacterMovement.MOVEMENT_TYPE.Push:
			break;
		case CharacterMovement.MOVEMENT_TYPE.MoveToward:
			 newParams = new MoveTowardParams();
			break;
		case CharacterMovement.MOVEMENT_TYPE.MoveToPosition:
			 newParams = new MoveToPositionParams();
			break;
		case CharacterMovement.MOVEMENT_TYPE.MoveToAxisPosition:
			 newParams = new MoveToAxisPositionParams();
			break;
		case CharacterMovement.MOVEMENT_TYPE.MoveToCharacterFormation:
			 newParams = new MoveToCharacterFormationParams();
			break;
		case CharacterMovement.MOVEMENT_TYPE.MoveToTargetCharacterFormation:
			 newParams = new MoveToTargetCharacterFormationParams();
			break;
		case CharacterMovement.MOVEMENT_TYPE.LocateToPosition:
			break;
		}
		return(newParams);
	}

	// ------------------------
	// Internal movement params
	// ------------------------
	public class CommandParams {
		/// <summary>
		/// Each subclass's MakeParams sets MovementType to match the subclass, and it is written to
		/// JSON as its enum name.
		/// </summary>
		public CharacterMovement.MOVEMENT_TYPE	MovementType;
		public float	DoneOnArrivedRadius;
		public float	DoneOnTimeAfter;
		public float	Speed;
		/// <summary>
		/// Treated as a unit vector because ComputeInitialForce scales it by Speed. MoveToPosition
		/// and MoveToTargetCharacterFormation build it with normalized; the other MakeParams store
		/// it as passed in.
		/// </summary>
		public Vector3	InitialUnitDirection;
		public bool		IgnoreYDistance;
		public CharacterMovement.FLIP_COMMAND_TYPE	FlipType;
		#region Constructor
		public CommandParams() {
		}
		#endregion
		/// <summary>
		/// Scales the direction by Speed. For example, direction (1,0,0) with Speed 3 gives
		/// (3,0,0), and a zero direction gives zero force.
		/// </summary>
		public Vector3	ComputeInitialForce() {
			return(InitialUnitDirection * Speed);
		}
		/// <summary>
		/// Copies only the seven base fields. Fields declared by subclasses stay unchanged on both
		/// objects, so use Duplicate for a full copy.
		/// </summary>
		public void	CopyBaseParamsTo(CommandParams targetParams) {
			{
				targetParams.MovementType			= MovementType;
				targetParams.DoneOnArrivedRadius	= DoneOnArrivedRadius;
				targetParams.DoneOnTimeAfter		= DoneOnTimeAfter;
				targetParams.Speed					= Speed;
				targetParams.InitialUnitDirection	= InitialUnitDirection;
				targetParams.IgnoreYDistance		= IgnoreYDistance;
				targetParams.FlipType				= FlipType;
			}
		}
		/// <summary>
		/// MemberwiseClone allocates an object of the runtime type, so subclass fields are copied
		/// and the overrides can return this result as is. The copy is shallow, so references such
		/// as TargetCharacter point to the same object.
		/// </summary>
		public virtual CommandParams	Duplicate() {
			return((CommandParams) MemberwiseClone());
		}
		/// <summary>
		/// Enums are written as their names and the direction goes through Vector3JSONObject.
		/// Subclasses add their own keys to the returned object.
		/// </summary>
		public	virtual JSONObject ExportToJsonObject() {
			JSONObject	jsonParams = new JSONObject();
			jsonParams.AddField("MovementType", MovementType.ToString());
			jsonParams.AddField("DoneOnArrivedRadius", DoneOnArrivedRadius);
			jsonParams.AddField("DoneOnTimeAfter", DoneOnTimeAfter);
			jsonParams.AddField("Speed", Speed);
			jsonParams.AddField("InitialUnitDirection", Vector3JSONObject.ToJSONObject(InitialUnitDirection));
			jsonParams.AddField("IgnoreYDistance", IgnoreYDistance);
			jsonParams.AddField("FlipType", FlipType.ToString());
			return(jsonParams);
		}
		public	virtual void ImportFromJsonObject(JSONObject jsonParams) {
			// Reads the keys written by ExportToJsonObject. Missing float or bool fields fall back
			// to 0 or false. Both enum fields must hold a member name, because Enum.Parse throws
			// on the empty default or on an unknown name.
			string	strTemp = string.Empty;
			jsonParams.GetField(ref strTemp, "MovementType", string.Empty);
			MovementType = (CharacterMovement.MOVEMENT_TYPE) Enum.Parse(typeof(CharacterMovement.MOVEMENT_TYPE), strTemp);
			jsonParams.GetField(ref DoneOnArrivedRadius, "DoneOnArrivedRadius", 0.0f);
			jsonParams.GetField(ref DoneOnTimeAfter, "DoneOnTimeAfter", 0.0f);
			jsonParams.GetField(ref Speed, "Speed", 0.0f);
			JSONObject	jsonVector3 = jsonParams.GetField("InitialUnitDirection");
			// If the InitialUnitDirection lookup yields null, Vector3FromJSONObject turns it into
			// Vector3.zero.
			InitialUnitDirection = this.Vector3FromJSONObject(jsonVector3);
			jsonParams.GetField(ref IgnoreYDistance, "IgnoreYDistance", false);
			// strTemp is cleared before the second read so it does not start out holding the
			// MovementType name.
			strTemp = string.Empty;
			jsonParams.GetField(ref strTemp, "FlipType", string.Empty);
			FlipType = (CharacterMovement.FLIP_COMMAND_TYPE) Enum.Parse(typeof(CharacterMovement.FLIP_COMMAND_TYPE), strTemp);
		}
		// ---------------------------
		// Json Exporting Importing : Json Encoding Utils
		// ---------------------------
		public JSONObject	SkillToJSONObject(Skill skill) {
			// A skill is stored by its GameObject name, and null is stored as an empty string.
			// SkillFromJSONObject reverses this with a name lookup on the owner.
			if(skill == null)
			{
				return(JSONObject.StringObject(string.Empty));
			}
			return(JSONObject.StringObject(skill.gameObject.name));
		}
		public	Skill	SkillFromJSONObject(Character ownerCharacter, JSONObject jsonSkill) {
			// Without an owner the result is null, because skills are resolved only among those
			// attached to ownerCharacter.
			if(ownerCharacter == null)
			{
				return(null);
			}
			return(ownerCharacter.FindAttachedSkill(jsonSkill.str));
		}
		public JSONObject	CharacterOwnedSkillToJSONObject(Character.CharacterOwnedSkill characterOwndSkill) {
			// An owned skill is encoded as an object holding the skill tree name and its
			// ChainCount. Null becomes an empty string value instead of an object.
			if(characterOwndSkill == null)
			{
				return(JSONObject.StringObject(string.Empty));
			}
			JSONObject	jsonSkillChain = new JSONObject();
			jsonSkillChain.AddField("SkillTree", characterOwndSkill.SkillTreeDataPrefab.FindSkillTree().name);
			jsonSkillChain.AddField("ChainCount", characterOwndSkill.ChainSkillInfoPrefab.ChainCount);
			return(jsonSkillChain);
		}
		public Character.CharacterOwnedSkill	CharacterOwnedSkillFromJSONObject(Character ownerCharacter, JSONObject jsonOwndSkill) {
			// Missing keys fall back to an empty name and a count of 0 before the pair is looked
			// up on the owner.
			if(ownerCharacter == null)
			{
				return(null);
			}
			string	skillTreeName = string.Empty;
			int		chainCount = 0;
			jsonOwndSkill.GetField(ref skillTreeName, "SkillTree", string.Empty);
			jsonOwndSkill.GetField(ref chainCount, "ChainCount", 0);
			return(ownerCharacter.FindCharacterOnwedSkill(skillTreeName, chainCount));
		}
		public JSONObject	CharacterToJSONObject(Character character) {
			// Characters are stored by character_id, and a null character is written as id 0.
			ulong	characterId = 0;
			if(character != null)
			{
				characterId = character.CharacterGameData.character_id;
			}
			return(new JSONObject(characterId));
		}
		public	Character	CharacterFromJSONObject(JSONObject jsonCharacter) {
			// The id is resolved through the SpawnedCharacters registry, so the result depends on
			// which characters are spawned at import time.
			if(jsonCharacter == null)
			{
				return(null);
			}
			ulong	characterId = jsonCharacter.ToUlong();
			SpawnedCharacters	spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
			return(spawnedCharacters.FindCharacter(characterId));
		}
		// ---------------------------
		// Json Exporting Importing : Json Encoding Utils (GameObject)
		// ---------------------------
		public JSONObject	ActorToJSONObject(GameObject actorObject) {
			// An actor is encoded through its Character component. A GameObject without one is
			// therefore written as id 0, the same as null.
			if(actorObject == null)
			{
				return(this.CharacterToJSONObject(null));
			}
			return(this.CharacterToJSONObject(actorObject.GetComponent<Character>()));
		}
		public	GameObject	ActorFromJSONObject(JSONObject jsonActor) {
			// Returns null when the id does not resolve to a character, and otherwise that
			// character's GameObject.
			if(jsonActor == null)
			{
				return(null);
			}
			Character	character = this.CharacterFromJSONObject(jsonActor);
			if(character == null)
			{
				return(null);
			}
			return(character.gameObject);
		}
		// ---------------------------
		// JsonEncoding Params
		// ---------------------------
		public JSONObject	Vector3ToJSONObject(Vector3 vector3) {
			return(Vector3JSONObject.ToJSONObject(vector3));
		}
		public Vector3	Vector3FromJSONObject(JSONObject jsonVector3) {
			// Null input gives Vector3.zero instead of being passed to the converter.
			if(jsonVector3 == null)
			{
				return(Vector3.zero);
			}
			return(Vector3JSONObject.ToVector3(jsonVector3));
		}
	}
	/// <summary>
	/// Carries only the base fields; its overrides just forward to CommandParams.
	/// </summary>
	public class MoveTowardParams : InternalMovement.CommandParams {
		#region Constructor
		public MoveTowardParams() {
		}
		#endregion
		// ---------------------------
		// Make Params
		// ---------------------------
		public	static MoveTowardParams	MakeParams(Vector3 towardUnitDir,
												   float speed,
												   float doneOnArrivedRadius,
												   float doneOnTimeAfter,
											       bool ignoreYDistance,
												   CharacterMovement.FLIP_COMMAND_TYPE flipType) {
			// Speed and direction are stored as given, and towardUnitDir is not normalized here.
			MoveTowardParams newParams = new MoveTowardParams();
			newParams.MovementType= CharacterMovement.MOVEMENT_TYPE.MoveToward;
			newParams.InitialUnitDirection = towardUnitDir;
			newParams.Speed = speed;
			newParams.DoneOnArrivedRadius = doneOnArrivedRadius;
			newParams.DoneOnTimeAfter = doneOnTimeAfter;
			newParams.IgnoreYDistance = ignoreYDistance;
			newParams.FlipType = flipType;
			return(newParams);
		}
		public override CommandParams	Duplicate() {
			return (base.Duplicate());
		}
		// ---------------------------
		// Json Exporting Importing
		// ---------------------------
		public override JSONObject	ExportToJsonObject() {
			return(base.ExportToJsonObject());
		}
		public	override void	ImportFromJsonObject(JSONObject jsonParams) {
			base.ImportFromJsonObject(jsonParams);
		}
	}
	/// <summary>
	/// Describes a move toward a fixed point, with StartingLocation recording where the move began.
	/// </summary>
	public class MoveToPositionParams : InternalMovement.CommandParams {
		public Vector3	TargetLocation;
		public Vector3	StartingLocation;
		#region Constructor
		public MoveToPositionParams() {
		}
		#endregion
		// ---------------------------
		// Make Params
		// ---------------------------
		public	static MoveToPositionParams	MakeParams(Vector3 currentLocation,
												       Vector3 targetLocation,
													   float speed,
													   float doneOnArrivedRadius,
													   float doneOnTimeAfter,
													   bool ignoreYDistance,
													   CharacterMovement.FLIP_COMMAND_TYPE flipType) {
			MoveToPositionParams newParams = new MoveToPositionParams();
			newParams.MovementType = CharacterMovement.MOVEMENT_TYPE.MoveToPosition;
			newParams.Speed = speed;
			newParams.TargetLocation = targetLocation;
			newParams.StartingLocation = currentLocation;
			newParams.IgnoreYDistance = ignoreYDistance;
			newParams.DoneOnArrivedRadius = doneOnArrivedRadius;
			newParams.DoneOnTimeAfter = doneOnTimeAfter;
			newParams.FlipType = flipType;
			// The direction is derived from the two points: from (0,0,0) to (3,0,4) it is
			// (0.6,0,0.8). With equal points Unity's normalized returns a zero vector, so
			// ComputeInitialForce also gives zero.
			newParams.InitialUnitDirection = (targetLocation - currentLocation).normalized;
			return(newParams);
		}
		public override CommandParams Duplicate() {
			// The base MemberwiseClone already copies TargetLocation and StartingLocation.
			CommandParams	newParams = base.Duplicate();
			return(newParams);
		}
		// ---------------------------
		// Json Exporting Importing
		// ---------------------------
		public override JSONObject ExportToJsonObject() {
			// Both points are added after the base fields, under the same keys that
			// ImportFromJsonObject reads.
			JSONObject	jsonParams = base.ExportToJsonObject();
			jsonParams.AddField("TargetLocation", Vector3ToJSONObject(TargetLocation));
			jsonParams.AddField("StartingLocation", Vector3ToJSONObject(StartingLocation));
			return(jsonParams);
		}
		public override void ImportFromJsonObject(JSONObject jsonParams) {
			base.ImportFromJsonObject(jsonParams);
			// A point whose lookup is null becomes Vector3.zero through Vector3FromJSONObject.
			TargetLocation = Vector3FromJSONObject(jsonParams.GetField("TargetLocation"));
			StartingLocation = Vector3FromJSONObject(jsonParams.GetField("StartingLocation"));
		}
	}
	/// <summary>
	/// Unlike MoveToPositionParams, the direction is passed in rather than derived from
	/// TargetLocation, and no starting point is kept.
	/// </summary>
	public class MoveToAxisPositionParams : InternalMovement.CommandParams {
		public Vector3	TargetLocation;
		#region Constructor
		public MoveToAxisPositionParams() {
		}
		#endregion
		// ---------------------------
		// Make Params
		// ---------------------------
		public	static MoveToAxisPositionParams	MakeParams(Vector3 towardUnitDir,
				                                           Vector3 targetLocation,
														   float speed,
														   float doneOnArrivedRadius,
														   float doneOnTimeAfter,
														   bool ignoreYDistance,
														   CharacterMovement.FLIP_COMMAND_TYPE flipType) {
			MoveToAxisPositionParams newParams = new MoveToAxisPositionParams();
			newParams.MovementType= CharacterMovement.MOVEMENT_TYPE.MoveToAxisPosition;
			newParams.Speed = speed;
			newParams.InitialUnitDirection = towardUnitDir;
			newParams.TargetLocation = targetLocation;
			newParams.DoneOnArrivedRadius = doneOnArrivedRadius;
			newParams.DoneOnTimeAfter = doneOnTimeAfter;
			newParams.IgnoreYDistance = ignoreYDistance;
			newParams.FlipType = flipType;
			return(newParams);
		}
		public override CommandParams	Duplicate() {
			CommandParams	newParams = base.Duplicate();
			return(newParams);
		}
		// ---------------------------
		// Json Exporting Importing
		// ---------------------------
		public override JSONObject ExportToJsonObject() {
			JSONObject	jsonParams = base.ExportToJsonObject();
			jsonParams.AddField("TargetLocation", Vector3ToJSONObject(TargetLocation));
			return(jsonParams);
		}
		public override void ImportFromJsonObject(JSONObject jsonParams) {
			base.ImportFromJsonObject(jsonParams);
			TargetLocation = Vector3FromJSONObject(jsonParams.GetField("TargetLocation"));
		}
	}
	public class MoveToCharacterFormationParams : InternalMovement.CommandParams {
		/// <summary>
		/// Two extra speeds are kept next to the base Speed and exported under their own keys.
		/// </summary>
		public float	LeaderSpeed;
		public float	TracingSpeed;
		#region Constructor
		public MoveToCharacterFormationParams() {
		}
		#endregion
		// ---------------------------
		// Make Params
		// ---------------------------
		public	static MoveToCharacterFormationParams	MakeParams(Vector3 towardUnitDir,
				                                           float speed,
														   float tracingSpeed,
														   float doneOnArrivedRadius,
														   float doneOnTimeAfter,
														   bool ignoreYDistance,
														   CharacterMovement.FLIP_COMMAND_TYPE flipType) {
			MoveToCharacterFormationParams newParams = new MoveToCharacterFormationParams();
			newParams.MovementType = CharacterMovement.MOVEMENT_TYPE.MoveToCharacterFormation;
			newParams.Speed = speed;
			// LeaderSpeed starts out equal to Speed, while TracingSpeed is set on its own.
			newParams.LeaderSpeed = speed;
			newParams.TracingSpeed = tracingSpeed;
			newParams.InitialUnitDirection = towardUnitDir;
			newParams.DoneOnArrivedRadius = doneOnArrivedRadius;
			newParams.DoneOnTimeAfter = doneOnTimeAfter;
			newParams.IgnoreYDistance = ignoreYDistance;
			newParams.FlipType = flipType;
			return(newParams);
		}
		public override CommandParams	Duplicate() {
			CommandParams	newParams = base.Duplicate();
			return(newParams);
		}
		// ---------------------------
		// Json Exporting Importing
		// ---------------------------
		public override JSONObject ExportToJsonObject() {
			JSONObject	jsonParams = base.ExportToJsonObject();
			jsonParams.AddField("LeaderSpeed", LeaderSpeed);
			jsonParams.AddField("TracingSpeed", TracingSpeed);
			return(jsonParams);
		}
		public override void ImportFromJsonObject(JSONObject jsonParams) {
			base.ImportFromJsonObject(jsonParams);
			jsonParams.GetField(ref LeaderSpeed, "LeaderSpeed", 0.0f);
			jsonParams.GetField(ref TracingSpeed, "TracingSpeed", 0.0f);
		}
	}
	public class MoveToTargetCharacterFormationParams : InternalMovement.CommandParams {
		/// <summary>
		/// Only the target character is stored, and in JSON only its character_id.
		/// </summary>
		public Character TargetCharacter;
		#region Constructor
		public MoveToTargetCharacterFormationParams() {
		}
		#endregion
		// ---------------------------
		// Make Params
		// ---------------------------
		public	static MoveToTargetCharacterFormationParams	MakeParams(Character targetCharacter,
					                                                   Character ownerCharacter,
					                                                   float speed,
					                                                   float doneOnArrivedRadius,
					                                                   float doneOnTimeAfter,
					                                                   bool ignoreYDistance,
					                                                   CharacterMovement.FLIP_COMMAND_TYPE flipType) {
			MoveToTargetCharacterFormationParams newParams = new MoveToTargetCharacterFormationParams();
			// ---------------------------------
			// Compute Tracing Tartget Direction
			// ---------------------------------
			Vector3	tracingMotion = CharacterFormationUtil.ComputeCharacterFormationTracingMotion(targetCharacter, ownerCharacter);
			// The direction is the normalized vector from the owner to its formation position
			// beside the target, computed once when the params are made. It is zero when the owner
			// already stands there.
			Vector3	towardUnitDir = tracingMotion.normalized;
			// --------------
			// Set New Params
			// --------------
			newParams.MovementType = CharacterMovement.MOVEMENT_TYPE.MoveToTargetCharacterFormation;
			newParams.Speed = speed;
			newParams.InitialUnitDirection = towardUnitDir;
			newParams.TargetCharacter = targetCharacter;
			newParams.IgnoreYDistance = ignoreYDistance;
			// --------------
			newParams.DoneOnArrivedRadius = doneOnArrivedRadius;
			newParams.DoneOnTimeAfter = doneOnTimeAfter;
			newParams.IgnoreYDistance = ignoreYDistance;
			newParams.FlipType = flipType;
			return(newParams);
		}
		public override CommandParams	Duplicate() {
			CommandParams	newParams = base.Duplicate();
			return(newParams);
		}
		// ---------------------------
		// Json Exporting Importing
		// ---------------------------
		public override JSONObject ExportToJsonObject() {
			JSONObject	jsonParams = base.ExportToJsonObject();
			// TargetCharacter is written as its character_id, or 0 when it is null.
			jsonParams.AddField("TargetCharacter", CharacterToJSONObject(TargetCharacter));
			return(jsonParams);
		}
		public override void ImportFromJsonObject(JSONObject jsonParams) {
			base.ImportFromJsonObject(jsonParams);
			// Only the id is read back, so the field refers to whichever spawned character has
			// that id at import time.
			TargetCharacter = CharacterFromJSONObject(jsonParams.GetField("TargetCharacter"));
		}
	}
}
/// <summary>
/// Formation math that turns the points from GetParentFormationPoint into offsets and world-space
/// motions, negating x when a formation is flipped.
/// </summary>
public	class	CharacterFormationUtil {
	#region Constructor
	public CharacterFormationUtil() {
	}
	#endregion
	// ------------------------------
	// Compute Character Position in Formation based on Character
	// ------------------------------
	public	static	Vector3	ComputeCharacterFormation(Character targetCharacter, Character ownerCharacter) {
		// With no owner the result is zero. Otherwise it is the owner point minus the target
		// point, with both x values negated when the target is flipped. Target (1,0,0) and owner
		// (3,0,2) give (2,0,2), or (-2,0,2) when flipped.
		if(ownerCharacter == null)
		{
			return(Vector3.zero);
		}
		// -----------------
		// Compute Flip
		// -----------------
		float	flipSign = 1.0f;
		if((targetCharacter != null) && (targetCharacter.IsFlipped()))
		{
			flipSign = -1.0f;
		}
		Vector3	targetCharacterPosition = targetCharacter.GetParentFormationPoint();
		targetCharacterPosition.x *= flipSign;
		Vector3	ownerCharacterPosition = ownerCharacter.GetParentFormationPoint();
		ownerCharacterPosition.x *= flipSign;
		Vector3	motionOnFormation = ownerCharacterPosition - targetCharacterPosition;
		return(motionOnFormation);
	}
	public	static	Vector3	ComputeCharacterFormationTracingMotion(Character targetCharacter, Character ownerCharacter) {
		// Adds the formation offset to the target's world position to get where the owner should
		// be, then subtracts the owner's position. For example, offset (2,0,2) with the target at
		// (10,0,0) and the owner at (11,0,0) gives the spot (12,0,2) and a motion of (1,0,2).
		if(ownerCharacter == null)
		{
			return(Vector3.zero);
		}
		Vector3	motionOnFormation = ComputeCharacterFormation(targetCharacter, ownerCharacter);
		// ---------------------------------
		// Compute Tracing Tartget Direction
		// ---------------------------------
		Vector3	targetCharacterTracingPosition = motionOnFormation + targetCharacter.transform.position;
		Vector3	tracingMotion = targetCharacterTracingPosition - ownerCharacter.transform.position;
		return(tracingMotion);
	}
	// ------------------------------
	// Compute Character Position in Formation based on Formation Position
	// ------------------------------
	public	static	Vector3	ComputeCharacterPositionOnFormation(Character ownerCharacter,
																Vector3 formationPosition,
																bool formationIsFlipped) {
		// Places the owner relative to a given formation origin instead of another character.
		// Point (2,0,1), flipped, at formationPosition (5,0,5) gives (3,0,6).
		if(ownerCharacter == null)
		{
			return(Vector3.zero);
		}
		// -----------------
		// Compute Flip
		// -----------------
		float	flipSign = 1.0f;
		if(formationIsFlipped)
		{
			flipSign = -1.0f;
		}
		Vector3	ownerCharacterPosition = ownerCharacter.GetParentFormationPoint();
		ownerCharacterPosition.x *= flipSign;
		Vector3	characterPositionOnFormation = ownerCharacterPosition + formationPosition;
		return(characterPositionOnFormation);
	}
}
/// <summary>
/// Chooses the moving animation from the character's current speed and plays it on one animation
/// layer. SmoothingIntervals maps the speed to an interval index, and that index picks a name from
/// MovingAnimationNames, so the list order has to follow the intervals.
/// </summary>
public	class	CharacterMovingAnimAsist {
	/// <summary>
	/// A negative sentinel, so it cannot clash with a list index, and different from the -1 that
	/// marks that nothing has been chosen yet.
	/// </summary>
	public	const	int		MovingBackAnimIndex = -2;
	public	const	string	MovingBackAnimName = "Back";
	public	List<string>	MovingAnimationNames = new List<string>();
	private int		AnimationLayer;
	/// <summary>
	/// Multiplies the character's status speed before it is mapped to an interval.
	/// InitCharacterMovingAnimAsist resets it to 1.
	/// </summary>
	public float	ControllingMovingSpeed;
	/// <summary>
	/// When set, it overrides the speed mapping and selects the Back animation.
	/// </summary>
	public bool		MovingBack;
	public Character	OwnerCharacter;
	// -----------
	// Private Values
	// -----------
	private	SmoothingIntervals	MovingIntervals;
	/// <summary>
	/// The index last passed to PlayLayerAnimation, or -1 after init. UpdateMovingAnimation
	/// compares against it so the same clip is not replayed.
	/// </summary>
	private	int					CurrentAnimIndex;
	/// <summary>
	/// OwnerCharacter must be assigned before the first call, because building the intervals
	/// queries its animation states. The intervals are built only once; later calls only reset the
	/// layer, the multiplier and the current index.
	/// </summary>
	public	void	InitCharacterMovingAnimAsist(int animationLayer) {
		this.AnimationLayer = animationLayer;
		this.ControllingMovingSpeed = 1.0f;
		this.CurrentAnimIndex = -1;
		if(this.MovingIntervals == null)
		{
		   this.InitMovingIntervals();
		}
	}
	public	void	PlayMovingAnimation() {
		// Plays the clip for the current speed every time it is called, unlike
		// UpdateMovingAnimation, which switches only when the index changes.
		int	animIndex = this.ComputeCurrentAnimationIndex();
		string	animName = this.GetMovingAnimationName(animIndex);
		// ----------------------------
		// Check Animation is Fresh Start or Continuing
		// ----------------------------
		bool	animPlaying = false;
		// The enabled flag is read before PlayLayerAnimation, so it shows whether this clip was
		// already running before this call.
		Animation	anim = OwnerCharacter.GetCharacterAnimation();
		if(anim != null)
		{
			AnimationState	animState = anim[animName];
			if(animState != null)
			{
				animPlaying = animState.enabled;
			}
		}
		// ----------------------------
		// Play Animation : Play Default (Try Stop When Start New Anim)
		// ----------------------------
		OwnerCharacter.PlayLayerAnimation(animName, this.AnimationLayer, PlayMode.StopSameLayer);
		// ----------------------------
		// Save Soted CurrentAnimIndex
		// ----------------------------
		this.CurrentAnimIndex = animIndex;
		// ----------------------------
		// Frech Start (Not Continuing) : So Set Random TimePosition
		// ----------------------------
		if(animPlaying == false)
		{
			// A fresh start jumps to a random normalized time between 0 and 1, while a clip that
			// was already running keeps its time.
			JumpPlayingAnimationToNormalizedTime(UnityEngine.Random.Range(0.0f, 1.0f));
		}
	}
	public	void	JumpPlayingAnimationToNormalizedTime(float jumpNormalizedTime) {
		// Uses CurrentAnimIndex, so it acts on the clip chosen by the last play call.
		string	animName = this.GetMovingAnimationName(this.CurrentAnimIndex);
		OwnerCharacter.JumpAnimationToNormalizedTime(jumpNormalizedTime, animName);
	}
	public	void	UpdateMovingAnimation() {
		// Does nothing until the computed index changes. It then plays the new clip without the
		// random time jump that PlayMovingAnimation applies.
		if(OwnerCharacter == null)
		{
			return;
		}
		int		animIndex = this.ComputeCurrentAnimationIndex();
		if(this.CurrentAnimIndex != animIndex)
		{
			string	animName = this.GetMovingAnimationName(animIndex);
			// Play Default (Try Stop When Start New Anim)
			OwnerCharacter.PlayLayerAnimation(animName, this.AnimationLayer, PlayMode.StopSameLayer);
			// Save Soted CurrentAnimIndex
			this.CurrentAnimIndex = animIndex;
		}
	}
	// -------------
	// Compute Current Animation Index  
	// -------------
	private	int		ComputeCurrentAnimationIndex() {
		// The order of checks matters. MovingBack wins first, then an unmovable spell is mapped as
		// speed 0, and otherwise the status speed times ControllingMovingSpeed is mapped. With no
		// owner the index is 0.
		int		intervalIndex = 0;
		if(OwnerCharacter == null)
		{
			return(0);
		}
		// -----------
		// Animation For Moving Back
		// -----------
		if(this.MovingBack)
		{
			return(MovingBackAnimIndex);
		}
		// -----------
		// Immovable
		// -----------
		if(OwnerCharacter.HasUnmovableSpell())
		{
			intervalIndex = MovingIntervals.ComputeCutInterval(0.0f);
		}
		else
		{
			AssistStatus currentSpeedStatus = OwnerCharacter.GetCurrentCharacterStatus();
			// For example, a status speed of 100 with ControllingMovingSpeed 0 maps as 0, the same
			// interval as being unmovable.
			intervalIndex = MovingIntervals.ComputeCutInterval(currentSpeedStatus.Speed * this.ControllingMovingSpeed);
		}
		return(intervalIndex);
	}
	private	void	InitMovingIntervals() {
		// The cut points depend on the character's own animations. The second one is added only
		// when a Run state exists, and characters without Run keep the single cut point.
		this.MovingIntervals = new SmoothingIntervals();
		if(this.OwnerCharacter.GetAnimationState("Run") != null)
		{
			this.MovingIntervals.AddCutPoint(10.0f, 8.0f);
			this.MovingIntervals.AddCutPoint(150.0f, 20.0f);
		}
		else
		{
			this.MovingIntervals.AddCutPoint(10.0f, 8.0f);
		}
	}
	// ----------------
	// Animation Name Servivce
	// ----------------
	private	string	GetMovingAnimationName(int animIndex) {
		// Index -2 maps to the fixed Back clip, and an index past the end of the list gives an
		// empty name.
		if(animIndex == MovingBackAnimIndex)
		{
			return(MovingBackAnimName);
		}
		if(animIndex < this.MovingAnimationNames.Count)
		{
			return(MovingAnimationNames[animIndex]);
		}
		return(string.Empty);
	}
}
/// <summary>
/// Turns the owner's moving input into movement commands and offers speed and direction helpers
/// based on the character's status.
/// </summary>
public class CharacterMovingControlAsist
{
	public Character OwnerCharacter;
	public void UpdateInput(bool userCanControlFlip, out float controllingMovingSpeed, out bool pressed, out Vector2 inputVector)
	{
		// Outputs are reset first so every path leaves them assigned. controllingMovingSpeed ends
		// as 0 when the character is not controllable, nothing is pressed or the input has zero
		// length, and 1 otherwise.
		controllingMovingSpeed = 0.0f;
		pressed = false;

		inputVector = OwnerCharacter.GetMovingInput(out pressed);
		float	inputMagnitude = inputVector.magnitude;
		if((OwnerCharacter.IsControllable() == false) || (pressed == false) || (inputMagnitude == 0.0f))
		{
			// ---------------
			// 이동중 정지.
			// ---------------
			controllingMovingSpeed = 0.0f;
		}
		else
		{
			// ---------------
			// 이동속도 변경.
			// ---------------
			controllingMovingSpeed = 1.0f;
			Vector3	worldDirection = this.InputDirToWorldUnitDir(inputVector).normalized;

			// ---------------
			// 방향 변경.
			// ---------------
			if((OwnerCharacter.CharacterMovement.MovementType != CharacterMovement.MOVEMENT_TYPE.MoveToward) ||
			   (OwnerCharacter.CharacterMovement.InternalForce.CommandParams.InitialUnitDirection != worldDirection))
			{
				// A new MoveToward is issued only when the current movement is not MoveToward or
				// its stored direction differs from the input, so holding a steady direction does
				// not reissue it. Unity's Vector3 inequality is approximate, so tiny direction
				// changes are ignored. The new direction, speed and AI pattern are relayed only
				// when a multiplayer game exists.
				float	newMoveSpeed = CharacterMovement.GetCurrentSpeed(OwnerCharacter);
				OwnerCharacter.CharacterMovement.Command_MoveToward(worldDirection, newMoveSpeed, 1000000.0f, 1000000.0f, true, CharacterMovement.FLIP_COMMAND_TYPE.FLIP_UNKNWON);
				// for sync character's movement
				int ai_pattern =  (int) OwnerCharacter.GetAiPattern();
				MultiplayGame	playingMultiplayGame = MultiplayGame.GetMultiplayGame();
				if (playingMultiplayGame != null) playingMultiplayGame.SendRelay_MoveCharacterTowardByUser (OwnerCharacter, worldDirection, newMoveSpeed, ai_pattern);
			}
		}
	}
	public Vector3	InputDirToWorldUnitDir(Vector2 moveDir)
	{
		// Maps the input plane onto the ground plane, x to x and y to z with no height. For
		// example, (0,2) gives (0,0,1) after normalizing.
		return new Vector3(moveDir.x, 0, moveDir.y).normalized;
	}
	public float	GetSpeed()
	{
		// Returns the status speed, or 0 when there is no owner.
		if(OwnerCharacter == null)
		{
			return 0.0f;
		}

		var currentStatus = OwnerCharacter.GetCurrentCharacterStatus();
		return	currentStatus.Speed;
	}
	
	public Vector3	InputDirToWorldDir(Vector2 moveDir)
	{
		// Unlike InputDirToWorldUnitDir, this keeps the input length and scales it by the status
		// speed: (0.5,0) at speed 4 gives (2,0,0). With no owner it returns zero.
		if(OwnerCharacter == null)
		{
			return Vector3.zero;
		}
		var currentStatus = OwnerCharacter.GetCurrentCharacterStatus();
		var worldDir = new Vector3(moveDir.x, 0, moveDir.y) * currentStatus.Speed;
		return	worldDir;
	}
}
