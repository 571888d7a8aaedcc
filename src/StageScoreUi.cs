/*
 * Each frame reads the play score from GameStage and shows it in the ScoreText child's
 * GuiLetterText. Nothing happens when the stage, the child or the component is missing.
 */
using UnityEngine;

public class StageScoreUi : MonoBehaviour
{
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

        int score = m_inGameUi.GetPlayScore();

        string scoreText = score.ToString();

        Transform scoreTransform = this.transform.Find("ScoreText");

        if(scoreTransform==null)
        {
            return;
        }

        GameObject scoreObject = scoreTransform.gameObject;

        GuiLetterText scoreLetter
            = scoreObject.GetComponent<GuiLetterText>();

        if (scoreLetter != null)
        {
            // SetText is skipped on frames where the score text has not changed.
            if (scoreLetter.CurrentText != scoreText)
            {
                scoreLetter.SetText(scoreText);
            }
        }
    }
}
