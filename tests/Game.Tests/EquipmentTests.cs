using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Equipment: weapons, soulstones, creatures, through the shipped views against the in-process stand-in servers.</summary>
public class EquipmentTests
{
	static StoredWeapon Sword(UserStore store, StoredUser user, int starLevel = 1)
	{
		StoredWeapon weapon = new StoredWeapon { WeaponId = store.NewRowId(), ItemNameId = "Item_Sword", StarLevel = starLevel };
		weapon.Options.Add(new StoredOption { Type = (int)WEAPON_STATE_TYPE.Pw, Value = 3 });
		user.Weapons.Add(weapon);
		return weapon;
	}

	static StoredSoulstone Soulstone(UserStore store, StoredUser user, WEAPON_STATE_TYPE type = WEAPON_STATE_TYPE.Hp)
	{
		StoredSoulstone soulstone = new StoredSoulstone { SoulstoneId = store.NewRowId() };
		soulstone.Options.Add(new StoredOption { Type = (int)type, Value = 20 });
		user.Soulstones.Add(soulstone);
		return soulstone;
	}

	/// <summary>The listed weapon lines' weapon ids.</summary>
	static ulong[] WeaponLines()
	{
		return GameObject.Find("WeaponGroup").transform.Find("Slots").Cast<Transform>().Select(x => ulong.Parse(x.GetComponent<GuiValueObject>().ValueString)).ToArray();
	}

	static ulong[] SoulstoneLines()
	{
		return GameObject.Find("SoulstoneGroup").transform.Find("Slots").Cast<Transform>().Select(x => ulong.Parse(x.Find("SoulstoneButton").GetComponent<GuiButton>().UserExtendId)).ToArray();
	}

	/// <summary>The weapon lines' line of the screen.</summary>
	static string WeaponLine()
	{
		return Views.Screen().Split('\n').Single(x => x.StartsWith("WeaponGroup:")).TrimEnd();
	}

	static string Text(string path)
	{
		return HeroTests.Text("EquipmentMenu(Clone)", "TabMenuBodies/" + path);
	}

	static StoredCharacter Hero(StoredUser me, int characterInfoId)
	{
		return me.Characters.First(x => x.CharacterInfoId == characterInfoId);
	}

	static int Local(string item)
	{
		return GameInfo.GetMyUserData().DbItemInfoList.GetItemCount(item);
	}

	/// <summary>The weapon tab lists the weapons of the picked hero's class; the soulstone tab lists the stones not set in a weapon.</summary>
	[Fact]
	public void TabsListWeaponsOfTheHerosClassAndFreeSoulstones()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredSoulstone free = null;
			StoredUser me = HeroTests.EnterLobby(client, (store, user) =>
			{
				Sword(store, user);
				free = Soulstone(store, user);
				Sword(store, user).Sockets[0] = Soulstone(store, user).SoulstoneId;
			});
			Views.Tap("EquipmentButton");
			Assert.Equal(2, WeaponLines().Length);
			Assert.Equal("2/30", Text("WeaponTab/WeaponNumberPlusButton/NumberText"));

			Views.Tap("CharacterButton", Hero(me, 2).CharacterId.ToString());
			Assert.Empty(WeaponLines());
			Views.Tap("CharacterButton", Hero(me, 1).CharacterId.ToString());
			Assert.Equal(2, WeaponLines().Length);

			Views.Tap("SoulstoneTabButton");
			Assert.Equal(new[] { free.SoulstoneId }, SoulstoneLines());
		}
	}

	/// <summary>The hero in focus takes the weapon from the hero holding it; detaching leaves it unheld.</summary>
	[Fact]
	public void WeaponIsEquippedOnTheHeroThenDetached()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredWeapon sword = null;
			StoredUser me = HeroTests.EnterLobby(client, (store, user) =>
			{
				sword = Sword(store, user);
				user.Characters.Add(store.NewCharacter(1, 1));
				user.Characters.Last().WeaponId = sword.WeaponId;
			});
			StoredCharacter[] knights = me.Characters.Where(x => x.CharacterInfoId == 1).ToArray();
			string id = sword.WeaponId.ToString();
			Views.Tap("EquipmentButton");
			Views.Tap("CharacterButton", knights[0].CharacterId.ToString());

			Views.Tap("WeaponBasicButton", id);
			Views.Tap("WeaponEquipButton", id);
			Assert.Equal(new ulong[] { sword.WeaponId, 0 }, knights.Select(x => x.WeaponId));
			Assert.Equal(new ulong[] { sword.WeaponId, 0 }, knights.Select(x => GameInfo.GetMyUserData().FindCharacter(x.CharacterId).weapon_id));

			Views.Tap("WeaponDetachButton", id);
			Assert.Equal(0UL, knights[0].WeaponId);
			Assert.Equal(0UL, GameInfo.GetMyUserData().FindCharacter(knights[0].CharacterId).weapon_id);
		}
	}

	/// <summary>Weapons picked in the decomposition mode are priced, sold after the dialog's OK and taken off their hero.</summary>
	[Fact]
	public void PickedWeaponsAreSoldAndTakenOffTheirHero()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredWeapon held = null, kept = null;
			StoredUser me = HeroTests.EnterLobby(client, (store, user) => { held = Sword(store, user); kept = Sword(store, user); Hero(user, 1).WeaponId = held.WeaponId; });
			Views.Tap("EquipmentButton");
			Assert.Contains("\"Lv 1\", \"1\", \"1\"", Views.Screen()); // the knight's line: its star and its sword's

			Views.Tap("DecompositionModeButton");
			Views.Tap("WeaponSelectionButton", held.WeaponId.ToString());
			Assert.Equal("100", Text("WeaponTab/BottomMenu/BottomModes/MODE_DECOMPOSE_WEAPON/SellText/NumberText"));
			Views.Tap("DecomposeWeaponButton");
			Views.Tap("OkButton");

			Assert.Equal(new[] { kept.WeaponId }, me.Weapons.Select(x => x.WeaponId));
			Assert.Equal(new[] { kept.WeaponId }, WeaponLines());
			Assert.Equal(0UL, GameInfo.GetMyUserData().FindCharacter(Hero(me, 1).CharacterId).weapon_id);
			Assert.Equal(1100, Local("Item_Gold"));
		}
	}

	/// <summary>Soulstones picked in the selling mode are priced, sold after the dialog's OK and leave the list.</summary>
	[Fact]
	public void PickedSoulstonesAreSold()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredSoulstone sold = null, kept = null;
			StoredUser me = HeroTests.EnterLobby(client, (store, user) => { sold = Soulstone(store, user); kept = Soulstone(store, user); });
			Views.Tap("EquipmentButton");
			Views.Tap("SoulstoneTabButton");

			Views.Tap("SellSoulstoneModeButton");
			Views.Tap("SoulstoneButton", sold.SoulstoneId.ToString());
			Assert.Equal("50", Text("SoulstoneTab/BottomMenu/BottomModes/MODE_SELL_SOULSTONE/SellingPriceText"));
			Views.Tap("SellSoulstonesButton");
			Views.Tap("OkButton");

			Assert.Equal(new[] { kept.SoulstoneId }, me.Soulstones.Select(x => x.SoulstoneId));
			Assert.Equal(new[] { kept.SoulstoneId }, SoulstoneLines());
			Assert.Equal(1050, Local("Item_Gold"));
		}
	}

	/// <summary>Weapon and soulstone slots are expanded for diamonds after each dialog's OK; without the diamonds only a dialog says so.</summary>
	[Fact]
	public void WeaponAndSoulstoneSlotsExpandForDiamonds()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = HeroTests.EnterLobby(client, (store, user) => user.Items["Item_Diamond"] = 20);
			Views.Tap("EquipmentButton");

			Views.Tap("WeaponNumberPlusButton");
			Assert.Contains("무기 슬롯을 5칸", Views.Screen());
			Views.Tap("OkButton");
			Assert.Equal(35, me.MaxWeapons);
			Assert.Equal("0/35", Text("WeaponTab/WeaponNumberPlusButton/NumberText"));
			Views.Tap("SoulstoneTabButton");
			Views.Tap("SoulstoneNumberPlusButton");
			Views.Tap("OkButton");
			Assert.Equal(35, me.MaxSoulstones);
			Assert.Equal("0/35", Text("SoulstoneTab/SoulstoneNumberPlusButton/NumberText"));

			Views.Tap("SoulstoneNumberPlusButton");
			Assert.NotNull(GameObject.Find("Dialog_NotEnoughDiamond"));
			Assert.Null(GameObject.Find("Dialog_SoulstoneSlotExtention"));
		}
	}

	/// <summary>Two picked stones show their odds and, after the dialog's OK, the first takes in the other a star higher; the cost is paid.</summary>
	[Fact]
	public void PickedSoulstonesAreComposed()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredSoulstone first = null, second = null;
			StoredUser me = HeroTests.EnterLobby(client, (store, user) => { first = Soulstone(store, user); second = Soulstone(store, user); });
			Views.Tap("EquipmentButton");
			Views.Tap("SoulstoneTabButton");

			Views.Tap("SoulstoneButton", first.SoulstoneId.ToString());
			Views.Tap("SoulstoneButton", second.SoulstoneId.ToString());
			Assert.Equal("100%", Text("SoulstoneTab/Composition/ProbabilityText"));
			Assert.Equal("0", Text("SoulstoneTab/BottomMenu/Compose/SellHonorText"));
			Views.Tap("ComposeSoulstoneButton");
			Views.Tap("OkButton");

			StoredSoulstone composed = me.Soulstones.Single();
			Assert.Equal((2, 2), (composed.StarLevel, composed.Options.Count));
			DbSoulstone local = GameInfo.GetMyUserData().DbSoulstoneList.DbSoulstones.Single();
			Assert.Equal((composed.SoulstoneId, 2), (local.soulstone_id, local.star_level));
			Assert.Equal(900, Local("Item_Gold"));
			Assert.NotNull(GameObject.Find("Dialog_SoulstoneComposedResult"));
		}
	}

	/// <summary>The remodeling menu of the weapon, opened from its expanded line in the equipment menu.</summary>
	static void OpenRemodeling(ulong weaponId)
	{
		Views.Tap("EquipmentButton");
		Views.Tap("WeaponBasicButton", weaponId.ToString());
		Views.Tap("WeaponRemodelingButton", weaponId.ToString());
	}

	static void AssertSameParams(StoredWeapon weapon)
	{
		DbWeapon local = GameInfo.GetMyUserData().DbWeaponList.FindWeapon(weapon.WeaponId);
		Assert.Equal(weapon.Options.Select(x => ((WEAPON_STATE_TYPE)x.Type, (float)x.Value)), local.WeaponParams.Select(x => (x.Type, x.Value)));
	}

	/// <summary>The option types and then one option's value are drawn again by the server after each dialog's OK, paid and shown.</summary>
	[Fact]
	public void WeaponOptionsAreDrawnAgain()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredWeapon sword = null;
			HeroTests.EnterLobby(client, (store, user) => sword = Sword(store, user));
			OpenRemodeling(sword.WeaponId);
			Assert.Equal("10", HeroTests.Text("WeaponGroup", "WeaponInfo/Diamond/NumberText"));

			Views.Tap("RemodelingTypesButton");
			Views.Tap("OkButton");
			AssertSameParams(sword);
			Assert.Equal(90, Local("Item_Diamond"));

			int gold = Local("Item_Gold");
			Views.Tap("RemodelingWeaponParamButton", "0");
			Views.Tap("OkButton");
			AssertSameParams(sword);
			// Paid in gold, as the rule's RemodelingValueCostGold says.
			Assert.Equal(gold - 10, Local("Item_Gold"));
			Assert.Equal(90, Local("Item_Diamond"));
		}
	}

	/// <summary>A stone picked in the socket menu is set into the empty socket; breaking it empties the socket and the stone is gone.</summary>
	[Fact]
	public void SoulstoneIsSocketedThenBroken()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredWeapon sword = null;
			StoredSoulstone stone = null;
			StoredUser me = HeroTests.EnterLobby(client, (store, user) => { sword = Sword(store, user); stone = Soulstone(store, user); });
			OpenRemodeling(sword.WeaponId);

			Views.Tap("CombineSoulstoneButton", "0");
			Views.Tap("SoulstoneButton", stone.SoulstoneId.ToString());
			Views.Tap("CombineButton");
			Views.Tap("OkButton");
			Assert.Equal(stone.SoulstoneId, sword.Sockets[0]);
			Assert.Equal(stone.SoulstoneId, GameInfo.GetMyUserData().DbWeaponList.FindWeapon(sword.WeaponId).sockets[0]);
			Assert.Null(Object.FindObjectOfType<WeaponSocketCombineMenu>());

			Views.Tap("BreakingSoulstoneButton", "0");
			Views.Tap("OkButton");
			Assert.Equal(0UL, sword.Sockets[0]);
			Assert.Empty(me.Soulstones);
			Assert.Equal(0UL, GameInfo.GetMyUserData().DbWeaponList.FindWeapon(sword.WeaponId).sockets[0]);
			Assert.Contains("CombineSoulstoneButton 0", Views.Screen());
		}
	}

	/// <summary>
	/// A new user's creature (the Wolf), picked on the creature tab, becomes the battle's creature after the equip button. The equipment
	/// menu is opened in its creature mode as the party menu's creature button opens it (the lobby gone).
	/// </summary>
	[Fact]
	public void PickedCreatureIsEquippedForTheBattle()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = HeroTests.EnterLobby(client, (store, user) => user.Lineups["adventure_battle"].Creature = 0);
			StoredCharacter wolf = Hero(me, 4);
			foreach (string button in new[] { "AdventureBattleButton", "StageEnterButton", "MapSelectionButton", "StageStartButton", "CreatureButton" })
				Views.Tap(button);

			Views.Tap("CreatureButton", "Character_Wolf");
			Assert.Equal("Bite", Text("CreatureTab/TitleText"));
			Views.Tap("EquipCreatureButton");
			Assert.Contains("\"Lv 1/10\", \"+0\"", Views.Screen()); // the party's cards

			lock (client.Servers.Store.Sync)
				Assert.Equal(wolf.CharacterId, me.Lineups["adventure_battle"].Creature);
			Assert.Equal(wolf.CharacterId, GameInfo.GetMyUserData().FindBattleInCreature("adventure_battle").character_id);
		}
	}

	/// <summary>A class button lists that class's weapons only; a weapon line's basic button opens the line.</summary>
	[Fact]
	public void ClassButtonFiltersTheWeaponsAndTheirLinesOpen()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredWeapon sword = null;
			HeroTests.EnterLobby(client, (store, user) => sword = Sword(store, user));
			Views.Tap("EquipmentButton");

			Views.Tap("CharacterClassButton", "archer");
			Assert.Empty(WeaponLines());
			Views.Tap("CharacterClassButton", "knight");
			Assert.Equal(new[] { sword.WeaponId }, WeaponLines());

			Views.Tap("WeaponBasicButton", sword.WeaponId.ToString());
			Assert.True(GameObject.Find("WeaponGroup").transform.Find("Slots").GetChild(0).Find("State/Expanded").gameObject.activeSelf);
		}
	}

	/// <summary>A weapon line shows its attack power, speed and options, expanded and picked for selling; a soulstone class button lists that class's stones only.</summary>
	[Fact]
	public void WeaponLineShowsItsStatsAndSoulstonesAreFilteredByClass()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredWeapon sword = null;
			StoredSoulstone attack = null;
			HeroTests.EnterLobby(client, (store, user) => { sword = Sword(store, user); attack = Soulstone(store, user, WEAPON_STATE_TYPE.Pw); Soulstone(store, user); });
			GameInfo.GetGameInfo().Language = "eng"; // the player's device language, the one the option texts are written in
			Views.Tap("EquipmentButton");

			Views.Tap("WeaponBasicButton", sword.WeaponId.ToString());
			Assert.EndsWith("\"Sword\", \"10\", \"1\", \"attack\", \"Power +3\", \"attack\", \"Power +10\", \"socket\", \"+0\"", WeaponLine());
			Views.Tap("DecompositionModeButton");
			Views.Tap("WeaponSelectionButton", sword.WeaponId.ToString());
			Assert.Equal("WeaponGroup: WeaponSelectionButton " + sword.WeaponId + ", \"1\", \"attack\", \"Power +3\", \"attack\", \"Power +10\", \"socket\", \"+0\"", WeaponLine());

			Views.Tap("SoulstoneTabButton");
			Views.Tap("SoulstoneClassButton", "attack");
			Assert.Equal(new[] { attack.SoulstoneId }, SoulstoneLines());
		}
	}

	/// <summary>A sword bought in the shop has the options the rules give its star level, each value within the params rule's range for its type and star.</summary>
	[Fact]
	public void BoughtWeaponsOptionsFollowTheRules()
	{
		using (StandInClient client = new StandInClient())
		{
			client.Servers.Store.Random = new System.Random(2);
			HeroTests.EnterLobby(client);
			ShopTests.Buy("Product_Sword");

			DbWeapon sword = GameInfo.GetMyUserData().DbWeaponList.DbWeapons.Single();
			subrule_weapon_params.StarSoulstoneStatus ranges = RuleFactory.GetFactory().FindPrefab("rule_weapons").transform.Find("params").GetComponent<subrule_weapon_params>().StarLevels.Single(x => x.StarLevel == sword.star_level);
			Assert.Equal(Rules.GetRules().weapons_weapon_options.GetStarLevelWeapon(sword.star_level).OptionCount, sword.WeaponParams.Count);
			foreach (WeaponInfo.WeaponState option in sword.WeaponParams)
				Assert.InRange(option.Value, ranges.GetWeaponStateRange(option.Type).x, ranges.GetWeaponStateRange(option.Type).y);
		}
	}
}
