/*
 * Exports one chapter to server-rule JSON by building its ChapterData from this object's own child
 * hierarchy through LevelDesign_Game.MakeLevelDesign_Chapter.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelDesign_Chapter : MonoBehaviour
{
    public int EntryBattlePoint = 0;
    public List<LevelDesign.ChapterLevelData> Levels = new List<LevelDesign.ChapterLevelData>();

    public JSONObject ExportChapterToJsonObject()
    {
        LevelDesign.ChapterData chapterData = LevelDesign_Game.MakeLevelDesign_Chapter(transform);
        JSONObject requestJson = chapterData.ExportToServerRule();
        return requestJson;
    }
}
