/*
 * Loads the shipped Resources data and checks that names given in one place resolve to data in
 * another: level design to items, texts and maps, server settings to characters, items and
 * products, skill trees to skills, and quests to stages. Each test works on its own instance, and
 * the constructor clears the engine and the loaded resources first. One test edits a loaded prefab
 * and clears the resources again when it finishes, so the edit stays out of later look-ups. Tests
 * that need game state or a language reboot GameInfo themselves before reading quests or texts.
 */
using System.Collections.Generic;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The look-ups the jobs rest on, over the data in Resources/ as the program joins it: level
/// design (AttackOnLevels), characters with their skill trees, items, products, quests and texts.
/// </summary>
public class DataLookupTests
{
	/// <summary>
	/// The four battle ids that are checked by name; both the structure test and the text test loop
	/// over this array.
	/// </summary>
	static readonly string[] BattleIds = { "adventure_battle", "troop_battle", "infinite_battle", "raid_battle" };

	public DataLookupTests()
	{
		// Other tests change the prefabs they load; look-ups start from the files.
		Engine.Reset();
		ResourceFactories.RemoveOldResources();
	}

	[Fact]
	public void EveryBattleTheCodeNamesHasAChapterAndAStageOnAMap()
	{
		// For each battle, its entry ticket must be a regenerating item, and its first chapter
		// must resolve by id to a Normal level, a scenario and a stage placed on Map_Field.
		foreach (string battleId in BattleIds)
		{
			LevelDesign.BattleData battle = AttackOnLevels.FindBattleData(battleId);
			Assert.NotNull(battle);
			// The as-cast turns both a missing item and an item of another kind into null, so
			// either one fails the test.
			Assert.NotNull(ItemFactory.GetFactory().FindItem(battle.EntryTicketItem) as Item_Regen);
			LevelDesign.ChapterData chapter = battle.Chapters[0];
			// Assert.Same requires the chapter look-up to return the object held in
			// battle.Chapters, not an equal copy.
			Assert.Same(chapter, AttackOnLevels.FindChapterData(battleId, chapter.ChapterId));
			Assert.NotNull(AttackOnLevels.FindChapterLevelData(battleId, chapter.ChapterId, LevelDesign.GAME_DIFFICULTY_TYPE.Normal));
			Assert.NotNull(AttackOnLevels.FindScenarioDataByBattleChapterId(battleId, chapter.ChapterId));
			// StageIndexId is left at its default, so the stage looked up is the chapter's default
			// stage.
			GameInfo.GameId gameId = new GameInfo.GameId { BattleId = battleId, ChapterId = chapter.ChapterId };
			Assert.Equal("Map_Field", chapter.FindStageMapName(AttackOnLevels.FindStageData(gameId).IndexId));
		}
		Assert.Equal("bronze", AttackOnLevels.TroopBattleTierIndexToTierId(0));
		// Forest has no stage at index 2, so this look-up is expected to return null rather than
		// throw.
		Assert.Null(AttackOnLevels.FindStageData("adventure_battle", "forest", 2));
	}

	[Fact]
	public void StageSpawnsGetMonsterLevelsFromTheMonsterStatus()
	{
		LevelDesign.StageData stage = AttackOnLevels.FindStageData("adventure_battle", "forest", 1);
		Assert.True(stage.IsBossStage);
		// The boss comes from the boss stage's second part, and the ordinary monster is the first
		// spawn of its first part.
		LevelDesign.SpawnData boss = stage.StageParts[1].SpawnedList.Find(x => x.IsBoss);
		LevelDesign.SpawnData normal = stage.StageParts[0].SpawnedList[0];

		Assert.Equal("Character_Goblin", boss.PrefabCharacterInfo.name);
		// Levels are read for argument 0; an ordinary monster is at least level 1 and stays below
		// the boss.
		Assert.True(1 <= normal.GetCharacterLevel(0));
		Assert.True(normal.GetCharacterLevel(0) < boss.GetCharacterLevel(0));
		Assert.Equal(1, boss.GetStarLevel(0));
		Assert.Equal("forest", AttackOnLevels.FindScenarioData("forest").ChapterList[0]);
		// The boss stage's extra HP goes to its boss alone.
		float bossHp, normalHp, pw;
		// GetHpPwRefactor returns an HP factor and a power factor; only the HP factor is checked,
		// so the power output is shared and discarded.
		boss.GetHpPwRefactor(0, out bossHp, out pw);
		normal.GetHpPwRefactor(0, out normalHp, out pw);
		// Comparing the tuples checks both factors at once: 2 for the boss and 1 for the ordinary
		// spawn.
		Assert.Equal((2f, 1f), (bossHp, normalHp));

		// A chapter whose only level is Hard fills that level.
		Transform forest = RuleFactory.GetFactory().FindPrefab("rule_levels").transform.Find("LevelDesign_Game/adventure_battle/forest");
		// This edits the loaded rule_levels prefab in place, so the chapter's first level now says
		// Hard.
		forest.GetComponent<LevelDesign_Chapter>().Levels[0].Difficulty = LevelDesign.GAME_DIFFICULTY_TYPE.Hard;
		// MakeLevelDesign_Chapter rebuilds the chapter from the edited transform; [1] and
		// StageParts[1] pick the same boss part as above.
		LevelDesign.StagePartData hardPart = LevelDesign_Game.MakeLevelDesign_Chapter(forest).GetStages()[1].StageParts[1];
		// The Hard-only chapter gives its boss the same level as before, so the level data fills
		// whatever difficulty the chapter has.
		Assert.Equal(boss.GetCharacterLevel(0), hardPart.SpawnedList.Find(x => x.IsBoss).GetCharacterLevel(0));
		// Dropping the loaded resources discards the edited prefab, so later look-ups in this
		// process read the file again.
		ResourceFactories.RemoveOldResources();
	}

	[Fact]
	public void StartingHeroesAndTheMonsterHaveSkillTreesWhoseSkillsExist()
	{
		List<string> characterInfoNames = new List<string> { "Character_Goblin" };
		// The server's starting character ids are mapped to character info names through Rules,
		// and the Goblin monster is checked with them.
		foreach (int characterInfoId in new ServerSettings().StartCharacterInfoIds)
			characterInfoNames.Add(Rules.GetRules().characters_ids.FindCharacterInfoName(characterInfoId));

		foreach (string characterInfoName in characterInfoNames)
		{
			CharacterInfo characterInfo = CharacterFactory.GetFactory().FindCharacterInfo(characterInfoName);
			int minStarLevel, maxStarLevel;
			// The name is the failure message, so a failing assertion names the character it
			// failed on.
			Assert.True(characterInfo.GetMinMaxStarLevel(out minStarLevel, out maxStarLevel), characterInfoName);
			Assert.True(0 < StateCalculator.ComputeCharacterBaseAbility(characterInfo, minStarLevel), characterInfoName);
			// If a character has no main skill tree, Find returns null and the next line throws,
			// which fails the test.
			CharacterInfo.SkillTreeData mainSkill = characterInfo.SkillTreeList.Find(x => x.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN);
			SkillTree skillTree = mainSkill.FindSkillTree();
			Assert.Same(skillTree, SkillTreeFactory.GetFactory().FindSkillTree(mainSkill.SkillTreeName));
			// Every chain skill in level 1 of the main tree must exist in the skill factory.
			foreach (SkillTree.ChainSkillInfo chain in skillTree.GetSkillTreeLevelInfo(1).ChainSkills)
				Assert.NotNull(SkillFactory.GetFactory().FindSkill(chain.SkillName));
		}
	}

	[Fact]
	public void SocketSkillTreeNamesAHeroWhoseSkillExists()
	{
		// Loads every skill tree prefab and takes the first one marked as a socket type.
		SkillTree socket = SkillTreeFactory.GetFactory().LoadAll().ConvertAll(x => x.Prefab.GetComponent<SkillTree>()).Find(x => x.IsSocketType);
		CharacterInfo owner = CharacterFactory.GetFactory().FindCharacterInfo(socket.SocketTypeCondition.CharacterInfoName);
		// The skill name is built as "Skill_", then the owner's name without its "Character_"
		// prefix, then "_" and the first chain skill name at tree level 1.
		string skillName = "Skill_" + owner.name.Substring("Character_".Length) + "_" + socket.GetSkillTreeLevelInfo(1).ChainSkills[0].SkillName;

		Assert.Equal(owner.ClassType, socket.SocketTypeCondition.ClassType);
		Assert.NotNull(SkillFactory.GetFactory().FindSkill(skillName));
	}

	[Fact]
	public void EveryItemTheServerHandsOutIsAnItemOfItsKind()
	{
		ServerSettings settings = new ServerSettings();
		ItemFactory factory = ItemFactory.GetFactory();

		// FindPrefabIndex returns -1 when there is no prefab for that name.
		foreach (string itemNameId in settings.StartItems.Keys)
			Assert.True(factory.FindPrefabIndex(itemNameId) != -1, itemNameId);
		foreach (string itemNameId in settings.EquipmentItems)
			Assert.True(factory.FindItem(itemNameId).IsEquipment, itemNameId);
		foreach (RegenRule regen in settings.RegenItems)
		{
			// The direct cast throws if the item is not an Item_Regen, which also fails the test.
			Item_Regen item = (Item_Regen)factory.FindItem(regen.ItemNameId);
			Assert.Equal(regen.RegenMinutes, item.RegenMiniutes);
			// The server's maximum count must match the item's own computation at the starting
			// user level.
			Assert.Equal(regen.MaxCount, item.ComputeRegenMaxCount(settings.StartUserLevel));
		}
		Assert.Equal(ITEM_USAGE_TYPE.ITEM_LIFETIME, factory.FindItem(settings.LifetimeItems[0]).UsageType);
		Assert.Equal("knight", ((Item_Weapon)factory.FindItem("Item_Sword")).GetItemSubClassType());
		Assert.Equal(ITEM_USAGE_TYPE.ITEM_SOULSTONE, factory.FindItem(ItemDefine.ITEM_SOULSTONE_NAME_ID).UsageType);
		Assert.Equal("100 Gold", factory.FindItem(ItemDefine.ITEM_GOLD_ID).MakeToProductName(100).Text);
	}

	[Fact]
	public void EachShopKindHasAProductTheServerSellsAlike()
	{
		ServerSettings settings = new ServerSettings();
		ProductFactory factory = ProductFactory.GetFactory();
		List<Product.SHOP_CATEGORY> categories = new List<Product.SHOP_CATEGORY>();

		foreach (PrefabInfo prefabInfo in factory.LoadAll())
		{
			Product product = factory.FindProduct(prefabInfo.PrefabName);
			categories.Add(product.ShopCategory);
			// The indexer throws if the server has no rule under the product's name, so every
			// product prefab needs a server rule.
			ProductRule rule = settings.Products[product.name];
			Assert.Equal(product.SendPlace == Product.SEND_PLACE.MAIL, rule.SendToMail);
			// In-app products carry no price item on the server, and their price and item checks
			// are skipped.
			if (product.IsInAppProduct())
			{
				Assert.Equal(string.Empty, rule.PriceItem);
				continue;
			}
			Assert.Equal(product.Price, rule.Price);
			// A GOLD price unit maps to the gold item id and any other unit maps to the diamond
			// item id.
			Assert.Equal(product.PriceUnit == Product.PRICE_UNIT.GOLD ? ItemDefine.ITEM_GOLD_ID : ItemDefine.ITEM_DIAMOND_ID, rule.PriceItem);
			// Only the first item of the first product entry is compared, with its name and its
			// table type string.
			Item item = product.ProductItemList[0].OneOfItems[0].ItemObject.GetComponent<Item>();
			Assert.Equal(item.name, rule.Items[0].ItemNameId);
			Assert.Equal(item.UsageTypeToTableTypeString(), rule.Items[0].TableType);
		}
		// Each of the four shop categories must appear on at least one product.
		foreach (Product.SHOP_CATEGORY category in new[] { Product.SHOP_CATEGORY.ITEM, Product.SHOP_CATEGORY.CHARACTER, Product.SHOP_CATEGORY.DIAMOND, Product.SHOP_CATEGORY.GOLD })
			Assert.Contains(category, categories);
		Assert.True(factory.FindProduct("Product_Character").HasRandomItem());
	}

	[Fact]
	public void StageClearQuestMatchesTheStageOfItsCurrentStep()
	{
		GameInfo.RebootGameInfo();
		QuestTypeGroup_StageClear group = (QuestTypeGroup_StageClear)AttackOnQuestManager.GetQuestManager().FindQuestCategory("Normal").FindQuestTypeGroup(QuestCategory.QUEST_TYPE.StageClear);
		GameInfo.GameId firstStage = new GameInfo.GameId { BattleId = "adventure_battle", ChapterId = "forest", StageIndexId = 0 };
		GameInfo.GameId secondStage = new GameInfo.GameId { BattleId = "adventure_battle", ChapterId = "forest", StageIndexId = 1 };

		// With status 0, the first StageClear quest matches the first forest stage and not the
		// second.
		QuestManager.AssignServerQuestString("{\"Normal\":{\"StageClear\":{\"status\":[0],\"counts\":[0]}}}");
		Assert.Same(group.QuestList[0], group.FindMatchedQuest(firstStage)[0]);
		// When no quest matches, FindMatchedQuest returns null, not an empty list.
		Assert.Null(group.FindMatchedQuest(secondStage));

		// With status 1, the match moves on to the second stage and exactly one quest step matches
		// it.
		QuestManager.AssignServerQuestString("{\"Normal\":{\"StageClear\":{\"status\":[1],\"counts\":[0]}}}");
		Assert.Null(group.FindMatchedQuest(firstStage));
		Assert.NotNull(group.FindMatchedQuest(secondStage));
		Assert.NotNull(AttackOnLevels.FindStageData(secondStage));
		Assert.Single(group.FindAllMatchedQuestSteps(secondStage));
	}

	[Fact]
	public void QuestSchemaRewardsExistAndQuestTextsNameTheStage()
	{
		GameInfo.RebootGameInfo();
		GameInfo.GetGameInfo().Language = "eng";
		QuestManager questManager = AttackOnQuestManager.GetQuestManager();
		QuestTypeGroup group = questManager.FindQuestCategory("Normal").FindQuestTypeGroup(QuestCategory.QUEST_TYPE.StageClear);
		QuestCategory.QuestBase quest = group.GetQuest(0);

		Assert.True(questManager.VerifyQuests());
		// Step 0 of the first StageClear quest, in English, names the battle, chapter, difficulty
		// and stage number.
		Assert.Equal("Clear Adventure Forest Normal stage 1", group.MakeQuestText(quest, quest.GetQuestStep(0)).Text);
		foreach (QuestCategory.QUEST_TYPE questType in System.Enum.GetValues(typeof(QuestCategory.QUEST_TYPE)))
		{
			// Every other quest type must have a group in the Daily category or the Normal
			// category.
			if (questType == QuestCategory.QUEST_TYPE.WaveClear || questType == QuestCategory.QUEST_TYPE.WavePlayed)
				continue;
			Assert.True(questManager.FindQuestCategory("Daily").FindQuestTypeGroup(questType) != null || questManager.FindQuestCategory("Normal").FindQuestTypeGroup(questType) != null, questType.ToString());
		}
	}

	[Fact]
	public void TextsAndTipsTheJobsShowAreFound()
	{
		GameInfo.RebootGameInfo();
		GameInfo.GetGameInfo().Language = "eng";
		GameInfo.GameId gameId = new GameInfo.GameId { BattleId = "adventure_battle", ChapterId = "forest" };

		foreach (string battleId in BattleIds)
		{
			LevelDesign.BattleData battle = AttackOnLevels.FindBattleData(battleId);
			// Each battle, its first chapter and its first scenario need non-empty text under
			// their prefixed keys.
			Assert.NotEqual(string.Empty, MultiLangDictionary.FindText("BattleId_" + battleId));
			Assert.NotEqual(string.Empty, MultiLangDictionary.FindText("ChapterId_" + battle.Chapters[0].ChapterId));
			Assert.NotEqual(string.Empty, MultiLangDictionary.FindText("ScenarioId_" + battle.Scenarios[0].ScenarioId));
		}
		foreach (WEAPON_STATE_TYPE stateType in System.Enum.GetValues(typeof(WEAPON_STATE_TYPE)))
		{
			Assert.NotEqual(string.Empty, MultiLangDictionary.FindText("weapon_state_" + stateType));
			// The option colour is keyed by the state's option type, from StringDictionary, not by
			// the state itself.
			Assert.NotEqual(string.Empty, StringDictionary.FindText("weapon_state_option_color_" + WeaponStateType.ToOptionType(stateType)));
		}
		Assert.Equal("Knight", CharacterFactory.GetFactory().FindCharacterInfo("Character_Knight").FindCharacterBasicName().Text);
		// The tip chosen for the forest chapter must have a child named Text with a TextMesh; if
		// either is missing, the lookup throws.
		TipManager.TipData tip = TipManager.GetTipManager().ChooseTipData(gameId);
		Assert.NotNull(TipFactory.GetFactory().FindPrefab(tip.TipId).transform.Find("Text").GetComponent<TextMesh>());
	}
}
