using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Heroes: roster, growth and skills (jobs.md §7), the menus' handlers against the in-process stand-in servers.</summary>
public class HeroTests
{
	/// <summary>The account the client logs in to (made first so a test can shape it), then the Android login.</summary>
	internal static StoredUser LogIn(StandInClient client, Action<UserStore, StoredUser> shape = null)
	{
		StoredUser me;
		lock (client.Servers.Store.Sync)
		{
			me = client.Servers.Store.CreateUser("android", "player@localhost", string.Empty, "player");
			if (shape != null)
				shape(client.Servers.Store, me);
		}
		client.LogIn();
		return me;
	}

	/// <summary>A prefab asset (a blank one from Resources) holding T, which Start runs in once copied.</summary>
	internal static T Asset<T>(string name) where T : Component
	{
		return Resources.Load<GameObject>("TestPrefabs/" + name).AddComponent<T>();
	}

	/// <summary>The troop menu as a prefab: card scroller, bottom modes, hero count, card and dialog prefabs.</summary>
	internal static GameObject TroopMenuPrefab()
	{
		TroopMenu menu = Asset<TroopMenu>("TroopMenu");
		menu.gameObject.AddComponent<TouchScroller>();
		Menus.Child(menu.gameObject, "CardRegion").AddComponent<TouchRegion>().InputButtonName = "CardButton";
		foreach (TroopMenu.BOTTOM_MENU_MODE mode in Enum.GetValues(typeof(TroopMenu.BOTTOM_MENU_MODE)))
			Menus.Child(menu.gameObject, "BottomMenu/BottomModes/" + mode);
		Menus.Child(menu.gameObject, "BottomMenu/BottomModes/MODE_SELL_CHARACTERS/PriceHonorsText").AddComponent<TextMesh>();
		Menus.Child(menu.gameObject, "Character_Tab_Menu/TabButtons");
		Menus.Child(menu.gameObject, "HeroNumberPlusButton").AddComponent<GuiButton>();
		Menus.Child(menu.gameObject, "HeroNumberPlusButton/HeroNumberText").AddComponent<TextMesh>();
		menu.CardGroupPrefab = new GameObject("CardGroupPrefab");
		Menus.Child(menu.CardGroupPrefab, "CardPivot");
		menu.BattleCardPrefab = new GameObject("BattleCardPrefab");
		foreach (string part in new[] { "CardIconPosition", "NormalCard", "RepresentativeCharacter" })
			Menus.Child(menu.BattleCardPrefab, part);
		Menus.Child(menu.BattleCardPrefab, "SelectedCard").SetActive(false);
		Menus.Child(menu.BattleCardPrefab, "CharacterButton").AddComponent<GuiButton>().ButtonId = "CharacterButton";
		menu.Dialog_SlotExtentionPrefab = Menus.DialogPrefab("Dialog_SlotExtention");
		menu.Dialog_NotEnoughDiamondToExpandSlotPrefab = Menus.DialogPrefab("Dialog_NotEnoughDiamondToExpandSlot");
		menu.Dialog_SlotIsFullPrefab = Menus.DialogPrefab("Dialog_SlotIsFull");
		menu.Dialog_Confirm_SellCharactersPrefab = Menus.DialogPrefab("Dialog_Confirm_SellCharacters");
		menu.Dialog_FullSellingCharactersPrefab = Menus.DialogPrefab("Dialog_FullSellingCharacters");
		menu.Dialog_RemainedCharacterLackCountPrefab = Menus.DialogPrefab("Dialog_RemainedCharacterLackCount");
		return menu.gameObject;
	}

	/// <summary>The troop menu opened from the lobby's troop button (my own heroes).</summary>
	static TroopMenu OpenTroop(StandInClient client, GameObject characterInfoPrefab = null)
	{
		MainMenu lobby = new GameObject("MainMenu").AddComponent<MainMenu>();
		lobby.TroopManagementPrefab = TroopMenuPrefab();
		lobby.TroopManagementPrefab.GetComponent<TroopMenu>().CharacterInfoDialogPrefab = characterInfoPrefab;
		Menus.Settle();
		lobby.OnButtonUp(Menus.Button("TroopManagementButton"));
		Menus.Settle();
		Engine.RunFrame(0.02f);
		return Object.FindObjectsOfType<TroopMenu>().Single(x => x.gameObject.activeInHierarchy);
	}

	/// <summary>The shown cards' character ids, in order.</summary>
	internal static ulong[] Cards()
	{
		return GameObject.Find("CardGroup").transform.Find("CardPivot").Cast<Transform>()
			.Select(x => ulong.Parse(x.Find("CharacterButton").GetComponent<GuiButton>().UserExtendId)).ToArray();
	}

	static void TapCard(TroopMenu menu, ulong characterId)
	{
		Transform card = GameObject.Find("CardGroup").transform.Find("CardPivot").Cast<Transform>()
			.Single(x => x.Find("CharacterButton").GetComponent<GuiButton>().UserExtendId == characterId.ToString());
		Menus.TouchScrollerButton(menu.GetComponent<TouchScroller>(), card.Find("CharacterButton").GetComponent<GuiButton>());
	}

	static string Text(Component menu, string path)
	{
		return menu.transform.Find(path).GetComponent<TextMesh>().text;
	}

	static int DialogCount(string dialogId)
	{
		return Object.FindObjectsOfType<DialogBase>().Count(x => x.DialogId == dialogId && x.name.EndsWith("(Clone)"));
	}

	/// <summary>J62: the roster shows every hero, a class tab only that class's.</summary>
	[Fact]
	public void RosterTabShowsTheHeroesOfItsClass()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = LogIn(client);
			TroopMenu menu = OpenTroop(client);
			Assert.Equal(3, Cards().Length);
			Assert.Equal("3/30", Text(menu, "HeroNumberPlusButton/HeroNumberText"));

			menu.OnButtonUp(Menus.Button("TabButton.Character_Archer"));
			Engine.RunFrame(0.02f);

			Assert.Equal(new[] { me.Characters.Single(x => x.CharacterInfoId == 2).CharacterId }, Cards());
		}
	}

	/// <summary>The hero detail menu as a prefab: level and stat texts, the parts' rows, its dialogs (hidden ones under an inactive "Prefabs").</summary>
	internal static GameObject CharacterInfoPrefab()
	{
		CharacterInfoMenu menu = Asset<CharacterInfoMenu>("CharacterInfoMenu");
		menu.PlusStateNumberFormatText = "{0}+{1}";
		foreach (string text in new[] { "CharacterLevelInfo/LevelText", "CharacterLevelInfo/HpText", "ReinforcementInfo/PART_POWER/LevelNumberText", "ReinforcementInfo/PART_POWER/PriceText" })
			Menus.Child(menu.gameObject, text).AddComponent<TextMesh>();
		Menus.Child(menu.gameObject, "UpgradeCharacterButton").AddComponent<GuiButton>();
		Menus.Child(menu.gameObject, "Prefabs").SetActive(false);
		foreach (string dialog in new[] { "Dialog_CannotUpgrade", "Dialog_UpgradeStarLevel", "Dialog_UpgradeClass", "Dialog_NotEnoughHonors", "Dialog_UpgradeCharacterResult" })
			Menus.Child(menu.gameObject, "Prefabs/" + dialog + "Prefab").AddComponent<MessageDialog>().DialogId = dialog;
		menu.Dialog_ConfirmReinforcementPrefab = new GameObject("Dialog_ConfirmReinforcement");
		Dialog_ConfirmReinforcement confirm = menu.Dialog_ConfirmReinforcementPrefab.AddComponent<Dialog_ConfirmReinforcement>();
		confirm.DialogId = "Dialog_ConfirmReinforcement";
		confirm.FailedSuccessText = confirm.FailedDecreseLevelText = confirm.FailedRetainText = string.Empty;
		menu.Dialog_NotEnoughGoldForReinforcementPrefab = Menus.DialogPrefab("Dialog_NotEnoughGoldForReinforcement");
		menu.ReinforcementResultDialogPrefab = new GameObject("ReinforcementResultDialog");
		menu.ReinforcementResultDialogPrefab.AddComponent<ReinforcementResultDialog>().DialogId = "ReinforcementResultDialog";
		return menu.gameObject;
	}

	/// <summary>My hero's detail menu, opened from a card of the troop menu (normal mode).</summary>
	static CharacterInfoMenu OpenHero(StandInClient client, ulong characterId)
	{
		TroopMenu troop = OpenTroop(client, CharacterInfoPrefab());
		TapCard(troop, characterId);
		Engine.RunFrame(0.02f);
		return Object.FindObjectsOfType<CharacterInfoMenu>().Single(x => x.gameObject.activeInHierarchy);
	}

	static StoredCharacter Knight(StoredUser me)
	{
		return me.Characters.Single(x => x.CharacterInfoId == 1);
	}

	/// <summary>J63: a card opens the hero's details: level of the star's maximum, stats, reinforcement level of the star's maximum.</summary>
	[Fact]
	public void CardOpensTheHerosDetails()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = LogIn(client, (store, user) => Knight(user).CharLevel = 3);

			CharacterInfoMenu menu = OpenHero(client, Knight(me).CharacterId);

			Assert.Equal("Lv 3/10", Text(menu, "CharacterLevelInfo/LevelText"));
			Assert.Equal("480+0", Text(menu, "CharacterLevelInfo/HpText"));
			Assert.Equal("0/3", Text(menu, "ReinforcementInfo/PART_POWER/LevelNumberText"));
			Assert.Equal("100", Text(menu, "ReinforcementInfo/PART_POWER/PriceText"));
		}
	}

	/// <summary>J64: picked cards are priced in honor and sold; a pick that would leave three heroes or fewer is refused.</summary>
	[Fact]
	public void SellingPickedHeroesPaysHonorAndKeepsThreeHeroes()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = LogIn(client, (store, user) => user.Characters.AddRange(Enumerable.Range(0, 2).Select(x => store.NewCharacter(1, 1))));
			TroopMenu menu = OpenTroop(client);
			ulong[] cards = Cards();
			menu.OnButtonUp(Menus.Button("Normal_SellCharactersButton"));

			TapCard(menu, cards[0]);
			TapCard(menu, cards[1]);
			TapCard(menu, cards[2]);
			Assert.Equal(1, DialogCount("Dialog_RemainedCharacterLackCount"));
			Assert.Equal("20", Text(menu, "BottomMenu/BottomModes/MODE_SELL_CHARACTERS/PriceHonorsText"));
			menu.OnButtonUp(Menus.Button("SellCharacters_SellButton"));
			Menus.PressOk("Dialog_Confirm_SellCharacters");
			Menus.Settle();

			Assert.Equal(cards.Skip(2), Cards());
			Assert.Equal(3, me.Characters.Count);
			Assert.Equal(20, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Honor"));
			Assert.Equal(20, me.GetItem("Item_Honor"));
		}
	}

	/// <summary>J65: a card picked in the representative mode becomes the representative hero on the server.</summary>
	[Fact]
	public void PickedCardBecomesTheRepresentativeHero()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = LogIn(client);
			TroopMenu menu = OpenTroop(client);
			ulong archer = me.Characters.Single(x => x.CharacterInfoId == 2).CharacterId;

			menu.OnButtonUp(Menus.Button("Normal_UserCharacterButton"));
			TapCard(menu, archer);
			Menus.Settle();

			Assert.Equal(archer, me.UserCharacterId);
			Assert.Equal(archer, GameInfo.GetMyUserData().DbUserInfo.user_character_id);
		}
	}

	/// <summary>J66: the hero slots are expanded for diamonds after the dialog's OK; with too few diamonds only a dialog says so.</summary>
	[Fact]
	public void HeroSlotsExpandForDiamonds()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = LogIn(client, (store, user) => user.Items["Item_Diamond"] = 19);
			TroopMenu menu = OpenTroop(client);

			menu.OnButtonUp(Menus.Button("HeroNumberPlusButton"));
			Menus.PressOk("Dialog_SlotExtention");
			Menus.Settle();
			Assert.Equal("3/35", Text(menu, "HeroNumberPlusButton/HeroNumberText"));
			Assert.Equal(35, me.MaxCharacters);
			Assert.Equal(9, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Diamond"));

			menu.OnButtonUp(Menus.Button("HeroNumberPlusButton"));
			Assert.Equal(1, DialogCount("Dialog_NotEnoughDiamondToExpandSlot"));
			Assert.Equal(0, DialogCount("Dialog_SlotExtention"));
		}
	}

	/// <summary>J67: a confirmed reinforcement pays gold and raises the part; the level row shows it and the quest is reported. Without the gold only a dialog shows.</summary>
	[Fact]
	public void ReinforcementRaisesThePartForGold()
	{
		using (StandInClient client = new StandInClient())
		{
			client.Servers.Settings.ReinforcementUpChance = 1;
			StoredUser me = LogIn(client, (store, user) => user.Items["Item_Gold"] = 150);
			CharacterInfoMenu menu = OpenHero(client, Knight(me).CharacterId);

			menu.OnButtonUp(Menus.Button("PART_POWER"));
			Menus.PressOk("Dialog_ConfirmReinforcement");
			Menus.Settle();

			Assert.Equal(1, Knight(me).PartPower);
			Assert.Equal(1, GameInfo.GetMyUserData().FindCharacter(Knight(me).CharacterId).part_levels[0]);
			Assert.Equal("1/3", Text(menu, "ReinforcementInfo/PART_POWER/LevelNumberText"));
			Assert.Equal(50, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold"));
			Assert.Equal(1, DialogCount("ReinforcementResultDialog"));

			menu.OnButtonUp(Menus.Button("PART_HEALTH"));
			Assert.Equal(1, DialogCount("Dialog_NotEnoughGoldForReinforcement"));
			Assert.Equal(0, DialogCount("Dialog_ConfirmReinforcement"));
		}
	}

	/// <summary>
	/// The skill menu as a prefab: the character and skill scrollers, the line prefabs under an inactive "Prefabs"
	/// and its dialogs; the head icons (art) as a blank icon per hero.
	/// </summary>
	internal static GameObject SkillMenuPrefab()
	{
		GameObject icons = new GameObject("CharacterHeadIcons");
		foreach (string hero in new[] { "Character_Knight", "Character_Archer", "Character_Magician" })
			Menus.Child(icons, hero);
		PrefabFactory.GetFactory().AddObject(icons);
		SkillMenu menu = Asset<SkillMenu>("SkillMenu");
		Menus.Child(menu.gameObject, "CharacterFrame/CharacterGroupPosition").transform.parent.gameObject.AddComponent<TouchScroller>();
		Menus.Child(menu.gameObject, "SkillFrame/SkillGroupPosition").transform.parent.gameObject.AddComponent<TouchScroller>();
		Menus.Child(menu.gameObject, "Prefabs").SetActive(false);
		Menus.Child(menu.gameObject, "Prefabs/CharacterFramePrefabs/CharacterGroupPrefab/CharacterSlots");
		Menus.Child(menu.gameObject, "Prefabs/CharacterFramePrefabs/CharacterInfoLinePrefab/CharacterIconSlot");
		Menus.Child(menu.gameObject, "Prefabs/CharacterFramePrefabs/CharacterInfoLinePrefab/CharacterButton").AddComponent<GuiButton>().ButtonId = "CharacterButton";
		Menus.Child(menu.gameObject, "Prefabs/SkillFramePrefabs/SkillGroupPrefab");
		Menus.Child(menu.gameObject, "Prefabs/SkillFramePrefabs/MainSkillTitleLabel");
		Menus.Child(menu.gameObject, "Prefabs/SkillFramePrefabs/SocketSkillTitleLabel");
		foreach (string button in new[] { "UpgradeButton", "EquipButton", "AcquisitionButton" })
			Menus.Child(menu.gameObject, "Prefabs/SkillFramePrefabs/SkillInfoLinePrefab/SkillButtons/" + button).AddComponent<GuiButton>().ButtonId = button;
		Menus.Child(menu.gameObject, "Prefabs/SkillFramePrefabs/SkillInfoLinePrefab/SkillInfo/SkillLevelText").AddComponent<TextMesh>();
		foreach (string dialog in new[] { "MainSkillUpgradeConfirmDialog", "SkillChangeConfirmDialog", "NotEnoughGoldDialog" })
			Menus.Child(menu.gameObject, "Prefabs/" + dialog + "Prefab").AddComponent<MessageDialog>().DialogId = dialog;
		return menu.gameObject;
	}

	/// <summary>The skill menu focused on a hero, as the hero's detail menu opens it.</summary>
	static SkillMenu OpenSkills(ulong characterId)
	{
		SkillMenu menu = ((GameObject)Object.Instantiate(SkillMenuPrefab())).GetComponent<SkillMenu>();
		menu.SetInitialCharacterId(characterId);
		Engine.RunFrame(0.02f);
		return menu;
	}

	/// <summary>The skill lines shown, each as its upgrade button's id and its level text.</summary>
	static Dictionary<string, string> SkillLines()
	{
		return GameObject.Find("SkillGroup").transform.Cast<Transform>().Where(x => x.name == "SkillInfoLine").ToDictionary(
			x => x.Find("SkillButtons/UpgradeButton").GetComponent<GuiButton>().UserExtendId,
			x => x.Find("SkillInfo/SkillLevelText").GetComponent<TextMesh>().text);
	}

	static GuiButton SkillButton(string upgradeId, string button)
	{
		Transform line = GameObject.Find("SkillGroup").transform.Cast<Transform>()
			.Single(x => x.name == "SkillInfoLine" && x.Find("SkillButtons/UpgradeButton").GetComponent<GuiButton>().UserExtendId == upgradeId);
		return line.Find("SkillButtons/" + button).GetComponent<GuiButton>();
	}

	/// <summary>J72: the detail menu's skill button opens the skill menu on that hero (its main skill and its class's socket skills).</summary>
	[Fact]
	public void DetailsOpenTheSkillMenuOnTheHero()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = LogIn(client);
			CharacterInfoMenu details = OpenHero(client, Knight(me).CharacterId);
			details.SkillMenuButtonPrefab = SkillMenuPrefab();

			details.OnButtonUp(Menus.Button("SkillMenuButton"));
			Engine.RunFrame(0.02f);

			Assert.Equal(new Dictionary<string, string> { { "MainSkill.SkillTree_Knight", "Lv 1/2" }, { "SocketSkill.SkillTree_Socket_Guard", "Lv 0/1" } }, SkillLines());
		}
	}

	/// <summary>J69: a hero of enough stars levels its main skill up for gold after the dialog's OK.</summary>
	[Fact]
	public void MainSkillLevelsUpForGold()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = LogIn(client, (store, user) => Knight(user).StarLevel = 2);
			SkillMenu menu = OpenSkills(Knight(me).CharacterId);

			menu.OnButtonUp(SkillButton("MainSkill.SkillTree_Knight", "UpgradeButton"));
			Menus.PressOk("MainSkillUpgradeConfirmDialog");
			Menus.Settle();

			Assert.Equal(2, Knight(me).MainSkillLevel);
			Assert.Equal("Lv 2/2", SkillLines()["MainSkill.SkillTree_Knight"]);
			Assert.Equal(900, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold"));
		}
	}

	/// <summary>J70, J71: a socket skill is learnt on account of a hero of its class, then equipped on the hero after the dialog's OK.</summary>
	[Fact]
	public void SocketSkillIsLearntThenEquipped()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = LogIn(client);
			SkillMenu menu = OpenSkills(Knight(me).CharacterId);

			menu.OnButtonUp(SkillButton("SocketSkill.SkillTree_Socket_Guard", "AcquisitionButton"));
			Menus.Settle();
			Assert.Equal(1, me.SocketSkills["Guard"]);
			Assert.Equal("Lv 1/1", SkillLines()["SocketSkill.SkillTree_Socket_Guard"]);

			menu.OnButtonUp(SkillButton("SocketSkill.SkillTree_Socket_Guard", "EquipButton"));
			Menus.PressOk("SkillChangeConfirmDialog");
			Menus.Settle();
			Assert.Equal(("Guard", 1), (Knight(me).SocketSkillId, Knight(me).SocketSkillLevel));
			DbCharacterInfo knight = GameInfo.GetMyUserData().FindCharacter(Knight(me).CharacterId);
			Assert.Equal(("Guard", 1), (knight.socket_skill_id, knight.socket_skill_level));
		}
	}

	/// <summary>J68: a hero at its star's top level and reinforcement is upgraded a star for honor after the dialog's OK; a hero below the top level only gets a dialog saying it cannot.</summary>
	[Fact]
	public void HeroAtTheTopIsUpgradedAStar()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = LogIn(client, (store, user) =>
			{
				StoredCharacter knight = Knight(user);
				(knight.CharLevel, knight.PartPower, knight.PartHealth) = (10, 3, 3);
				user.Items["Item_Honor"] = 10;
			});
			CharacterInfoMenu menu = OpenHero(client, Knight(me).CharacterId);

			menu.OnButtonUp(Menus.Button("UpgradeCharacterButton"));
			Menus.PressOk("Dialog_UpgradeStarLevel");
			Menus.Settle();
			Assert.Equal(2, Knight(me).StarLevel);
			Assert.Equal(0, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Honor"));
			Assert.Equal("Lv 10/20", Text(menu, "CharacterLevelInfo/LevelText"));
			Assert.NotNull(GameObject.Find("Dialog_UpgradeCharacterResult"));

			menu.SetSelectedCharacterId(me.Characters.Single(x => x.CharacterInfoId == 2).CharacterId);
			menu.OnButtonUp(Menus.Button("UpgradeCharacterButton"));
			Assert.NotNull(GameObject.Find("Dialog_CannotUpgrade"));
		}
	}
}
