using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Equipment: weapons, soulstones, creatures (jobs.md §8), the menus' handlers against the in-process stand-in servers.</summary>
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

	/// <summary>Blank art the lists need: head icons per hero, soulstone icons (both sets) per option type and size.</summary>
	static void Icons()
	{
		GameObject heads = new GameObject("CharacterHeadIcons");
		foreach (string hero in new[] { "Character_Knight", "Character_Archer", "Character_Magician" })
			Menus.Child(heads, hero);
		PrefabFactory.GetFactory().AddObject(heads);
		foreach (string kind in new[] { "SoulstoneIcons", "ScaledSoulstoneIcons" })
		{
			GameObject soulstones = new GameObject(kind);
			foreach (WEAPON_OPTION_TYPE type in System.Enum.GetValues(typeof(WEAPON_OPTION_TYPE)))
				foreach (string size in new[] { "s", "m", "l" })
					Menus.Child(soulstones, type + "_" + size);
			OutgamePrefabFactory.GetFactory().AddObject(soulstones);
		}
	}

	/// <summary>
	/// The equipment menu: tab bodies with their scrollers, bottom modes and slot counts; the line prefabs and dialogs
	/// under each tab's inactive "Prefabs".
	/// </summary>
	static GameObject MenuPrefab()
	{
		Icons();
		EquipmentMenu menu = HeroTests.Asset<EquipmentMenu>("EquipmentMenu");
		menu.WeponOptionTypes = new List<string> { "attack", "defense", "dexterity" };
		GameObject root = menu.gameObject;
		foreach (string scroller in new[] { "WeaponTab/EquipmentMenuCharacterScroller", "WeaponTab/EquipmentMenuWeaponScroller", "SoulstoneTab/EquipmentMenuSoulstoneScroller" })
		{
			string region = scroller.Split('/')[1].Replace("Scroller", "ScrollButton");
			Menus.Child(root, "TabMenuBodies/" + scroller).AddComponent<TouchScroller>().PanelRegion = region;
			Menus.Child(root, "TabMenuBodies/" + scroller + "/Region").AddComponent<TouchRegion>().InputButtonName = region;
		}
		foreach (string text in new[] { "WeaponTab/WeaponNumberPlusButton/NumberText", "SoulstoneTab/SoulstoneNumberPlusButton/NumberText",
			"WeaponTab/BottomMenu/BottomModes/MODE_DECOMPOSE_WEAPON/SellText/NumberText", "SoulstoneTab/BottomMenu/BottomModes/MODE_SELL_SOULSTONE/SellingPriceText" })
			Menus.Child(root, "TabMenuBodies/" + text).AddComponent<TextMesh>();
		Menus.Child(root, "TabMenuBodies/WeaponTab/BottomMenu/BottomModes/MODE_NORMAL");
		Menus.Child(root, "TabMenuBodies/SoulstoneTab/BottomMenu/BottomModes/MODE_NORMAL");
		Menus.Child(root, "TabMenuBodies/SoulstoneTab/TabRightMenu/all").AddComponent<GuiButton>();
		Menus.Child(root, "TabMenuBodies/SoulstoneTab/Composition/ProbabilityText").AddComponent<TextMesh>();
		for (int slot = 0; slot < 4; ++slot)
			Menus.Child(root, "TabMenuBodies/SoulstoneTab/Composition/ComposingSoulstones/Soulstone" + slot).AddComponent<GuiButton>().ButtonId = "ComposingSoulstoneButton";
		foreach (string tab in new[] { "WeaponTab", "SoulstoneTab" })
			Menus.Child(root, "TabMenuBodies/" + tab + "/Prefabs").SetActive(false);
		string weapons = "TabMenuBodies/WeaponTab/Prefabs/";
		Menus.Child(root, weapons + "CharacterGroupPrefab/CharacterSlots");
		Menus.Child(root, weapons + "CharacterInfoLinePrefab/CharacterInfo/CharacterIconSlot").transform.parent.parent.gameObject.AddComponent<LeftTopUi>();
		Menus.Child(root, weapons + "CharacterInfoLinePrefab/CharacterButton").AddComponent<GuiButton>().ButtonId = "CharacterButton";
		Menus.Child(root, weapons + "WeaponGroupPrefab/Slots");
		Menus.Child(root, weapons + "WeaponInfoLinePrefab/BasicWeaponInfo/Character/CharacterIconSlot").transform.parent.parent.parent.gameObject.AddComponent<LeftTopUi>();
		foreach (string button in new[] { "State/Normal/WeaponBasicButton", "State/Expanded/WeaponExpandedButton", "State/Selection/WeaponSelectionButton",
			"ExpandedWeaponInfo/WeaponRemodelingButton", "ExpandedWeaponInfo/WeaponEquipButton", "ExpandedWeaponInfo/WeaponDetachButton" })
			Menus.Child(root, weapons + "WeaponInfoLinePrefab/" + button).AddComponent<GuiButton>().ButtonId = button.Split('/').Last();
		string soulstones = "TabMenuBodies/SoulstoneTab/Prefabs/";
		Menus.Child(root, soulstones + "SoulstoneGroupPrefab/Slots");
		Menus.Child(root, soulstones + "SoulstonePrefabs").AddComponent<LeftTopUi>();
		Menus.Child(root, soulstones + "SoulstonePrefabs/SoulstoneButton").AddComponent<GuiButton>().ButtonId = "SoulstoneButton";
		Menus.Child(root, soulstones + "SoulstonePrefabs/SoulstoneInfo/ValueText").AddComponent<TextMesh>();
		foreach (string dialog in new[] { "WeaponTab/WeaponSellConfirmDialog", "WeaponTab/Dialog_WeaponSlotExtention", "WeaponTab/Dialog_WeaponFullSlots",
			"SoulstoneTab/Dialog_NotEnoughDiamond", "SoulstoneTab/Dialog_SoulstoneSlotExtention", "SoulstoneTab/Dialog_SoulstoneFullSlots",
			"SoulstoneTab/Dialog_ConfirmSoulstoneComposing", "SoulstoneTab/Dialog_NotEnoughGoldOrHonor", "SoulstoneTab/Dialog_SoulstoneComposedResult",
			"SoulstoneTab/Dialog_ConfirmSoulstoneSelling" })
		{
			string[] parts = dialog.Split('/');
			Menus.Child(root, "TabMenuBodies/" + parts[0] + "/Prefabs/" + parts[1] + "Prefab").AddComponent<MessageDialog>().DialogId = parts[1];
		}
		return root;
	}

	/// <summary>The equipment menu opened on a hero (as the hero's details open it), or on all heroes.</summary>
	static EquipmentMenu Open(ulong characterId = 0)
	{
		EquipmentMenu menu = ((GameObject)Object.Instantiate(MenuPrefab())).GetComponent<EquipmentMenu>();
		menu.SetInitialCharacterId(characterId);
		Engine.RunFrame(0.02f);
		return menu;
	}

	/// <summary>The listed weapon lines' weapon ids.</summary>
	static ulong[] WeaponLines()
	{
		return GameObject.Find("WeaponGroup").transform.Find("Slots").Cast<Transform>().Select(x => ulong.Parse(x.GetComponent<GuiValueObject>().ValueString)).ToArray();
	}

	static GuiButton WeaponButton(ulong weaponId, string path)
	{
		return GameObject.Find("WeaponGroup").transform.Find("Slots").Cast<Transform>()
			.Single(x => x.GetComponent<GuiValueObject>().ValueString == weaponId.ToString()).Find(path).GetComponent<GuiButton>();
	}

	static ulong[] SoulstoneLines()
	{
		return GameObject.Find("SoulstoneGroup").transform.Find("Slots").Cast<Transform>().Select(x => ulong.Parse(x.Find("SoulstoneButton").GetComponent<GuiButton>().UserExtendId)).ToArray();
	}

	static GuiButton SoulstoneButton(ulong soulstoneId)
	{
		return GameObject.Find("SoulstoneGroup").transform.Find("Slots").Cast<Transform>()
			.Select(x => x.Find("SoulstoneButton").GetComponent<GuiButton>()).Single(x => x.UserExtendId == soulstoneId.ToString());
	}

	static string Text(Component menu, string path)
	{
		return menu.transform.Find(path).GetComponent<TextMesh>().text;
	}

	static StoredCharacter Hero(StoredUser me, int characterInfoId)
	{
		return me.Characters.Single(x => x.CharacterInfoId == characterInfoId);
	}

	/// <summary>J73: the weapon tab lists the weapons of the picked hero's class; the soulstone tab lists the stones not set in a weapon.</summary>
	[Fact]
	public void TabsListWeaponsOfTheHerosClassAndFreeSoulstones()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredWeapon sword = null;
			StoredSoulstone free = null;
			StoredUser me = HeroTests.LogIn(client, (store, user) =>
			{
				sword = Sword(store, user);
				free = Soulstone(store, user);
				Sword(store, user).Sockets[0] = Soulstone(store, user).SoulstoneId;
			});
			EquipmentMenu menu = Open();
			Assert.Equal(2, WeaponLines().Length);
			Assert.Equal("2/30", Text(menu, "TabMenuBodies/WeaponTab/WeaponNumberPlusButton/NumberText"));

			menu.OnButtonUp(Menus.Button("CharacterButton", Hero(me, 2).CharacterId.ToString()));
			Assert.Empty(WeaponLines());
			menu.OnButtonUp(Menus.Button("CharacterButton", Hero(me, 1).CharacterId.ToString()));
			Assert.Equal(2, WeaponLines().Length);

			menu.OnButtonUp(Menus.Button("SoulstoneTabButton"));
			Assert.Equal(new[] { free.SoulstoneId }, SoulstoneLines());
		}
	}

	/// <summary>J74, J75: the hero in focus takes the weapon from the hero holding it; detaching leaves it unheld.</summary>
	[Fact]
	public void WeaponIsEquippedOnTheHeroThenDetached()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredWeapon sword = null;
			StoredUser me = HeroTests.LogIn(client, (store, user) =>
			{
				sword = Sword(store, user);
				user.Characters.Add(store.NewCharacter(1, 1));
				user.Characters.Last().WeaponId = sword.WeaponId;
			});
			StoredCharacter[] knights = me.Characters.Where(x => x.CharacterInfoId == 1).ToArray();
			EquipmentMenu menu = Open(knights[0].CharacterId);

			menu.OnButtonUp(WeaponButton(sword.WeaponId, "ExpandedWeaponInfo/WeaponEquipButton"));
			Menus.Settle();
			Assert.Equal(new ulong[] { sword.WeaponId, 0 }, knights.Select(x => x.WeaponId));
			Assert.Equal(new ulong[] { sword.WeaponId, 0 }, knights.Select(x => GameInfo.GetMyUserData().FindCharacter(x.CharacterId).weapon_id));
			Assert.True(WeaponButton(sword.WeaponId, "ExpandedWeaponInfo/WeaponDetachButton").gameObject.activeSelf);

			menu.OnButtonUp(WeaponButton(sword.WeaponId, "ExpandedWeaponInfo/WeaponDetachButton"));
			Menus.Settle();
			Assert.Equal(0UL, knights[0].WeaponId);
			Assert.Equal(0UL, GameInfo.GetMyUserData().FindCharacter(knights[0].CharacterId).weapon_id);
		}
	}

	/// <summary>J76: weapons picked in the decomposition mode are priced, sold after the dialog's OK and taken off their hero.</summary>
	[Fact]
	public void PickedWeaponsAreSoldAndTakenOffTheirHero()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredWeapon held = null, kept = null;
			StoredUser me = HeroTests.LogIn(client, (store, user) => { held = Sword(store, user); kept = Sword(store, user); Hero(user, 1).WeaponId = held.WeaponId; });
			EquipmentMenu menu = Open();

			menu.OnButtonUp(Menus.Button("DecompositionModeButton"));
			menu.OnButtonUp(WeaponButton(held.WeaponId, "State/Selection/WeaponSelectionButton"));
			Assert.Equal("100", Text(menu, "TabMenuBodies/WeaponTab/BottomMenu/BottomModes/MODE_DECOMPOSE_WEAPON/SellText/NumberText"));
			menu.OnButtonUp(Menus.Button("DecomposeWeaponButton"));
			Menus.PressOk("WeaponSellConfirmDialog");
			Menus.Settle();

			Assert.Equal(new[] { kept.WeaponId }, me.Weapons.Select(x => x.WeaponId));
			Assert.Equal(new[] { kept.WeaponId }, WeaponLines());
			Assert.Equal(0UL, GameInfo.GetMyUserData().FindCharacter(Hero(me, 1).CharacterId).weapon_id);
			Assert.Equal(1100, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold"));
		}
	}

	/// <summary>J78: soulstones picked in the selling mode are priced, sold after the dialog's OK and leave the list.</summary>
	[Fact]
	public void PickedSoulstonesAreSold()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredSoulstone sold = null, kept = null;
			StoredUser me = HeroTests.LogIn(client, (store, user) => { sold = Soulstone(store, user); kept = Soulstone(store, user); });
			EquipmentMenu menu = Open();
			menu.OnButtonUp(Menus.Button("SoulstoneTabButton"));

			menu.OnButtonUp(Menus.Button("SellSoulstoneModeButton"));
			menu.OnButtonUp(SoulstoneButton(sold.SoulstoneId));
			Assert.Equal("50", Text(menu, "TabMenuBodies/SoulstoneTab/BottomMenu/BottomModes/MODE_SELL_SOULSTONE/SellingPriceText"));
			menu.OnButtonUp(Menus.Button("SellSoulstonesButton"));
			Menus.PressOk("Dialog_ConfirmSoulstoneSelling");
			Menus.Settle();

			Assert.Equal(new[] { kept.SoulstoneId }, me.Soulstones.Select(x => x.SoulstoneId));
			Assert.Equal(new[] { kept.SoulstoneId }, SoulstoneLines());
			Assert.Equal(1050, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold"));
		}
	}

	/// <summary>J80, J81: weapon and soulstone slots are expanded for diamonds after each dialog's OK; without the diamonds only a dialog says so.</summary>
	[Fact]
	public void WeaponAndSoulstoneSlotsExpandForDiamonds()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = HeroTests.LogIn(client, (store, user) => user.Items["Item_Diamond"] = 20);
			EquipmentMenu menu = Open();

			menu.OnButtonUp(Menus.Button("WeaponNumberPlusButton"));
			Menus.PressOk("Dialog_WeaponSlotExtention");
			Menus.Settle();
			menu.OnButtonUp(Menus.Button("SoulstoneNumberPlusButton"));
			Menus.PressOk("Dialog_SoulstoneSlotExtention");
			Menus.Settle();

			Assert.Equal((35, 35), (me.MaxWeapons, me.MaxSoulstones));
			Assert.Equal("0/35", Text(menu, "TabMenuBodies/WeaponTab/WeaponNumberPlusButton/NumberText"));
			Assert.Equal("0/35", Text(menu, "TabMenuBodies/SoulstoneTab/SoulstoneNumberPlusButton/NumberText"));
			menu.OnButtonUp(Menus.Button("WeaponNumberPlusButton"));
			Assert.NotNull(GameObject.Find("Dialog_NotEnoughDiamond"));
			Assert.Null(GameObject.Find("Dialog_WeaponSlotExtention"));
		}
	}

	/// <summary>The weapon remodeling menu as a prefab: the weapon info and option line prefabs, one slot per option, its dialogs; the socket menu it opens.</summary>
	static GameObject RemodelingPrefab()
	{
		WeaponRemodelingMenu menu = HeroTests.Asset<WeaponRemodelingMenu>("WeaponRemodelingMenu");
		GameObject root = menu.gameObject;
		for (int slot = 0; slot < 4; ++slot)
			Menus.Child(root, "Modify/OptionSlots/Slot" + slot);
		Menus.Child(root, "Prefabs").SetActive(false);
		Menus.Child(root, "Prefabs/WeaponInfoPrefab");
		Menus.Child(root, "Prefabs/RemodelingLinePrefab/RemodelingOptionTypes/FIXED_OPTION").transform.parent.parent.gameObject.AddComponent<LeftTopUi>();
		foreach (string button in new[] { "DINAMIC_OPTION/RemodelingWeaponParamButton", "SOCKET_OPTION/Buttons/CombineSoulstoneButton", "SOCKET_OPTION/Buttons/BreakingSoulstoneButton" })
			Menus.Child(root, "Prefabs/RemodelingLinePrefab/RemodelingOptionTypes/" + button).AddComponent<GuiButton>().ButtonId = button.Split('/').Last();
		foreach (string dialog in new[] { "Dialog_NotEnoughDiamond", "Dialog_NotEnoughGold", "WeaponRemodelingOptionsConfirmDialog", "RemodelingWeaponParamConfirmDialog", "BreakingSoulstoneConfirmDialog" })
			Menus.Child(root, "Prefabs/" + dialog + "Prefab").AddComponent<MessageDialog>().DialogId = dialog;

		WeaponSocketCombineMenu combine = HeroTests.Asset<WeaponSocketCombineMenu>("WeaponSocketCombineMenu");
		combine.gameObject.AddComponent<TouchScroller>();
		Menus.Child(combine.gameObject, "Prefabs").SetActive(false);
		Menus.Child(combine.gameObject, "Prefabs/SoulstoneGroupPrefab/Slots");
		Menus.Child(combine.gameObject, "Prefabs/SoulstonePrefabs").AddComponent<LeftTopUi>();
		Menus.Child(combine.gameObject, "Prefabs/SoulstonePrefabs/SoulstoneButton").AddComponent<GuiButton>().ButtonId = "SoulstoneButton";
		Menus.Child(combine.gameObject, "Prefabs/Dialog_ConfirmCombineSoulstonePrefab").AddComponent<MessageDialog>().DialogId = "Dialog_ConfirmCombineSoulstone";
		menu.WeaponSocketCombineMenuPrefab = combine.gameObject;
		return root;
	}

	/// <summary>The remodeling menu of a weapon, opened from its line's remodeling button in the equipment menu.</summary>
	static WeaponRemodelingMenu OpenRemodeling(ulong weaponId)
	{
		EquipmentMenu equipment = Open();
		equipment.WeaponRemodelingMenuPrefab = RemodelingPrefab();
		equipment.OnButtonUp(WeaponButton(weaponId, "ExpandedWeaponInfo/WeaponRemodelingButton"));
		Engine.RunFrame(0.02f);
		return Object.FindObjectsOfType<WeaponRemodelingMenu>().Single(x => x.name.EndsWith("(Clone)"));
	}

	/// <summary>The shown option line's button of that kind (the first).</summary>
	static GuiButton LineButton(string path)
	{
		return GameObject.Find("WeaponGroup").transform.Cast<Transform>().Where(x => x.name == "RemodelingLine")
			.Select(x => x.Find("RemodelingOptionTypes/" + path)).First(x => x.gameObject.activeInHierarchy).GetComponent<GuiButton>();
	}

	static void AssertSameParams(StoredWeapon weapon)
	{
		DbWeapon local = GameInfo.GetMyUserData().DbWeaponList.FindWeapon(weapon.WeaponId);
		Assert.Equal(weapon.Options.Select(x => ((WEAPON_STATE_TYPE)x.Type, (float)x.Value)), local.WeaponParams.Select(x => (x.Type, x.Value)));
	}

	/// <summary>J82, J83: the option types and then one option's value are drawn again by the server after each dialog's OK, paid and shown.</summary>
	[Fact]
	public void WeaponOptionsAreDrawnAgain()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredWeapon sword = null;
			HeroTests.LogIn(client, (store, user) => sword = Sword(store, user));
			WeaponRemodelingMenu menu = OpenRemodeling(sword.WeaponId);

			menu.OnButtonUp(Menus.Button("RemodelingTypesButton"));
			Menus.PressOk("WeaponRemodelingOptionsConfirmDialog");
			Menus.Settle();
			AssertSameParams(sword);
			Assert.Equal(90, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Diamond"));

			int gold = GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold");
			menu.OnButtonUp(LineButton("DINAMIC_OPTION/RemodelingWeaponParamButton"));
			Menus.PressOk("RemodelingWeaponParamConfirmDialog");
			Menus.Settle();
			AssertSameParams(sword);
			// Paid in gold, as the rule's RemodelingValueCostGold says.
			Assert.Equal(gold - 10, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold"));
			Assert.Equal(90, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Diamond"));
		}
	}

	/// <summary>J85, J84: a stone picked in the socket menu is set into the empty socket; breaking it empties the socket and the stone is gone.</summary>
	[Fact]
	public void SoulstoneIsSocketedThenBroken()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredWeapon sword = null;
			StoredSoulstone stone = null;
			StoredUser me = HeroTests.LogIn(client, (store, user) => { sword = Sword(store, user); stone = Soulstone(store, user); });
			WeaponRemodelingMenu menu = OpenRemodeling(sword.WeaponId);

			menu.OnButtonUp(LineButton("SOCKET_OPTION/Buttons/CombineSoulstoneButton"));
			Engine.RunFrame(0.02f);
			WeaponSocketCombineMenu combine = Object.FindObjectsOfType<WeaponSocketCombineMenu>().Single(x => x.name.EndsWith("(Clone)"));
			combine.OnButtonUp(GameObject.Find("SoulstoneGroup").transform.Find("Slots/Soulstone/SoulstoneButton").GetComponent<GuiButton>());
			combine.OnButtonUp(Menus.Button("CombineButton"));
			Menus.PressOk("Dialog_ConfirmCombineSoulstone");
			Menus.Settle();
			Assert.Equal(stone.SoulstoneId, sword.Sockets[0]);
			Assert.Equal(stone.SoulstoneId, GameInfo.GetMyUserData().DbWeaponList.FindWeapon(sword.WeaponId).sockets[0]);
			Assert.True(combine == null);

			menu.OnButtonUp(LineButton("SOCKET_OPTION/Buttons/BreakingSoulstoneButton"));
			Menus.PressOk("BreakingSoulstoneConfirmDialog");
			Menus.Settle();
			Assert.Equal(0UL, sword.Sockets[0]);
			Assert.Empty(me.Soulstones);
			Assert.Equal(0UL, GameInfo.GetMyUserData().DbWeaponList.FindWeapon(sword.WeaponId).sockets[0]);
			Assert.Empty(GameInfo.GetMyUserData().DbSoulstoneList.DbSoulstones);
		}
	}

	/// <summary>J77: two picked stones show their odds and, after the dialog's OK, the first takes in the other a star higher; the cost is paid.</summary>
	[Fact]
	public void PickedSoulstonesAreComposed()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredSoulstone first = null, second = null;
			StoredUser me = HeroTests.LogIn(client, (store, user) => { first = Soulstone(store, user); second = Soulstone(store, user); });
			EquipmentMenu menu = Open();
			menu.OnButtonUp(Menus.Button("SoulstoneTabButton"));

			menu.OnButtonUp(SoulstoneButton(first.SoulstoneId));
			menu.OnButtonUp(SoulstoneButton(second.SoulstoneId));
			Assert.Equal("100%", Text(menu, "TabMenuBodies/SoulstoneTab/Composition/ProbabilityText"));
			menu.OnButtonUp(Menus.Button("ComposeSoulstoneButton"));
			Menus.PressOk("Dialog_ConfirmSoulstoneComposing");
			Menus.Settle();

			StoredSoulstone composed = me.Soulstones.Single();
			Assert.Equal((2, 2), (composed.StarLevel, composed.Options.Count));
			DbSoulstone local = GameInfo.GetMyUserData().DbSoulstoneList.DbSoulstones.Single();
			Assert.Equal((composed.SoulstoneId, 2), (local.soulstone_id, local.star_level));
			Assert.Equal(900, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold"));
			Assert.NotNull(GameObject.Find("Dialog_SoulstoneComposedResult"));
		}
	}

	/// <summary>
	/// The equipment menu opened from a battle's party menu to pick its creature: the creature tab's group slot, the
	/// group and line prefabs (a line per listed creature, with its avatar) under an inactive "Prefabs", the texts.
	/// </summary>
	static EquipmentMenu OpenCreatures(string battleId)
	{
		GameObject root = MenuPrefab();
		root.GetComponent<EquipmentMenu>().CreatureList = new List<string> { "Character_Wolf" };
		Menus.Child(root, "TabMenuBodies/CreatureTab/CreatureGroupSlot");
		foreach (string text in new[] { "TitleText", "SubText" })
			Menus.Child(root, "TabMenuBodies/CreatureTab/" + text).AddComponent<TextMesh>();
		Menus.Child(root, "TabMenuBodies/CreatureTab/Prefabs").SetActive(false);
		Menus.Child(root, "TabMenuBodies/CreatureTab/Prefabs/CreatureGroupPrefab/Slots");
		Menus.Child(root, "TabMenuBodies/CreatureTab/Prefabs/CreatureAvatarPrefabs/Avatar_Wolf");
		GameObject line = Menus.Child(root, "TabMenuBodies/CreatureTab/Prefabs/CreaturePrefab");
		line.AddComponent<LeftTopUi>();
		line.AddComponent<GuiButton>().ButtonId = "CreatureButton";
		Menus.Child(line, "CreatureAvatarSlot");
		EquipmentMenu menu = ((GameObject)Object.Instantiate(root)).GetComponent<EquipmentMenu>();
		menu.SetSelectingCreatureIsEnabled(true, battleId);
		Engine.RunFrame(0.02f);
		return menu;
	}

	/// <summary>J79: the creature picked on the creature tab becomes the battle's creature after the equip button.</summary>
	[Fact]
	public void PickedCreatureIsEquippedForTheBattle()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredCharacter wolf = null;
			StoredUser me = HeroTests.LogIn(client, (store, user) => user.Characters.Add(wolf = store.NewCharacter(4, 1)));
			EquipmentMenu menu = OpenCreatures("adventure_battle");

			GuiButton line = GameObject.Find("CreatureGroup").transform.Find("Slots").Cast<Transform>().Single().GetComponent<GuiButton>();
			menu.OnButtonUp(line);
			Assert.Equal("Bite", Text(menu, "TabMenuBodies/CreatureTab/TitleText"));
			menu.OnButtonUp(Menus.Button("EquipCreatureButton"));
			Menus.Settle();

			lock (client.Servers.Store.Sync)
				Assert.Equal(wolf.CharacterId, me.Lineups["adventure_battle"].Creature);
			Assert.Equal(wolf.CharacterId, GameInfo.GetMyUserData().FindBattleInCreature("adventure_battle").character_id);
		}
	}
}
