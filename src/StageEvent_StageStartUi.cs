using UnityEngine;

public class StageEvent_StageStartUi : MonoBehaviour 
{ 
	/// <summary>
	/// Turned off at once because the start banner has no per-frame work; InitUi fills it when
	/// called.
	/// </summary>
	void Awake() {
		enabled = false;
	}

	public void InitUi(GameInfo.GameId gameId)
	{
		// Map Title
        // If a map from a chapter is locked, It doesn't have a valid stage data.
        LevelDesign.ChapterData chapterData = AttackOnLevels.FindChapterData(gameId.BattleId, gameId.ChapterId);

        LevelDesign.StageData stageData = AttackOnLevels.FindStageData(gameId);
		// Stage number is shown one-based, so StageIndexId 0 reads as "1" after the chapter name.
		string stageText = MultiLangDictionary.FindText("ChapterId_" + chapterData.ChapterId) + " " + (gameId.StageIndexId + 1);
		TextMeshSetter.SetText(transform, "root/StageText", stageText);
		MultiLanguage.ProperLangText mtideText = stageData.MapTitle.ToText();
		TextMeshSetter.SetText(transform, "root/TitleText", mtideText);
	}
}
