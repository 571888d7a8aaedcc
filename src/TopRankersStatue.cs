/*
 * On start, this statue shows up to three top-ranked players from the login data. It first hides
 * every ranker podium. Then, for ranks 1 to 3 that have a record, it activates the podium, spawns
 * a posed avatar, raises the avatar so its lowest rendered point sits on the slot, and writes the
 * user name. The avatar's extent comes from a recursive merge of the bounds of every active
 * renderer under it.
 */
using UnityEngine;
using System.Collections.Generic;


public class TopRankersStatue : MonoBehaviour
{
	/// <summary>
	/// Layer and sorting layer names handed to the character spawner for the posed avatars.
	/// </summary>
	public string AvatarLayerName = "Background";
	public string AvatarSortingLayerName = "Gui3d";

	void Start()
	{
		SpawnTopRanderStatue();
	}

	void SpawnTopRanderStatue()
	{
		AttackOnLoginData attackOnLoginData = AttackOnLoginData.GetAttackOnLoginData();
		List<AttackOnLoginData.TopRankerRecorded> topRankersRecorded = attackOnLoginData.GetTopRankersRecorded();

		// Every podium is hidden first, so ranks without a record stay hidden.
		GameObjectActiveSetter.SetActiveChildren(transform, "Rankers", false);
		for (int rankNo = 0; rankNo < 3; ++rankNo) {
			// ranked_no is 1-based while the loop index is 0-based. If two records share a rank,
			// the first one found is used.
			AttackOnLoginData.TopRankerRecorded ranker = topRankersRecorded.Find(x => x.ranked_no == rankNo + 1);
			if (ranker == null) {
				continue;
			}

			SpawnTopRanker(ranker);
		}
	}

	void SpawnTopRanker(AttackOnLoginData.TopRankerRecorded ranker)
	{
		// The podium path comes from the rank number, e.g. rank 2 gives "Rankers/RankerNo2".
		Transform rankerPody = TransformUtil.GetTransform(transform, "Rankers/RankerNo" + ranker.ranked_no);
		GameObjectActiveSetter.SetActive(rankerPody, true);

		Transform characterTransform = TransformUtil.GetTransform(rankerPody, "CharacterSlot");
		Transform nameText = TransformUtil.GetTransform(rankerPody, "UserNameText");

		int avatarSortingOrder = 0;
		int avatarLayerSortingOrder = 0;
		string characterInfoName = Rules.GetRules().characters_ids.FindCharacterInfoName(ranker.character_info_id);
		// If the character id is unknown, the podium stays active but has no avatar and no name.
		if (characterInfoName == string.Empty) {
			return;
		}

		GameObject avatarObject = GuiCharacterSpawner.SpawnTypedCharacterIcon(
			GuiCharacterSpawner.CHARACTER_ICON_TYPE.POSE,
			characterInfoName,
			ranker.star_level,
			ranker.weapon_name_id,
			AvatarLayerName, AvatarSortingLayerName,
			ref avatarSortingOrder);

		// compute shift amount
		Bounds boundsHuman = new Bounds();
		// The bounds start as a zero-size box at the avatar's pivot, so the merged result always
		// contains the pivot point.
		boundsHuman.center = avatarObject.transform.position;
		boundsHuman.size = Vector3.zero;
		FindBoundVolume(avatarObject.transform, ref boundsHuman);
		// Distance from the pivot down to the lowest renderer edge. It is negative when meshes
		// reach below the pivot.
		float adjustingY0 = boundsHuman.min.y - avatarObject.transform.position.y;
		// The offset is scaled by the statue's local y scale and taken as a magnitude, so the
		// avatar is only ever raised. For example, a lowest point 0.5 below the pivot with a y
		// scale of 2 gives a lift of 1.0.
		float adjustingY = Mathf.Abs(adjustingY0 * transform.localScale.y);
		avatarObject.transform.localPosition = new Vector3(0f, adjustingY, 0f);

		// The attach keeps local values, so the local position just set becomes the offset inside
		// CharacterSlot.
		LocalTransformData.AttachKeepingLocal(avatarObject.transform, characterTransform);

		TextMeshSetter.SetText(nameText, ranker.user_name);
	}

	Bounds MergeBounds(Bounds a, Bounds b)
	{
		Bounds mergedBounds = new Bounds();
		mergedBounds.SetMinMax(
			Vector3.Min(a.min, b.min), 
			Vector3.Max(a.max, b.max));

		return mergedBounds;
	}

	/// <summary>
	/// Walks the hierarchy depth-first and merges the world-space Renderer.bounds of objects that
	/// are active in the hierarchy. Inactive renderers do not widen the box.
	/// </summary>
	void FindBoundVolume(Transform targetTransform, ref Bounds fullBounds)
	{
		if (targetTransform.GetComponent<Renderer>() != null) {
			if (targetTransform.gameObject.activeInHierarchy) {
				fullBounds = MergeBounds(fullBounds, targetTransform.GetComponent<Renderer>().bounds);
			}
		}

		foreach (Transform childTransform in targetTransform) {
			FindBoundVolume(childTransform, ref fullBounds);
		}
	}
}
