using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The loading screen's tips (the "TipManager" prefab of ManualFactory). A tip may be limited to
/// one chapter; ChooseTipData picks one at random among the tips that fit the game.
/// </summary>
public class TipManager : MonoBehaviour
{
    [System.Serializable]
    public class TipData
    {
        /// <summary>
        /// Name of the tip prefab in TipFactory.
        /// </summary>
        public string TipId = string.Empty;

        /// <summary>
        /// Empty for a tip shown in any chapter.
        /// </summary>
        public string ChapterId = string.Empty;
    }

    public List<TipData> Tips = new List<TipData>();

    /// <summary>
    /// Null when there is no TipManager prefab.
    /// </summary>
    public static TipManager GetTipManager()
    {
        return ManualFactory.GetFactory().FindPrefabComponent<TipManager>("TipManager");
    }

    /// <summary>
    /// Null when no tip fits.
    /// </summary>
    public TipData ChooseTipData(GameInfo.GameId gameId)
    {
        List<TipData> matchedTips = Tips.FindAll(x => x.ChapterId == string.Empty || x.ChapterId == gameId.ChapterId);
        if (matchedTips.Count == 0)
        {
            return null;
        }
        return matchedTips[Random.Range(0, matchedTips.Count)];
    }
}
