/*
 * Sorts lists of characters, soulstones and weapons with comparers that put higher star levels
 * first, compare further fields in a fixed order, and end on the database id, so two entries with
 * different ids never compare equal. The descending path uses each comparer as is; the ascending
 * path swaps the arguments and so reverses the result. SortingUpCharacters then moves chosen
 * characters to the front of a list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DbObjectSortingUtil
{
	// Compare characters. Null goes to tail.
	static int CompareCharacter(DbCharacterInfo lhs, DbCharacterInfo rhs, bool ascendant) {
		// A null sorts after a non-null and two nulls are equal; under the ascending swap, nulls
		// end up at the head instead.
		if ((lhs == null) || (rhs == null)) {
			if ((object)lhs == (object)rhs) {
				return 0;
			}
			if (rhs != null) {
				return 1;
			}
			if (lhs != null) {
				return -1;
			}
		}

		// Star level.
		if (lhs.star_level != rhs.star_level) {
			// Math.Sign(rhs - lhs) is positive when rhs is higher, which places higher star levels
			// first.
			return Math.Sign(rhs.star_level - lhs.star_level);
		}

		// Class type.
		if (lhs.PrefabCharacterInfo.ClassType != rhs.PrefabCharacterInfo.ClassType) {
			// SortCharacters also swaps the arguments when ascendant, so the two flips cancel and
			// class types come in rising enum order in both directions.
			if (ascendant) {
				return Math.Sign((int)rhs.PrefabCharacterInfo.ClassType
						- (int)lhs.PrefabCharacterInfo.ClassType);
			}
			return Math.Sign((int)lhs.PrefabCharacterInfo.ClassType
					- (int)rhs.PrefabCharacterInfo.ClassType);
		}

		// Character level.
		if (lhs.char_level != rhs.char_level) {
			return Math.Sign(rhs.char_level - lhs.char_level);
		}

		// Max part level.
		int lhsMaxPartLevel = 0;
		// The maximum starts at 0, so an empty part_levels array counts as 0.
		for (int i=0; i<lhs.part_levels.Length; i++) {
			lhsMaxPartLevel = Mathf.Max(lhsMaxPartLevel, lhs.part_levels[i]);
		}
		int rhsMaxPartLevel = 0;
		for (int i=0; i<rhs.part_levels.Length; i++) {
			rhsMaxPartLevel = Mathf.Max(rhsMaxPartLevel, rhs.part_levels[i]);
		}
		if (lhsMaxPartLevel != rhsMaxPartLevel) {
			return Math.Sign(rhsMaxPartLevel - lhsMaxPartLevel);
		}

		// Character id.
		if (lhs.character_id != rhs.character_id) {
			// Larger ids come first in the descending order.
			if (lhs.character_id < rhs.character_id) {
				return 1;
			}
			return -1;
		}

		return 0;
	}

	public static void SortCharacters(List<DbCharacterInfo> characters, bool ascendant) {
		if (ascendant) {
			characters.Sort((x, y) => CompareCharacter(y, x, ascendant));
		}
		else {
			characters.Sort((x, y) => CompareCharacter(x, y, ascendant));
		}
	}

	// Move up characters to head.
	public static void SortingUpCharacters(List<DbCharacterInfo> characters
			, List<ulong> upCharacterIds) {
		if (upCharacterIds == null) {
			return;
		}

		List<DbCharacterInfo> upCharacters = new List<DbCharacterInfo>();
		// Walking the ids from last to first and inserting the group at index 0 reverses them: ids
		// [A, B, C] put C, B, A at the head. Ids not found are skipped, and each lookup moves only
		// the first matching character.
		for (int i=upCharacterIds.Count - 1; i>=0; i--) {
			int index = characters.FindIndex(
					x => (x != null) && (x.character_id == upCharacterIds[i]));
			if (index != -1) {
				DbCharacterInfo character = characters[index];
				upCharacters.Add(character);
				characters.RemoveAt(index);
			}
		}

		characters.InsertRange(0, upCharacters);
	}

	// Compare soulstones. Null goes to tail.
	static int CompareSoulstone(DbSoulstone lhs, DbSoulstone rhs) {
		if ((lhs == null) || (rhs == null)) {
			if ((object)lhs == (object)rhs) {
				return 0;
			}
			if (rhs != null) {
				return 1;
			}
			if (lhs != null) {
				return -1;
			}
		}

		// Star level.
		if (lhs.star_level != rhs.star_level) {
			return Math.Sign(rhs.star_level - lhs.star_level);
		}

		// Parameter count.
		if (lhs.SoulstoneParams.Count != rhs.SoulstoneParams.Count) {
			// Entries with more parameters come first; equal counts let the loops below index both
			// lists at the same positions.
			return Math.Sign(rhs.SoulstoneParams.Count - lhs.SoulstoneParams.Count);
		}

		// Parameter types.
		for (int i=0; i<lhs.SoulstoneParams.Count; i++) {
			// All types are compared before any value, so a type difference at a later position
			// outranks a value difference at an earlier one.
			if (lhs.SoulstoneParams[i].Type != rhs.SoulstoneParams[i].Type) {
				return Math.Sign((int)rhs.SoulstoneParams[i].Type
						- (int)lhs.SoulstoneParams[i].Type);
			}
		}

		// Parameter values.
		for (int i=0; i<lhs.SoulstoneParams.Count; i++) {
			if (lhs.SoulstoneParams[i].Value != rhs.SoulstoneParams[i].Value) {
				return Math.Sign(rhs.SoulstoneParams[i].Value
						- lhs.SoulstoneParams[i].Value);
			}
		}

		// Soulstone id.
		if (lhs.soulstone_id != rhs.soulstone_id) {
			if (lhs.soulstone_id < rhs.soulstone_id) {
				return 1;
			}
			return -1;
		}

		return 0;
	}

	public static void SortSoulstones(List<DbSoulstone> soulstones, bool ascendant) {
		if (ascendant) {
			// Swapping the arguments reverses every key, null placement included.
			soulstones.Sort((x, y) => CompareSoulstone(y, x));
		}
		else {
			soulstones.Sort(CompareSoulstone);
		}
	}

	// Compare weapons. Null goes to tail.
	static int CompareWeapon(DbWeapon lhs, DbWeapon rhs) {
		if ((lhs == null) || (rhs == null)) {
			if ((object)lhs == (object)rhs) {
				return 0;
			}
			if (rhs != null) {
				return 1;
			}
			if (lhs != null) {
				return -1;
			}
		}

		// Star level.
		if (lhs.star_level != rhs.star_level) {
			// Weapons use the soulstone ordering: star level, parameter count, types, values, then
			// the larger id first.
			return Math.Sign(rhs.star_level - lhs.star_level);
		}

		// Parameter count.
		if (lhs.WeaponParams.Count != rhs.WeaponParams.Count) {
			return Math.Sign(rhs.WeaponParams.Count - lhs.WeaponParams.Count);
		}

		// Parameter types.
		for (int i=0; i<lhs.WeaponParams.Count; i++) {
			if (lhs.WeaponParams[i].Type != rhs.WeaponParams[i].Type) {
				return Math.Sign((int)rhs.WeaponParams[i].Type
						- (int)lhs.WeaponParams[i].Type);
			}
		}

		// Parameter values.
		for (int i=0; i<lhs.WeaponParams.Count; i++) {
			if (lhs.WeaponParams[i].Value != rhs.WeaponParams[i].Value) {
				return Math.Sign(rhs.WeaponParams[i].Value
						- lhs.WeaponParams[i].Value);
			}
		}

		// Weapon id.
		if (lhs.weapon_id != rhs.weapon_id) {
			if (lhs.weapon_id < rhs.weapon_id) {
				return 1;
			}
			return -1;
		}

		return 0;
	}

	public static void SortWeapons(List<DbWeapon> weapons, bool ascendant) {
		if (ascendant) {
			weapons.Sort((x, y) => CompareWeapon(y, x));
		}
		else {
			weapons.Sort(CompareWeapon);
		}
	}
}
