using UnityEngine;

/// <summary>
/// The rule tables the client reads, taken once from the rule prefabs of RuleFactory. Each field
/// is named after where its component sits: the prefab's name less "rule_", then "_" and the
/// child's name for a sub-rule (rule_characters/ids gives characters_ids, rule_soulstones gives
/// soulstones). A table whose prefab or child is missing stays null.
/// </summary>
public class Rules
{
	private static Rules RulesInstance = null;
	
	public rule_characters_reinforcements	characters_reinforcements;
	public rule_characters_ids				characters_ids;
	public rule_characters_upgrade			characters_upgrade;
	public rule_characters_abilities		characters_abilities;
	public rule_characters_tree				characters_tree;
	public rule_characters_worth			characters_worth;
	public subrule_db_slots					characters_db_slots;
	
	public rule_weapons_weapon_options		weapons_weapon_options;
	public subrule_db_slots					weapons_db_slots;
	
	public rule_soulstones					soulstones;
	public rule_soulstones_composition		soulstones_composition;
	public subrule_db_slots					soulstones_db_slots;
	
	public rule_experiences_char_exps		experiences_char_exps;
	public rule_experiences_user_exps		experiences_user_exps;
	
	public rule_battles_troop_battle		battles_troop_battle;
	public rule_events_monthly				events_monthly;
	public rule_skills_main_skills			skills_main_skills;
	public rule_skills_socket_skills		skills_socket_skills;
	public rule_levels_battle_weekly_rewards	levels_battle_weekly_rewards;
	public rule_levels_monster_status		levels_monster_status;
	public rule_user_names					user_names;
	
	/// <summary>
	/// Loads the rule prefabs on the first call; later calls return the same tables.
	/// </summary>
	public static Rules GetRules()
	{
		if(RulesInstance == null)
		{
			RulesInstance = new Rules();
			RulesInstance.LoadRules(RuleFactory.GetFactory());
		}
		return RulesInstance;
	}
	
	private void LoadRules(RuleFactory factory)
	{
		characters_reinforcements = FindSubRule<rule_characters_reinforcements>(factory, "rule_characters", "reinforcements");
		characters_ids = FindSubRule<rule_characters_ids>(factory, "rule_characters", "ids");
		characters_upgrade = FindSubRule<rule_characters_upgrade>(factory, "rule_characters", "upgrade");
		characters_abilities = FindSubRule<rule_characters_abilities>(factory, "rule_characters", "abilities");
		characters_tree = FindSubRule<rule_characters_tree>(factory, "rule_characters", "tree");
		characters_worth = FindSubRule<rule_characters_worth>(factory, "rule_characters", "worth");
		characters_db_slots = FindSubRule<subrule_db_slots>(factory, "rule_characters", "db_slots");
		
		weapons_weapon_options = FindSubRule<rule_weapons_weapon_options>(factory, "rule_weapons", "weapon_options");
		weapons_db_slots = FindSubRule<subrule_db_slots>(factory, "rule_weapons", "db_slots");
		
		soulstones = factory.FindPrefabComponent<rule_soulstones>("rule_soulstones");
		soulstones_composition = FindSubRule<rule_soulstones_composition>(factory, "rule_soulstones", "composition");
		soulstones_db_slots = FindSubRule<subrule_db_slots>(factory, "rule_soulstones", "db_slots");
		
		experiences_char_exps = FindSubRule<rule_experiences_char_exps>(factory, "rule_experiences", "char_exps");
		experiences_user_exps = FindSubRule<rule_experiences_user_exps>(factory, "rule_experiences", "user_exps");
		
		battles_troop_battle = FindSubRule<rule_battles_troop_battle>(factory, "rule_battles", "troop_battle");
		events_monthly = FindSubRule<rule_events_monthly>(factory, "rule_events", "monthly");
		skills_main_skills = FindSubRule<rule_skills_main_skills>(factory, "rule_skills", "main_skills");
		skills_socket_skills = FindSubRule<rule_skills_socket_skills>(factory, "rule_skills", "socket_skills");
		levels_battle_weekly_rewards = FindSubRule<rule_levels_battle_weekly_rewards>(factory, "rule_levels", "battle_weekly_rewards");
		levels_monster_status = FindSubRule<rule_levels_monster_status>(factory, "rule_levels", "monster_status");
		user_names = factory.FindPrefabComponent<rule_user_names>("rule_user_names");
	}
	
	/// <summary>
	/// The T on the child of that name in the rule prefab; null (logged) when it is missing.
	/// </summary>
	private static T FindSubRule<T>(RuleFactory factory, string ruleName, string subRuleName) where T : SubRuleBase
	{
		T subRule = null;
		GameObject rulePrefab = factory.FindPrefab(ruleName);
		if(rulePrefab != null)
		{
			Transform subRuleTransform = rulePrefab.transform.Find(subRuleName);
			if(subRuleTransform != null) subRule = subRuleTransform.gameObject.GetComponent<T>();
		}
		
		if(subRule == null) Debug.Log("rule does not exist: " + ruleName + "/" + subRuleName);
		return subRule;
	}
}
