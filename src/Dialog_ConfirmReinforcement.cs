/*
 * Fills a reinforcement confirmation dialog for one part, power or health: the matching icon, the
 * success probability, a guide for what a failure does, the gold price, and the current and next
 * level with their stat increase ratios from StateCalculator. SetFailedResultType does all the
 * filling in one call. The part kept by SetReinforcementPartType is stored separately and read
 * back through GetReinforcementPartType.
 */
using UnityEngine;

public class Dialog_ConfirmReinforcement : DialogBase {

	// Errors.
	public string FailedSuccessText;
	public string FailedDecreseLevelText;
	public string FailedDecrese2LevelText;   // Not used.
	public string FailedRetainText;
	public string FailedVanishItemText;

	// Stopside reinforcement part type.
	REINFORCEMENT_PART_TYPE ReinforcementPartType;

	// Gets failed result guide text.
	private string GetFailedResultGuideText(REINFORCEMENT_RESULT_TYPE faileResultType) {
		// Maps the failure action to a format setting; any other result type yields an empty
		// format.
		switch (faileResultType) {
		case REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_UP:
			return FailedSuccessText;

		case REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_DOWN:
			return FailedDecreseLevelText;

		case REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_OFF:
			return FailedRetainText;
		}
		return string.Empty;
	}

	// Sets failed result type. Sets level for calculation.
	public void SetFailedResultType(
			REINFORCEMENT_PART_TYPE partType
			, rule_characters_reinforcements.ReinfocementInfo nextReinforcementLevelInfo
			, int currentReinforcementLevel
			, int gold) {
		// Set icons.
		GameObjectActiveSetter.SetActive(transform, "Parts/PART_POWER", REINFORCEMENT_PART_TYPE.PART_POWER == partType);
		// The icon for the matching part stays active; a part type other than these two hides both
		// icons.
		GameObjectActiveSetter.SetActive(transform, "Parts/PART_HEALTH", REINFORCEMENT_PART_TYPE.PART_HEALTH == partType);

		// Set up probability text.
		int prob = (int)(nextReinforcementLevelInfo.Probability * 100.0f);
		// The probability is a fraction truncated to a whole percent: 0.355 becomes 35 and shows
		// "35%".
		string probablityText = prob.ToString() + "%";
		TextMeshSetter.SetText(transform, "ProbabilityText", probablityText);

		// Get failed result guide text.
		string guideFormat = GetFailedResultGuideText(
				nextReinforcementLevelInfo.FailedResultActionType);
		// The chosen setting is localized through MultiLanguage before display.
		MultiLanguage.ProperLangText guideText = MultiLanguage.ToText(gameObject, guideFormat);
		TextMeshSetter.SetText(transform, "GuideText", guideText);

		// Upgrade Fee.
		TextMeshSetter.SetText(transform, "ReinforcementPriceText", gold.ToString());

		// Localize rank label.
		TextMeshSetter.SetText(
			transform,
			"StepAText",
			currentReinforcementLevel.ToString());
		// Level 3 shows 3 in StepAText and 4 in StepBText.
		TextMeshSetter.SetText(
			transform,
			"StepBText",
			(currentReinforcementLevel + 1).ToString());

		// Get HP Pw increse ratio.
		float currentHpIncreseRatio = StateCalculator.GetReinforcementHpIncRatio(
				currentReinforcementLevel);
		float currentPwIncreseRatio = StateCalculator.GetReinforcementPwIncRatio(
				currentReinforcementLevel);
		// Ratios for both stats are computed at the current and the next level, but only the pair
		// for partType is shown below.
		float nextHpIncreseRatio = StateCalculator.GetReinforcementHpIncRatio(
				currentReinforcementLevel + 1);
		float nextPwIncreseRatio = StateCalculator.GetReinforcementPwIncRatio(
				currentReinforcementLevel + 1);

		// Set up present value.
		switch (partType) {
		case REINFORCEMENT_PART_TYPE.PART_POWER:
		{
			string presentStr = FloatToPercentString(currentPwIncreseRatio);
			string nextStr = FloatToPercentString(nextPwIncreseRatio);
			TextMeshSetter.SetText(transform, "Parts/PART_POWER/Pw/AText", presentStr);
			TextMeshSetter.SetText(transform, "Parts/PART_POWER/Pw/BText", nextStr);
			break;
		}

		case REINFORCEMENT_PART_TYPE.PART_HEALTH:
		{
			string presentStr = FloatToPercentString(currentHpIncreseRatio);
			string nextStr = FloatToPercentString(nextHpIncreseRatio);
			TextMeshSetter.SetText(transform, "Parts/PART_HEALTH/Hp/AText", presentStr);
			TextMeshSetter.SetText(transform, "Parts/PART_HEALTH/Hp/BText", nextStr);
			break;
		}
		}
	}

	// Float increse ratio to percent string
	private string FloatToPercentString(float percent) {
		// Truncates rather than rounds: 0.159 gives "+15%".
		return "+" + ((int)(percent * 100.0f)).ToString() + "%";
	}

	// Sets part to confirming.
	public void SetReinforcementPartType(REINFORCEMENT_PART_TYPE part) {
		// SetFailedResultType takes its own partType and does not read this field.
		ReinforcementPartType = part;
	}

	public REINFORCEMENT_PART_TYPE GetReinforcementPartType() {
		return ReinforcementPartType;
	}
}
