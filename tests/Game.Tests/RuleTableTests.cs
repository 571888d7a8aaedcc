/*
 * Loads the rule tables through Rules.GetRules and RuleFactory and compares them with the
 * ServerSettings defaults, the level design, the item and character factories and the shipped
 * ServerRules.json. Prices, slot counts and start values are compared field by field, and the
 * server exports are checked by key. The last test builds the same set of exports that
 * ServerRules.json holds and compares the two as parsed JSON.
 */
using GameServer;
using System.Reflection;
using Xunit;

/// <summary>
/// The rule tables as the program reads them (Rules.GetRules over RuleFactory's Resources/Rule
/// prefabs) and as it exports them for the server (RuleBase.MakeServerRule).
/// </summary>
public class RuleTableTests
{
	public RuleTableTests()
	{
		// Other tests change the prefabs they load; the exports start from the files.
		UnityEngine.Engine.Reset();
		ResourceFactories.RemoveOldResources();
	}

	[Fact]
	public void EveryRuleTableTheProgramNamesIsLoaded()
	{
		Rules rules = Rules.GetRules();
		// Every public field of Rules must be filled, and a failure names the missing table.
		foreach (FieldInfo field in typeof(Rules).GetFields())
			Assert.True(field.GetValue(rules) != null, "rule table missing: " + field.Name);
	}

	[Fact]
	public void NewUserStartsAtLevelOneWithHeroesTheRulesKnow()
	{
		Rules rules = Rules.GetRules();
		ServerSettings settings = new ServerSettings();
		float ratio;

		// Zero experience must map to the server's start levels; the ratio is not checked.
		Assert.Equal(settings.StartUserLevel, rules.experiences_user_exps.FindExperienceUserLevel(0, out ratio));
		Assert.Equal(settings.StartCharLevel, rules.experiences_char_exps.FindExperienceCharacterLevel(0, out ratio));
		// The start level must not already be the top level.
		Assert.False(rules.experiences_user_exps.IsFullUserLevel(settings.StartUserLevel));
		foreach (int characterInfoId in settings.StartCharacterInfoIds)
		{
			// Each start id must name a character the factory knows and map back to the same id.
			string characterInfoName = rules.characters_ids.FindCharacterInfoName(characterInfoId);
			Assert.NotNull(CharacterFactory.GetFactory().FindCharacterInfo(characterInfoName));
			Assert.Equal(characterInfoId, rules.characters_ids.FindCharacterInfoId(characterInfoName));
		}
	}

	[Fact]
	public void PricesInTheRulesAreWhatTheServerCharges()
	{
		Rules rules = Rules.GetRules();
		ServerSettings settings = new ServerSettings();

		Assert.Equal(settings.ReinforcementPrice, rules.characters_reinforcements.GetReinfocementInfo(1).GoldCost);
		Assert.True(0 < rules.characters_reinforcements.GetMaxReinforcementLevel(1));
		// The star-level-2 condition's gold cost must equal the server's main skill level-up
		// price.
		Assert.Equal(settings.MainSkillLevelUpPrice, rules.skills_main_skills.LevelUpConditions.Find(x => x.StarLevel == 2).GoldCost);
		Assert.Equal(settings.WeaponSellGold, rules.weapons_weapon_options.GetStarLevelWeapon(1).SellingGold);
		Assert.Equal(settings.SoulstoneComposePrice, rules.soulstones_composition.CapacityStarLevels[0].CompositionGoldCost);
		Assert.Equal(settings.SoulstoneSellGold, rules.soulstones_composition.CapacityStarLevels[0].SellingGold);
		// A character at the start level, rated with 1 as the first argument, is worth exactly the
		// server's sell price.
		Assert.Equal(settings.CharacterSellPrice, rules.characters_worth.ComputeCharacterWorth(1, settings.StartCharLevel));
		// The character, weapon and soulstone slot tables all share the server's one set of slot
		// settings.
		foreach (subrule_db_slots slots in new[] { rules.characters_db_slots, rules.weapons_db_slots, rules.soulstones_db_slots })
		{
			Assert.Equal(settings.StartMaxCharacters, slots.SlotCapacity.base_slot_count);
			Assert.Equal(settings.SlotExpandCount, slots.SlotCapacity.expanding_slot_count);
			Assert.Equal(settings.SlotExpandPrice, slots.SlotCapacity.expanding_diamond_pay);
			Assert.Equal(settings.SlotExpandMax, slots.SlotCapacity.max_slot_count);
		}
	}

	[Fact]
	public void CharacterRuleExportNamesEachHeroWithItsIdAndMainSkill()
	{
		rule_characters rule = RuleFactory.GetFactory().FindPrefabComponent<rule_characters>("rule_characters");
		JSONObject exported = rule.MakeServerRule();

		// The "ids" export is keyed by the id as text, so "1" is the knight and "2" a ranged hero.
		JSONObject knight = exported.GetField("ids").GetField("1");
		Assert.Equal("Character_Knight", knight.GetField("character_info_name").str);
		Assert.Equal("melee_attack", knight.GetField("attack_type").str);
		Assert.Equal("range_attack", exported.GetField("ids").GetField("2").GetField("attack_type").str);
		JSONObject character = exported.GetField("characters").GetField("Character_Knight");
		Assert.Equal(1, character.GetField("character_info_id").ToInt());
		Assert.Equal("SkillTree_Knight", character.GetField("main_skill").str);
		Assert.Equal("knight", character.GetField("ClassType").str);
		Assert.NotNull(exported.GetField("reinforcements").GetField("ReinforcementLevels").GetField("1"));
		Assert.NotNull(exported.GetField("tree").GetField("knight"));
		// The exported characters have 30 base slots.
		Assert.Equal(30, exported.GetField("db_slots").GetField("base_slot_count").ToInt());
	}

	[Fact]
	public void LevelRuleExportHoldsTheBattlesChaptersAndStages()
	{
		rule_levels rule = RuleFactory.GetFactory().FindPrefabComponent<rule_levels>("rule_levels");
		JSONObject battles = rule.MakeServerRule().GetField("battles");

		foreach (string battleId in new[] { "adventure_battle", "troop_battle", "infinite_battle", "raid_battle" })
			Assert.Equal(battleId, battles.GetField(battleId).GetField("BattleId").str);
		JSONObject forest = battles.GetField("adventure_battle").GetField("Chapters").GetField("forest");
		Assert.Equal("forest", forest.GetField("ScenarioId").str);
		Assert.Equal("Map_Field", forest.GetField("Stages")[0].GetField("MapName").str);
		// Forest has two stages, and the first is played on Map_Field.
		Assert.Equal(2, forest.GetField("Stages").Count);
		// The bronze tier is tier index 0.
		Assert.Equal(0, battles.GetField("troop_battle").GetField("tier_id_to_index").GetField("bronze").ToInt());
	}

	[Fact]
	public void TroopBattleRulesFollowTheTierOfTheLevelDesign()
	{
		Rules rules = Rules.GetRules();
		// Tier index 0 gives the tier id used by the league bonus and weekly reward look-ups
		// below.
		string tierId = AttackOnLevels.TroopBattleTierIndexToTierId(0);
		string rewardItemId;
		int rewardItemCount;

		rule_battles_troop_battle.LeagueBonusRewrad league = rules.battles_troop_battle.LeaguesBonuses.Find(x => x.LeagueId == tierId);
		// The league must have a bonus at the victory count the rules name for successive wins.
		Assert.NotNull(league.SuccessiveBonus.Find(x => x.VictoryCount == rules.battles_troop_battle.BonusSuccessiveVictoryCount));
		// The matched reward must be an item the factory knows, with a positive count.
		rules.levels_battle_weekly_rewards.FindMatchedReward(tierId, 0, 1, 1, 10, out rewardItemId, out rewardItemCount);
		Assert.NotNull(ItemFactory.GetFactory().FindItem(rewardItemId));
		Assert.True(0 < rewardItemCount);
		Assert.NotNull(rules.battles_troop_battle.MakeServerRule().GetField("LeaguesBonuses").GetField("0"));
	}

	/// <summary>The stand-in server starts from the rules the admin tools would upload: its ServerRules.json is what the client's quests, default characters, monthly attendance, reinforcement and weapon and soulstone option rules make.</summary>
	[Fact]
	public void ServerRulesFileIsWhatTheClientsRulesMake()
	{
		RuleFactory factory = RuleFactory.GetFactory();
		JSONObject rules = new JSONObject();
		rules.AddField("quests", AttackOnQuestManager.GetQuestManager().MakeServerRule());
		rules.AddField("characters_defaults", factory.FindPrefabComponent<rule_characters>("rule_characters").MakeSubRule("defaults"));
		rules.AddField("events_monthly", Rules.GetRules().events_monthly.MakeServerRule());
		rules.AddField("characters_reinforcements", Rules.GetRules().characters_reinforcements.MakeServerRule());
		rules.AddField("weapons_params", factory.FindPrefabComponent<rule_weapons>("rule_weapons").MakeSubRule("params"));
		rules.AddField("weapons_weapon_options", Rules.GetRules().weapons_weapon_options.MakeServerRule());
		rules.AddField("soulstones_params", factory.FindPrefabComponent<rule_soulstones>("rule_soulstones").MakeSubRule("params"));

		// Both sides are parsed into System.Text.Json nodes so they can be compared with
		// DeepEquals; the built JSON is the failure message.
		System.Text.Json.Nodes.JsonNode made = System.Text.Json.Nodes.JsonNode.Parse(rules.print());
		// ServerRules.json is read from the test's base directory.
		System.Text.Json.Nodes.JsonNode shipped = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "ServerRules.json")));
		Assert.True(System.Text.Json.Nodes.JsonNode.DeepEquals(made, shipped), made.ToJsonString());
	}
}
