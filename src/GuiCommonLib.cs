/*
 * Builds GUI copies of characters, plays clips on them, and provides two number tweeners for
 * status labels. GuiCharacterSpawner either instantiates one named child of an icon atlas prefab
 * or a whole avatar prefab. It then applies the weapon, the avatar level derived from the star
 * level, layers and sprite sorting through AvatarInfo and the layer and sprite helpers. Full
 * avatars also get a tilted shadow that draws under their sprites. GuiFloatUpdater and
 * GuiIntUpdater step a displayed value from an old target to a new one in discrete ticks; call
 * InitUpdater or InitNumber first, then SetNewEventNumber, UpdateTime each frame, and
 * GetDisplayNumber to read the value.
 */
using System;
using UnityEngine;

public class GuiCharacterSpawner
{
	public enum CHARACTER_ICON_TYPE
	{
		HEAD,		// 頭アイコン
		BODY,		// 立ち絵
		BIG_HEAD,	// 顔アイコン(ガチャ)
		POSE,		// 礼拝アニメーションポーズ絵
	};
	
	/// <summary>
	/// X tilt in degrees given to the shadow copy in SpawnCharacterAvatar.
	/// </summary>
	public const float GuiShadowRotationX = 35f;
	
	// This is for GuiMainCharacterWindow.
	public static GameObject SpawnCharacterHeadIcon(string characterInfoName, int starLevel)
	{
		// -1 is the value that makes SpawnTypedCharacterIcon skip sprite sorting, so these three
		// wrappers leave sorting alone and discard the written-back value.
		int dummySortingOrder = -1;
		return SpawnTypedCharacterIcon(CHARACTER_ICON_TYPE.HEAD, characterInfoName, starLevel, string.Empty, "Gui3d", string.Empty, ref dummySortingOrder);
	}
	
	// This is for GuiMainCharacterWindow.
	public static GameObject SpawnCharacterBigHeadIcon(string characterInfoName, int starLevel)
	{
		int dummySortingOrder = -1;
		return SpawnTypedCharacterIcon(CHARACTER_ICON_TYPE.BIG_HEAD, characterInfoName, starLevel, string.Empty, "Gui3d", string.Empty, ref dummySortingOrder);
	}
	
	// This is for GuiMainCharacterWindow.
	public static GameObject SpawnCharacterBodyIcon(string characterInfoName, int starLevel)
	{
		int dummySortingOrder = -1;
		return SpawnTypedCharacterIcon(CHARACTER_ICON_TYPE.BODY, characterInfoName, starLevel, string.Empty, "Gui3d", string.Empty, ref dummySortingOrder);
	}
	
	/// <summary>
	/// Returns null on an empty name, an unknown icon type, a missing factory or atlas, or when the
	/// atlas has no direct child named characterInfoName. An empty weaponNameId, layerName or
	/// sortingLayerName skips that step. A sortingOrder of -1 skips sorting; any other value is
	/// replaced by what SpriteUtil.SortSprites returns, so callers can chain the next object.
	/// </summary>
	public static GameObject SpawnTypedCharacterIcon(CHARACTER_ICON_TYPE iconType,
		string characterInfoName, int starLevel, string weaponNameId, string layerName, string sortingLayerName, ref int sortingOrder)
	{
		if(characterInfoName == string.Empty)
		{
			return null;
		}
		
		GameObject characterIconPrefab = null;
		// Icons are clipped to a rect by default; only the POSE branch switches to CLIP_NO.
		AvatarInfo.CLIP_TYPE clipType = AvatarInfo.CLIP_TYPE.CLIP_RECT;
		
		if(iconType == CHARACTER_ICON_TYPE.HEAD)
		{
			PrefabFactory factory = PrefabFactory.GetFactory();
			if(factory == null)
			{
				return null;
			}
			characterIconPrefab = factory.FindPrefab("CharacterHeadIcons");
		}
		else if(iconType == CHARACTER_ICON_TYPE.BODY)
		{
			OutgamePrefabFactory factory = OutgamePrefabFactory.GetFactory();
			if(factory == null)
			{
				return null;
			}
			characterIconPrefab = factory.FindPrefab("BookCardIcons");
		}
		else if(iconType == CHARACTER_ICON_TYPE.BIG_HEAD)
		{
			OutgamePrefabFactory factory = OutgamePrefabFactory.GetFactory();
			if(factory == null)
			{
				return null;
			}
			characterIconPrefab = factory.FindPrefab("CharacterBigHeadIcons");
		}
		else if(iconType == CHARACTER_ICON_TYPE.POSE)
		{
			OutgamePrefabFactory factory = OutgamePrefabFactory.GetFactory();
			if(factory == null)
			{
				return null;
			}
			characterIconPrefab = factory.FindPrefab("CharacterPoseIcons");
			clipType = AvatarInfo.CLIP_TYPE.CLIP_NO;
		}
		else
		{
			return null;
		}
		
		if(characterIconPrefab == null)
		{
			return null;
		}
		
		// Transform.Find with a plain name searches direct children only, so each icon must sit
		// directly under the atlas root.
		Transform bodyIconTransform = characterIconPrefab.transform.Find(characterInfoName);
		if(bodyIconTransform == null)
		{
			return null;
		}
		
		GameObject resultObject = (GameObject)GameObject.Instantiate(bodyIconTransform.gameObject);
		AvatarInfo avatarInfo = resultObject.GetComponent<AvatarInfo>();
		
		// An icon without its own AvatarInfo gets one built from the shapes of the avatar its
		// CharacterInfo names, each passed through Duplicate. If that avatar isn't found, the icon
		// stays without AvatarInfo and the weapon and level steps below are skipped.
		if (avatarInfo == null)
		{
			CharacterFactory characterFactory = CharacterFactory.GetFactory();
			CharacterInfo characterInfo = characterFactory.FindPrefabComponent<CharacterInfo>(characterInfoName);
			AvatarFactory avatarFactory = AvatarFactory.GetFactory();
			AvatarInfo baseAvatarInfo = avatarFactory.FindPrefabComponent<AvatarInfo>(characterInfo.AvatarName);

			if (baseAvatarInfo != null)
			{
				avatarInfo = resultObject.AddComponent<AvatarInfo>();
				foreach (AvatarInfo.AvatarShape avatarShape in baseAvatarInfo.AvatarShapes)
				{
					avatarInfo.AvatarShapes.Add(avatarShape.Duplicate());
				}
			}
		}
		
		if (weaponNameId != string.Empty && avatarInfo != null)
		{
			avatarInfo.ChangeAvatarWeapon(weaponNameId, layerName, sortingLayerName);
		}
		
		if(avatarInfo != null)
		{
			int avatarLevel = AvatarInfo.StarLevelToAvatarLevel(starLevel);
			avatarInfo.ChangeAvatarLevelInGui(avatarLevel, clipType);
		}
		
		// Replaces the name Unity gives clones, so the returned icon is named exactly after the
		// character.
		resultObject.name = characterInfoName;
		
		if(layerName != string.Empty)
		{
			LayerUtil.SetDescendantLayer(resultObject.transform, layerName);
		}
		
		if(sortingLayerName != string.Empty)
		{
			LayerUtil.SetDescendantSortingLayer(resultObject.transform, sortingLayerName);
		}
		
		if(sortingOrder != -1)
		{
			sortingOrder = SpriteUtil.SortSprites(resultObject.transform, sortingOrder);
		}
		
		return resultObject;
	}
	
	//---------------------------------------------------------------
	// Animation
	
	// GuiMainCharacterWindowの中で実行する限りにおいて、
	// 特にWrapMode指定は必要ないが、他でも使うかもしれないので引数に含めておく。


	public static void PlayAvatarAnimation(GameObject avatarObject, string animationName, string newAnimationName, WrapMode wrapMode)
	{
		// Registers the clip found for animationName on the object's Animation under
		// newAnimationName, so one clip can be added under several state names. Returns silently
		// when the factory or every lookup fails.
		UsualAnimationFactory factory = UsualAnimationFactory.GetFactory();
		if(factory == null)
		{
			return;
		}
		
		// Animation and AnimationControlNotifier are added when absent, so any GameObject can be
		// passed.
		Animation animation = avatarObject.GetComponent<Animation>();
		
		if (animation == null)
		{
			animation = avatarObject.AddComponent<Animation>();
		}
		
		AnimationControlNotifier animationControlNotifier = avatarObject.GetComponent<AnimationControlNotifier>();
		if (animationControlNotifier == null)
		{
			avatarObject.AddComponent<AnimationControlNotifier>();
		}
		
		AnimationClip avatarClip = factory.FindAnimationClip(animationName);
		
		// 通常の名前で取れない場合、
		// 天狗こまなどのcomponentからはcomponent名で引っ張ってこないといけないため、対応しておく
		if (avatarClip == null)
		{
			// Example: for an object named Avatar_Foo asked for Idle, this tries Idle, then
			// Avatar_Foo_Idle, then the UsualAnimations entry named Idle on CharacterInfo
			// Character_Foo, using that entry's ClipName. The last step strips the length of
			// Avatar_ from the object name.
			avatarClip = factory.FindAnimationClip(avatarObject.name + "_" + animationName);
			
			if (avatarClip == null)
			{
				string characterInfoName = "Character_" + avatarObject.name.Substring("Avatar_".Length);
				CharacterFactory characterFactory = CharacterFactory.GetFactory();
				CharacterInfo characterInfo = characterFactory.FindCharacterInfo(characterInfoName);
				
				if (characterInfo != null)
				{
					CharacterInfo.UsualAnimation findUsualAnimation = characterInfo.UsualAnimations.Find(x => x.Name == animationName);
					
					// ClipNameに値が入っている場合のみ
					if (
							findUsualAnimation != null
							&& findUsualAnimation.ClipName != string.Empty
					)
					{
						avatarClip = factory.FindAnimationClip(findUsualAnimation.ClipName);
					}
				}
			}
		}
		
		if(avatarClip != null && animation != null)
		{
			// An existing state under newAnimationName is reused rather than replaced, so a later
			// call with another clip but the same newAnimationName keeps the first clip.
			if(animation[newAnimationName] == null)
			{
				animation.AddClip(avatarClip, newAnimationName);
			}
			
			AnimationState animationState = animation[newAnimationName];
			if(animationState != null)
			{
				animationState.enabled = true;
				animationState.weight = 1.0f;
				animationState.wrapMode = wrapMode;
			}
			
			animation.Play(newAnimationName);
			
			// A new AutoEnableAnimation is added on each call that finds a clip, each one carrying
			// the state name just played.
			AutoEnableAnimation autoAnimation = avatarObject.AddComponent<AutoEnableAnimation>();
			autoAnimation.AutoAnimName = newAnimationName;
		}
	}


	public static void PlayAvatarAnimation(GameObject avatarObject, string animationName, WrapMode wrapMode)
	{
		// Registers the clip under its own lookup name.
		PlayAvatarAnimation(avatarObject, animationName, animationName, wrapMode);
	}
	
	//---------------------------------------------------------------
	// Full Avatar
	
	public static GameObject SpawnCharacterAvatar(
		UserData userData,
		DbCharacterInfo characterData,
		int startingSortingOrder,
		string layerName,
		string sortingLayerName,
		out int nextSortingOrder)
	{
		// The out parameter must be set before any return, so a null characterData yields null
		// with nextSortingOrder equal to startingSortingOrder.
		nextSortingOrder = startingSortingOrder;
		
		if(characterData == null)
		{
			return null;
		}
		
		string weaponNameId = string.Empty;
		// A weapon_id of 0, a missing userData or an id not in DbWeaponList leaves weaponNameId
		// empty, which makes the overload skip ChangeAvatarWeapon.
		if (characterData.weapon_id != 0
			&& userData != null)
		{
			DbWeapon dbWeapon = userData.DbWeaponList.FindWeapon(characterData.weapon_id);
			if (dbWeapon != null)
			{
				weaponNameId = dbWeapon.GetWeaponNameId();
			}
		}
		
		return GuiCharacterSpawner.SpawnCharacterAvatar(
			characterData.CharacterInfoName,
			characterData.star_level,
			weaponNameId,
			startingSortingOrder,
			layerName,
			sortingLayerName,
			out nextSortingOrder);
	}


	public static GameObject SpawnCharacterAvatar(
		string characterInfoName,
		int starLevel,
		string weaponNameId,
		int startingSortingOrder,
		string layerName,
		string sortingLayerName,
		out int nextSortingOrder
	)
	{
		// Each lookup failure below returns null with nextSortingOrder still at
		// startingSortingOrder, so a caller chaining several avatars can keep using that value.
		nextSortingOrder = startingSortingOrder;

		CharacterFactory characterFactory = CharacterFactory.GetFactory();
		if(characterFactory == null)
		{
			return null;
		}
		
		AvatarFactory avatarFactory = AvatarFactory.GetFactory();
		if (avatarFactory == null)
		{
			return null;
		}

		CharacterInfo characterInfo = characterFactory.FindCharacterInfo(characterInfoName);
		if (characterInfo == null)
		{
			return null;
		}

		string avatarName = characterInfo.AvatarName;
		AvatarInfo avatarInfoPrefab = avatarFactory.FindAvatar(avatarName);
		if (avatarInfoPrefab == null)
		{
			return null;
		}

		GameObject avatarObject = (GameObject)GameObject.Instantiate(avatarInfoPrefab.gameObject);
		// Dropping the clone suffix keeps the prefab name, which PlayAvatarAnimation's fallback
		// lookups build clip and character names from.
		avatarObject.name = avatarInfoPrefab.gameObject.name;

		AvatarInfo avatarInfo = avatarObject.GetComponent<AvatarInfo>();

		avatarInfo.CollectPartSortingLayers();
		// Body sprites are sorted from startingSortingOrder+1, leaving startingSortingOrder for
		// the shadow so it draws under them. For example, a startingSortingOrder of 10 puts the
		// shadow at 10 and starts sorting at 11, and nextSortingOrder is whatever SortChildSprites
		// returns.
		nextSortingOrder = avatarInfo.SortChildSprites(startingSortingOrder+1);

		if (weaponNameId != string.Empty)
		{
			avatarInfo.ChangeAvatarWeapon(weaponNameId, layerName, sortingLayerName);
		}

		int avatarLevel = AvatarInfo.StarLevelToAvatarLevel(starLevel);
		// Full avatars are not clipped, unlike the non-POSE icons.
		avatarInfo.ChangeAvatarLevelInGui(avatarLevel, AvatarInfo.CLIP_TYPE.CLIP_NO);
		
		if (avatarInfo.ShadowGameObject != null)
		{
			GameObject avatarShadow = (GameObject)GameObject.Instantiate(avatarInfo.ShadowGameObject);

			LocalTransformData.AttachKeepingLocal(avatarShadow.transform, avatarObject.transform);
			
			// The shadow is lowered from the avatar's center to its base and then raised by 5
			// units; for example, a base-to-center distance of 20 puts it at local y -15.
			float avatarBaseToCenter = avatarInfo.ComputeAvatarBaseToCenter();
			float scale = 5f;
			avatarShadow.transform.localPosition = new Vector3(0, -avatarBaseToCenter + scale, 0);
			
			// オブジェクト回転
			avatarShadow.transform.localRotation = Quaternion.Euler(GuiShadowRotationX, 0, 0);
			
			// avatarShadowのAvatarShadow componentを削除しつつ、avatarShadowのsortingOrderは更新しておく。
			if (avatarShadow != null)
			{
				AvatarShadow resultAvatarShadowObject = avatarShadow.GetComponent<AvatarShadow>();
				// Unity defers the component's removal to the end of the frame; the copy stays
				// under the avatar with its renderer.
				GameObject.Destroy(resultAvatarShadowObject);

				if (avatarShadow.GetComponent<Renderer>() != null)
				{
					avatarShadow.GetComponent<Renderer>().sortingOrder = startingSortingOrder;  // 前のスプライトなので、startingSortingOrderを引数に持つ
				}
			}
		}
		
		// Layers are applied after the shadow is parented, so the shadow gets them too; unlike the
		// icon path, empty names are passed through here rather than skipped.
		LayerUtil.SetDescendantLayer(avatarObject.transform, layerName);
		LayerUtil.SetDescendantSortingLayer(avatarObject.transform, sortingLayerName);

		// Scale follows the shape for this avatar level; if no shape matches, the prefab's scale
		// stays.
		AvatarInfo.AvatarShape avatarShape = avatarInfo.FindAvatarShape(avatarLevel);

		if (avatarShape != null)
		{
			avatarInfo.transform.localScale = Vector3.one * avatarShape.AvatarScale;
		}
		
		return avatarObject;
	}
}

//------------------------------------------------
// ステータスのパーセント表示・スムージング更新

[System.Serializable]
public class GuiFloatUpdater
{
	public float InitialNumber;  // Awake時の初期値
	/// <summary>
	/// OldNumber and NewNumber are the two ends of the running transition. UpdatingNumber is the
	/// value GetDisplayNumber last returned and changes only when that method is called.
	/// </summary>
	private float OldNumber;
	private float NewNumber;
	private float UpdatingNumber;  // ラベルで表示中の保持数
	private float UpdatingTime;
	
	/// <summary>
	/// Smallest step per tick, which can cut the tick count below the cap from FullUpdatingTime;
	/// for example, a gap of 3 with unit 1 finishes in 3 ticks instead of the default 10.
	/// </summary>
	public float UpdatingMinNumberUnit = 1.0f;
	public float DisplayingIntervalTime = 0.1f;  // ラベルが更新される 間隔
	public float FullUpdatingTime = 1.0f;  // 全体的なラベルが高速でも低速でも、完全にUpdaterがFadeしきる遷移に要する時間
	public bool SmoothingUpdate = true;  // trueだとステータス増加も減少も、一回分以前の差分を引いていない値から更新する
	
	
	public void InitUpdater()
	{
		OldNumber = InitialNumber;
		NewNumber = InitialNumber;
		UpdatingNumber = InitialNumber;
		UpdatingTime = 0f;
	}
	
	
	public void UpdateTime(float deltaTime)
	{
		UpdatingTime += deltaTime;
	}
	
	
	public void InitNumber(float newNumber)
	{
		NewNumber = newNumber;
		OldNumber = newNumber;
		UpdatingNumber = newNumber;
		UpdatingTime = 0f;
	}
	
	
	/// <summary>
	/// An equal target is ignored so the running transition isn't restarted. With SmoothingUpdate,
	/// the new transition starts from the value last displayed, so a mid-animation change continues
	/// from where the label is; without it, the transition starts from the previous target.
	/// </summary>
	public void SetNewEventNumber(float newNumber)
	{
		if(NewNumber == newNumber)
		{
			return;
		}
		
		if(SmoothingUpdate)
		{
			OldNumber = UpdatingNumber;
		}
		else
		{
			OldNumber = NewNumber;
		}
		
		NewNumber = newNumber;
		UpdatingTime = 0f;
	}
	
	
	public float GetDisplayNumber()
	{
		// An interval of 0 turns animation off and avoids the divisions below.
		if(DisplayingIntervalTime == 0f)
		{
			return NewNumber;
		}
		
		// ex) 1[sec] / 0.25[sec] -> 4[count]
		int fullUpdatingCount = Mathf.CeilToInt(FullUpdatingTime / DisplayingIntervalTime);
		
		// Ticks needed to reach the target, capped at fullUpdatingCount. With the defaults, Old 0
		// and New 5 give 5 ticks: at UpdatingTime 0.25, currentUpdatingCount is 3 and 0+5*3/5 = 3
		// is shown, and once UpdatingTime is above 0.4 the result is 5. Equal Old and New give 0
		// ticks and return NewNumber at once.
		int restUpdatingCount = Mathf.CeilToInt(Mathf.Abs(NewNumber - OldNumber) / UpdatingMinNumberUnit);

		int limitUpdatingCount = Mathf.Min(fullUpdatingCount, restUpdatingCount);
		
		// 現在の進捗
		int currentUpdatingCount = Mathf.CeilToInt(UpdatingTime / DisplayingIntervalTime);
		
		// 終端到達
		if(limitUpdatingCount <= currentUpdatingCount)
		{
			UpdatingNumber = NewNumber;
			return NewNumber;
		}
		
		float updatingNumber = OldNumber + ((NewNumber - OldNumber) * currentUpdatingCount / limitUpdatingCount);
		UpdatingNumber = updatingNumber;
		return updatingNumber;
	}
	
	/// <summary>
	/// MemberwiseClone keeps the tuning fields, then InitUpdater resets the running state to
	/// InitialNumber.
	/// </summary>
	public GuiFloatUpdater Duplicate()
	{
		GuiFloatUpdater result = (GuiFloatUpdater)MemberwiseClone();
		result.InitUpdater();
		return result;
	}
}


[System.Serializable]
public class GuiIntUpdater
{
	public int InitialNumber;  // Awake時の初期値
	private int OldNumber;
	private int NewNumber;
	private int UpdatingNumber;  // ラベルで表示中の保持数
	private float UpdatingTime;
	
	/// <summary>
	/// Integer counterpart of GuiFloatUpdater, used with the same call order.
	/// </summary>
	public int UpdatingMinNumberUnit = 1;
	public float DisplayingIntervalTime = 0.1f;  // ラベルが更新される 間隔
	public float FullUpdatingTime = 1.0f;  // 全体的なラベルが高速でも低速でも、完全にUpdaterがFadeしきる遷移に要する時間
	public bool SmoothingUpdate = true;  // trueだとステータス増加も減少も、一回分以前の差分を引いていない値から更新する
	
	
	public void InitUpdater()
	{
		OldNumber = InitialNumber;
		NewNumber = InitialNumber;
		UpdatingNumber = InitialNumber;
		UpdatingTime = 0f;
	}
	
	
	public void UpdateTime(float deltaTime)
	{
		UpdatingTime += deltaTime;
	}
	
	
	public void InitNumber(int newNumber)
	{
		NewNumber = newNumber;
		OldNumber = newNumber;
		UpdatingNumber = newNumber;
		UpdatingTime = 0f;
	}
	
	
	public void SetNewEventNumber(int newNumber)
	{
		if(NewNumber == newNumber)
		{
			return;
		}
		
		if(SmoothingUpdate)
		{
			OldNumber = UpdatingNumber;
		}
		else
		{
			OldNumber = NewNumber;
		}
		
		NewNumber = newNumber;
		UpdatingTime = 0f;
	}
	
	
	public int GetDisplayNumber()
	{
		if(DisplayingIntervalTime == 0f)
		{
			return NewNumber;
		}
		
		// ex) 1[sec] / 0.25[sec] -> 4[count]
		int fullUpdatingCount = Mathf.CeilToInt(FullUpdatingTime / DisplayingIntervalTime);
		
		int restUpdatingCount = Mathf.CeilToInt((float)(Mathf.Abs(NewNumber - OldNumber) / UpdatingMinNumberUnit));

		int limitUpdatingCount = Mathf.Min(fullUpdatingCount, restUpdatingCount);
		
		// 現在の進捗
		int currentUpdatingCount = Mathf.CeilToInt(UpdatingTime / DisplayingIntervalTime);
		
		// 終端到達
		if(limitUpdatingCount <= currentUpdatingCount || limitUpdatingCount <= 0)
		{
			UpdatingNumber = NewNumber;
			return NewNumber;
		}
		
		int updatingNumber = OldNumber + ((NewNumber - OldNumber) * currentUpdatingCount / limitUpdatingCount);
		UpdatingNumber = updatingNumber;
		return updatingNumber;
	}
	
	public GuiIntUpdater Duplicate()
	{
		GuiIntUpdater result = (GuiIntUpdater)MemberwiseClone();
		result.InitUpdater();
		return result;
	}
}
