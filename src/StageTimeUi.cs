/*
 * Each frame formats GameStage's play time as minutes and seconds into the TimeText child, and
 * sets the text only when it differs.
 */
using UnityEngine;
using System;

public class StageTimeUi : MonoBehaviour
{
    public StageTimeUi()
    {
    }

    void Start()
    {
    }

    void Update()
    {
        GameStage m_inGameUi
            = GameStage.GetGameStage();

        if (m_inGameUi == null)
        {
            return;
        }

        float playTime = m_inGameUi.GetPlayTime();

        TimeSpan span
            = TimeSpan.FromSeconds(playTime);

        // Only the Minutes and Seconds components are used, so hours are dropped: 3725 s is 1 h 2
        // m 5 s and shows as 02:05.
        string timeText = string.Format("{0:D2}:{1:D2}", span.Minutes, span.Seconds);

        Transform timeTransform = this.transform.Find("TimeText");
        if (timeTransform == null)
        {
            return;
        }

        GameObject  timeObject = timeTransform.gameObject;

        GuiLetterText timeLetter
            = timeObject.GetComponent<GuiLetterText>();

        if (timeLetter != null)
        {
            if (timeLetter.CurrentText != timeText)
            {
                timeLetter.SetText(timeText);
            }
        }
    }
}
