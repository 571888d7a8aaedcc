using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Heroes: roster, growth and skills, through the shipped views against the in-process stand-in servers.</summary>
public class HeroTests
{
	/// <summary>The account the client logs in to (made first so a test can shape it), then the Android login.</summary>
	internal static StoredUser LogIn(StandInClient client, Action<UserStore, StoredUser> shape = null)
	{
		StoredUser me = NewUser(client, shape);
		client.LogIn();
		return me;
	}

	static StoredUser NewUser(StandInClient client, Action<UserStore, StoredUser> shape)
	{
		lock (client.Servers.Store.Sync)
		{
			StoredUser me = client.Servers.Store.CreateUser("android", "player@localhost", string.Empty, "player");
			if (shape != null)
				shape(client.Servers.Store, me);
			return me;
		}
	}

	/// <summary>The account made (and shaped), then the lobby entered as the player enters it.</summary>
	internal static StoredUser EnterLobby(StandInClient client, Action<UserStore, StoredUser> shape = null)
	{
		StoredUser me = NewUser(client, shape);
		Views.EnterLobby(client);
		return me;
	}

	/// <summary>The shipped troop menu (MainMenu/TroopMenu).</summary>
	internal static GameObject TroopMenuPrefab()
	{
		return Resources.Load<GameObject>("MainMenu/TroopMenu");
	}

	/// <summary>The shown cards' character ids, in order.</summary>
	internal static ulong[] Cards()
	{
		return GameObject.Find("CardGroup").transform.Find("CardPivot").Cast<Transform>()
			.Select(x => ulong.Parse(x.Find("CharacterButton").GetComponent<GuiButton>().UserExtendId)).ToArray();
	}

	/// <summary>The text of the active text mesh at path under the active root object name.</summary>
	internal static string Text(string root, string path)
	{
		return Object.FindObjectsOfType<GameObject>().Single(x => x.transform.parent == null && x.name == root).transform.Find(path).GetComponent<TextMesh>().text;
	}

	static StoredCharacter Knight(StoredUser me)
	{
		return me.Characters.Single(x => x.CharacterInfoId == 1);
	}

	static ulong Archer(StoredUser me)
	{
		return me.Characters.Single(x => x.CharacterInfoId == 2).CharacterId;
	}

	static int Local(string item)
	{
		return GameInfo.GetMyUserData().DbItemInfoList.GetItemCount(item);
	}

	/// <summary>The roster shows every hero, a class tab only that class's.</summary>
	[Fact]
	public void RosterTabShowsTheHeroesOfItsClass()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = EnterLobby(client);
			Views.Tap("TroopManagementButton");
			Assert.Equal(3, Cards().Length);
			Assert.Contains("\"3/30\"", Views.Screen());

			Views.Tap("TabButton.Character_Archer");

			Assert.Equal(new[] { Archer(me) }, Cards());
		}
	}

	/// <summary>My hero's detail menu, opened from its card in the troop menu.</summary>
	static void OpenHero(StoredUser me)
	{
		Views.Tap("TroopManagementButton");
		Views.Tap("CharacterButton", Knight(me).CharacterId.ToString());
	}

	/// <summary>A card opens the hero's details: level of the star's maximum, stats, reinforcement level of the star's maximum.</summary>
	[Fact]
	public void CardOpensTheHerosDetails()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = EnterLobby(client, (store, user) => Knight(user).CharLevel = 3);

			OpenHero(me);

			Assert.Equal("Lv 3/10", Text("CharacterInfoMenu(Clone)", "CharacterLevelInfo/LevelText"));
			Assert.Equal("480+0", Text("CharacterInfoMenu(Clone)", "CharacterLevelInfo/HpText"));
			Assert.Equal("0/3", Text("CharacterInfoMenu(Clone)", "ReinforcementInfo/PART_POWER/LevelNumberText"));
			Assert.Equal("100", Text("CharacterInfoMenu(Clone)", "ReinforcementInfo/PART_POWER/PriceText"));
			Assert.Equal("5+0%", Text("CharacterInfoMenu(Clone)", "CharacterLevelInfo/CriticalText"));
		}
	}

	/// <summary>Picked cards are priced in honor and sold; a pick that would leave three heroes or fewer is refused.</summary>
	[Fact]
	public void SellingPickedHeroesPaysHonorAndKeepsThreeHeroes()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = EnterLobby(client, (store, user) => user.Characters.AddRange(Enumerable.Range(0, 2).Select(x => store.NewCharacter(1, 1))));
			Views.Tap("TroopManagementButton");
			ulong[] cards = Cards();
			Views.Tap("Normal_SellCharactersButton");

			foreach (ulong card in cards.Take(3))
				Views.Tap("CharacterButton", card.ToString());
			Assert.True(Menus.Spawned("Dialog_RemainedCharacterLackCount"));
			Assert.Contains("영웅은 최소 3명", Views.Screen());
			Views.Tap("OkButton");
			Assert.Equal("20", Text("TroopMenu(Clone)", "BottomMenu/BottomModes/MODE_SELL_CHARACTERS/PriceHonorsText"));
			Views.Tap("SellCharacters_SellButton");
			Views.Tap("OkButton");

			Assert.Equal(cards.Skip(2), Cards());
			Assert.Equal(3, me.Characters.Count(x => x.CharacterInfoId != 4));
			Assert.Equal(20, Local("Item_Honor"));
			Assert.Equal(20, me.GetItem("Item_Honor"));
		}
	}

	/// <summary>A card picked in the representative mode becomes the representative hero on the server.</summary>
	[Fact]
	public void PickedCardBecomesTheRepresentativeHero()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = EnterLobby(client);
			Views.Tap("TroopManagementButton");

			var first = me.UserCharacterId;
			Views.Tap("Normal_UserCharacterButton");
			Views.Tap("CharacterButton", Archer(me).ToString());

			Assert.Equal(Archer(me), me.UserCharacterId);
			Assert.Equal(Archer(me), GameInfo.GetMyUserData().DbUserInfo.user_character_id);

			// Picking the first representative again in the same visit is sent too.
			Views.Tap("Normal_UserCharacterButton");
			Views.Tap("CharacterButton", first.ToString());
			Assert.Equal(first, me.UserCharacterId);
		}
	}

	/// <summary>The hero slots are expanded for diamonds after the dialog's OK; with too few diamonds only a dialog says so.</summary>
	[Fact]
	public void HeroSlotsExpandForDiamonds()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = EnterLobby(client, (store, user) => user.Items["Item_Diamond"] = 19);
			Views.Tap("TroopManagementButton");

			Views.Tap("HeroNumberPlusButton");
			Assert.Contains("영웅 슬롯을 5칸", Views.Screen());
			Views.Tap("OkButton");
			Assert.Contains("\"3/35\"", Views.Screen());
			Assert.Equal(35, me.MaxCharacters);
			Assert.Equal(9, Local("Item_Diamond"));

			Views.Tap("HeroNumberPlusButton");
			Assert.True(Menus.Spawned("Dialog_NotEnoughDiamondToExpandSlot"));
			Assert.False(Menus.Spawned("Dialog_SlotExtention"));
		}
	}

	/// <summary>A confirmed reinforcement pays gold and raises the part; the result dialog and the level row show it. Without the gold only a dialog shows.</summary>
	[Fact]
	public void ReinforcementRaisesThePartForGold()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = EnterLobby(client, (store, user) => user.Items["Item_Gold"] = 150);
			OpenHero(me);

			rule_characters_reinforcements rule = Rules.GetRules().characters_reinforcements;
			float hpRatio = rule.HpIncRatioToReinforcement;
			rule.HpIncRatioToReinforcement = 0.2f;
			try
			{
				Views.Tap("PART_POWER");
				Assert.True(Menus.Spawned("Dialog_ConfirmReinforcement"));
				Assert.Equal("+5%", Text("Dialog_ConfirmReinforcement(Clone)", "Parts/PART_POWER/Pw/BText"));
			}
			finally
			{
				rule.HpIncRatioToReinforcement = hpRatio;
			}
			Views.Tap("OkButton");
			Assert.True(Menus.Spawned("ReinforcementResultDialog"));
			Views.Tap("OkButton");

			Assert.Equal(1, Knight(me).PartPower);
			Assert.Equal("1/3", Text("CharacterInfoMenu(Clone)", "ReinforcementInfo/PART_POWER/LevelNumberText"));
			Assert.Equal(50, Local("Item_Gold"));

			Views.Tap("PART_HEALTH");
			Assert.True(Menus.Spawned("Dialog_NotEnoughGoldForReinforcement"));
			Assert.False(Menus.Spawned("Dialog_ConfirmReinforcement"));
		}
	}

	/// <summary>New heroes at their star's top level (the server's --start-char-level 10): one with full parts is upgraded a star for honor after the dialog's OK; one without them only gets a dialog saying it cannot.</summary>
	[Fact]
	public void HeroAtTheTopIsUpgradedAStar()
	{
		using (StandInClient client = new StandInClient())
		{
			client.Servers.Settings.StartCharLevel = 10; // the server's --start-char-level 10
			StoredUser me = EnterLobby(client, (store, user) =>
			{
				(Knight(user).PartPower, Knight(user).PartHealth) = (3, 3);
				user.Items["Item_Honor"] = 10;
			});
			OpenHero(me);
			Assert.Contains("\"MAX\"", Views.Screen());

			Views.Tap("UpgradeCharacterButton");
			Views.Tap("OkButton");
			Assert.Equal(2, Knight(me).StarLevel);
			Assert.Equal(0, Local("Item_Honor"));
			Assert.Equal("Lv 10/20", Text("CharacterInfoMenu(Clone)", "CharacterLevelInfo/LevelText"));
			Assert.NotNull(GameObject.Find("Dialog_UpgradeCharacterResult"));
			Views.Tap("OkButton");

			Views.Tap("BackArrowButton");
			Views.Tap("CharacterButton", Archer(me).ToString());
			Views.Tap("UpgradeCharacterButton");
			Assert.NotNull(GameObject.Find("Dialog_CannotUpgrade"));
		}
	}

	/// <summary>The skill lines shown: each upgrade button's id and its line's level text.</summary>
	static string SkillLevel(string upgradeId)
	{
		return GameObject.Find("SkillGroup").transform.Cast<Transform>().Where(x => x.name == "SkillInfoLine")
			.Single(x => x.Find("SkillButtons/UpgradeButton").GetComponent<GuiButton>().UserExtendId == upgradeId)
			.Find("SkillInfo/SkillLevelText").GetComponent<TextMesh>().text;
	}

	/// <summary>The detail menu's skill button opens the skill menu on that hero; a hero of enough stars levels its main skill up for gold after the dialog's OK.</summary>
	[Fact]
	public void MainSkillLevelsUpForGold()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = EnterLobby(client, (store, user) => Knight(user).StarLevel = 2);
			OpenHero(me);
			Views.Tap("SkillMenuButton");
			Assert.Equal("Lv 1/2", SkillLevel("MainSkill.SkillTree_Knight"));

			Views.Tap("UpgradeButton", "MainSkill.SkillTree_Knight");
			Views.Tap("OkButton");

			Assert.Equal(2, Knight(me).MainSkillLevel);
			Assert.Equal("Lv 2/2", SkillLevel("MainSkill.SkillTree_Knight"));
			Assert.Equal(900, Local("Item_Gold"));
		}
	}

	/// <summary>A socket skill is learnt on account of a hero of its class, then equipped on the hero after the dialog's OK.</summary>
	[Fact]
	public void SocketSkillIsLearntThenEquipped()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = EnterLobby(client);
			Views.Tap("SkillButton");
			Views.Tap("TabButton.knight");

			Views.Tap("AcquisitionButton", "SkillTree_Socket_Guard");
			Assert.Equal(1, me.SocketSkills["Guard"]);
			Assert.Equal("Lv 1/1", SkillLevel("SocketSkill.SkillTree_Socket_Guard"));

			Views.Tap("EquipButton", "SkillTree_Socket_Guard");
			Views.Tap("OkButton");
			Assert.Equal(("Guard", 1), (Knight(me).SocketSkillId, Knight(me).SocketSkillLevel));
			DbCharacterInfo knight = GameInfo.GetMyUserData().FindCharacter(Knight(me).CharacterId);
			Assert.Equal(("Guard", 1), (knight.socket_skill_id, knight.socket_skill_level));
		}
	}

	/// <summary>The skill menu shows each skill line's name: the hero's main skill and its class's socket skill.</summary>
	[Fact]
	public void SkillMenuShowsTheSkillsNames()
	{
		using (StandInClient client = new StandInClient())
		{
			EnterLobby(client);
			GameInfo.GetGameInfo().Language = "eng"; // the player's device language (StartSceneAnimation), the one the skills are named in
			Views.Tap("SkillButton");
			Views.Tap("TabButton.knight");
			Assert.Contains("\"Slash\"", Views.Screen());
			Assert.Contains("\"Guard\"", Views.Screen());
			Assert.Contains("\"Slash: 100% / 150% / 200%\"", Views.Screen());
		}
	}

	/// <summary>The lobby's hero button opens the representative hero's details, with its equipped weapon's power, star and icon.</summary>
	[Fact]
	public void LobbyHeroButtonOpensTheRepresentativeHeroWithItsWeapon()
	{
		using (StandInClient client = new StandInClient())
		{
			EnterLobby(client, (store, user) =>
			{
				StoredWeapon sword = new StoredWeapon { WeaponId = store.NewRowId(), ItemNameId = "Item_Sword", StarLevel = 2 };
				user.Weapons.Add(sword);
				Knight(user).WeaponId = sword.WeaponId;
			});

			Views.Tap("CharacterButton");

			Assert.Equal(("400+0", "40+40"), (Text("CharacterInfoMenu(Clone)", "CharacterLevelInfo/HpText"), Text("CharacterInfoMenu(Clone)", "CharacterLevelInfo/PwText")));
			Assert.Equal("2", Text("CharacterInfoMenu(Clone)", "EquipInfo/Weapon/Star/NumberText"));
			Assert.NotNull(GameObject.Find("CharacterInfoMenu(Clone)/EquipInfo/Weapon/WeaponIconSlot/WeaponIcon"));
		}
	}

	/// <summary>A hero's power reinforcement raises its power and leaves its health (StateCalculator gave the rule the two levels swapped).</summary>
	[Fact]
	public void PowerReinforcementRaisesPowerNotHealth()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser me = EnterLobby(client, (store, user) => Knight(user).PartPower = 3);
			OpenHero(me);

			Assert.Equal("400+0", Text("CharacterInfoMenu(Clone)", "CharacterLevelInfo/HpText"));
			Assert.Equal("40+6", Text("CharacterInfoMenu(Clone)", "CharacterLevelInfo/PwText"));
		}
	}

	/// <summary>Draws of the server's random that are all the same.</summary>
	sealed class FixedDraws : System.Random
	{
		readonly double draw;

		public FixedDraws(double draw)
		{
			this.draw = draw;
		}

		protected override double Sample()
		{
			return draw;
		}
	}

	/// <summary>A reinforcement succeeds with the probability the dialog shows for the next level (the reinforcements rule's): with every draw at 0.7, the first level's 100% succeeds and the second's 50% fails.</summary>
	[Fact]
	public void ReinforcementFollowsTheProbabilityTheDialogShows()
	{
		using (StandInClient client = new StandInClient())
		{
			client.Servers.Store.Random = new FixedDraws(0.7);
			StoredUser me = EnterLobby(client);
			OpenHero(me);

			Views.Tap("PART_POWER");
			Assert.Contains("\"100%\"", Views.Screen());
			Views.Tap("OkButton");
			Views.Tap("OkButton");
			Assert.Equal(1, Knight(me).PartPower);

			Views.Tap("PART_POWER");
			Assert.Contains("\"50%\"", Views.Screen());
			Assert.Contains("실패해도 강화 레벨은 그대로입니다.", Views.Screen());
			Views.Tap("OkButton");
			Assert.Contains("\"강화 실패. 레벨은 그대로입니다.\"", Views.Screen());
			Views.Tap("OkButton");
			Assert.Equal(1, Knight(me).PartPower);
			Assert.Equal("1/3", Text("CharacterInfoMenu(Clone)", "ReinforcementInfo/PART_POWER/LevelNumberText"));
		}
	}

	/// <summary>A failed try at a level whose rule says RESULT_LEVEL_DOWN lowers the part a level, as its result dialog says.</summary>
	[Fact]
	public void FailedReinforcementLowersThePartWhereTheRuleSays()
	{
		using (StandInClient client = new StandInClient())
		{
			client.Servers.Store.Random = new FixedDraws(0.7);
			StoredUser me = EnterLobby(client, (store, user) => Knight(user).PartPower = 2);
			OpenHero(me);

			Views.Tap("PART_POWER");
			Views.Tap("OkButton");
			Assert.Contains("\"강화 실패. 레벨이 1 내려갔습니다.\"", Views.Screen());
			Views.Tap("OkButton");

			Assert.Equal(1, Knight(me).PartPower);
			Assert.Equal("1/3", Text("CharacterInfoMenu(Clone)", "ReinforcementInfo/PART_POWER/LevelNumberText"));
		}
	}
}
