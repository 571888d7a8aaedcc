/*
 * Defines a node in a tree of character states built from GameObject parents and children, along
 * with the base parameter type handed to states. LinkParentState links each state to the
 * CharacterState on its parent transform and marks that parent as non-terminal, and
 * GatherAllStates collects a subtree depth-first. ExitStateChained exits states upward until it
 * reaches the new state's parent, and OnSetStateParams keeps a copy of the given parameters.
 * Subclasses override the virtual On methods and GetClassAiPattern, which here do nothing or
 * return fixed defaults.
 */
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Components are disabled in Awake, so behaviour comes from the virtual On methods rather than
/// from Unity's per-frame callbacks.
/// </summary>
public class CharacterState : MonoBehaviour
{
	// -------------------
	// Attached Private Attributes
	// -------------------
	protected CharacterStateManager		StateManager;
	protected CHARACTER_AI_PATTERN	AiPattern;
	protected CharacterStateParams	StateParams;
	protected CharacterState		ParentState;
	/// <summary>
	/// Starts true and becomes false only through DisableTerminalState, which LinkParentState calls
	/// on the parent.
	/// </summary>
	protected bool	TerminalState = true;

	void Awake() {
		// ----------------------
		// Disable Update() Call
		// ----------------------
		enabled = false;
	}
	// -------------
	// Initialize State
	// -------------
	public void LinkParentState() {
		// Each child has to call this for its parent to be marked non-terminal. A parent
		// GameObject without a CharacterState leaves ParentState null, so the chain ends there.
		if((transform.parent != null) && (transform.parent.gameObject != null))
		{
			this.ParentState = transform.parent.gameObject.GetComponent<CharacterState>();
			if(this.ParentState != null)
			{
				this.ParentState.DisableTerminalState();
			}
		}
	}

	public virtual CHARACTER_AI_PATTERN	GetClassAiPattern() {
		return(CHARACTER_AI_PATTERN.AI_NONE_TERMINAL);
	}
	// ---------------
	// Obtain all states
	// ---------------
	public void	GatherAllStates(List<CharacterState> characterStates) {
		// Pre-order: this state is added before its children. Recursion passes only through
		// children that have a CharacterState, so states below a child without one are not
		// collected.
		characterStates.Add(this);
		foreach (Transform child in transform)
		{
			CharacterState	childState = child.gameObject.GetComponent<CharacterState>();
			if(childState != null)
			{
				childState.GatherAllStates(characterStates);
			}
		}
	}
	// --------------
	// Get/Set Enter State Params
	// --------------
	public void			SetStateManager(CharacterStateManager stateManager) {
		this.StateManager = stateManager;
	}
	public CharacterStateManager		GetStateManager() {
		return(this.StateManager);
	}
	public void				SetAiPattern(CHARACTER_AI_PATTERN aiPattern) {
		this.AiPattern = aiPattern;
	}
	public CHARACTER_AI_PATTERN		GetAiPattern() {
		return(this.AiPattern);
	}
	public CharacterStateParams		GetStateParams() {
		return(this.StateParams);
	}
	public bool	IsTerminalState() {
		return(this.TerminalState);
	}
	public void	DisableTerminalState() {
		this.TerminalState = false;
	}
	public CharacterState		GetParentState() {
		return(this.ParentState);
	}
	// --------------
	// Operate State
	// --------------
	public virtual	void	OnSetStateParams(CharacterStateManager stateManager, CharacterStateParams characterStateParams) {
		this.StateManager = stateManager;
		if(characterStateParams != null)
		{
			// Duplicate copies the params, so later changes to the caller's object do not reach
			// this state. The base copy is shallow.
			this.StateParams = characterStateParams.Duplicate();
		}
		else
		{
			this.StateParams = null;
		}
	}

	public	CharacterState	ExitStateChained(CharacterState newCharacterState) {
		// ------------------
		// Exit till Common Parent State
		// ------------------
		if(this != newCharacterState.GetParentState())
		{
			// --------------
			// Exit State
			// --------------
			this.OnExitState();
			// -------------
			// Exit Upper State
			// -------------
			if(this.ParentState != null)
			{
				return(this.ParentState.ExitStateChained(newCharacterState));
			}
		}
		// ------------------
		// Save Common Upper State
		// ------------------
		return(this);
	}
	public	void	EnterStateChained(CharacterState toTopState) {
		// ------------------
		// Enter till Common Parent State
		// ------------------
		if(this.ParentState != null)
		{
			if(this != toTopState)
			{
				// -------------
				// Enter Toppest State
				// -------------
				this.ParentState.OnEnterState();
			}
		}
	}
	public virtual	CharacterStateParams OnEnterState() {
		return(null);
	}
	public virtual	CharacterStateParams	OnUpdateState() {
		return(null);
	}
	public virtual	void OnExitState() {
	}
	public virtual	void	SetMovementByRemoteUser(RelayPackets.TransformData transformData, Vector3 toward, float speed) {
	}
	// ---------------------
	// State Parameters
	// ---------------------
	public class CharacterStateParams {
		#region Constructor
		// ---------------------------
		// Constructor
		// ---------------------------
		public CharacterStateParams() {
		}
		#endregion
		// --------------
		// CommandParams
		// --------------
		public CHARACTER_AI_PATTERN	AiPattern;
		public virtual CharacterStateParams	Duplicate() {
			// Makes a shallow copy of the runtime type, so subclass fields are duplicated too.
			return((CharacterStateParams) MemberwiseClone());
		}
		// -----------
		// Import Export Utils
		// -----------
		public	virtual JSONObject	ExportToJsonObject(Character ownerCharacter) {
			JSONObject jsonObject = new JSONObject();
			// AiPattern is written as its integer value, not its name.
			jsonObject.AddField("AiPattern", (int)this.AiPattern);
			return(jsonObject);
		}
		public virtual	void	ImportFromJsonObject(Character ownerCharacter, JSONObject jsonData) {
			int	aiPattern = 0;
			// If the read fails, the method returns early and keeps the current AiPattern.
			if(jsonData.GetField(ref aiPattern, "AiPattern", 0) == false)
			{
				return;
			}
			this.AiPattern = (CHARACTER_AI_PATTERN) aiPattern;
		}
		// ---------------------------
		// Json Exporting Importing : Json Encoding Utils
		// ---------------------------
		public JSONObject	SkillToJSONObject(Skill skill) {
			// The encoding matches CommandParams: skills by GameObject name, owned skills by tree
			// name and chain count, characters by character_id with 0 for null, and vectors
			// through Vector3JSONObject.
			if(skill == null)
			{
				return(JSONObject.StringObject(string.Empty));
			}
			return(JSONObject.StringObject(skill.gameObject.name));
		}
		public	Skill	SkillFromJSONObject(Character ownerCharacter, JSONObject jsonSkill) {
			if(ownerCharacter == null)
			{
				return(null);
			}
			return(ownerCharacter.FindAttachedSkill(jsonSkill.str));
		}
		public JSONObject	CharacterOwnedSkillToJSONObject(Character.CharacterOwnedSkill characterOwndSkill) {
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
			ulong	characterId = 0;
			if(character != null)
			{
				characterId = character.CharacterGameData.character_id;
			}
			return(new JSONObject(characterId));
		}
		public	Character	CharacterFromJSONObject(JSONObject jsonCharacter) {
			if(jsonCharacter == null)
			{
				return(null);
			}
			// The lookup goes through SpawnedCharacters, so it resolves against the characters
			// spawned at import time.
			ulong	characterId = jsonCharacter.ToUlong();
			SpawnedCharacters	spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
			return(spawnedCharacters.FindCharacter(characterId));
		}
		// ---------------------------
		// Json Exporting Importing : Json Encoding Utils (GameObject)
		// ---------------------------
		public JSONObject	ActorToJSONObject(GameObject actorObject) {
			if(actorObject == null)
			{
				// A null actor is encoded as the id of a null character, which is 0.
				return(this.CharacterToJSONObject(null));
			}
			return(this.CharacterToJSONObject(actorObject.GetComponent<Character>()));
		}
		public	GameObject	ActorFromJSONObject(JSONObject jsonActor) {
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
			if(jsonVector3 == null)
			{
				return(Vector3.zero);
			}
			return(Vector3JSONObject.ToVector3(jsonVector3));
		}
	}
}
