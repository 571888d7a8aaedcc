/*
 * Keeps the game object names of cinema prefabs marked as tutorials, collected by
 * LoadFromCinemaFactory. A static lookup checks an id against the list held by the TutorialSchema
 * prefab from ManualFactory.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;


public class TutorialSchema : MonoBehaviour
{

	public List<string> TutorialList = new List<string>();


    public TutorialSchema()
    {

    }

    /** 
     *  CinemaFactory에서 로딩한 Tutorial정보를 저장한다.
     */ 
    public void LoadFromCinemaFactory()
    {
        // Clearing first makes a repeated load replace the list instead of appending duplicates.
        TutorialList.Clear();

        List<PrefabInfo> prefabTutorialList = CinemaFactory.GetFactory().LoadAll();
        foreach (PrefabInfo prefabInfo in prefabTutorialList)
        {
            CinemaPrefabInfo cinemaPrefabInfo = prefabInfo.Prefab.GetComponent<CinemaPrefabInfo>();
            if (cinemaPrefabInfo == null) continue;
            // Only prefabs whose storage type is TUTORIAL count as playable tutorials; others are
            // skipped.
            if (cinemaPrefabInfo.StorageType != CinemaPrefabInfo.STORAGE_TYPE.TUTORIAL) continue;

            TutorialList.Add(cinemaPrefabInfo.gameObject.name);
        }
    }

    public static bool FindTutorial(string tutorialId)
    {
        TutorialSchema tutorialSchema = ManualFactory.GetFactory().FindPrefabComponent<TutorialSchema>("TutorialSchema");
        // Checks whatever list the ManualFactory prefab holds, not this instance's list; ids must
        // match game object names exactly.
        if (tutorialSchema.TutorialList.FindIndex(x => x == tutorialId) == -1)
        {
            return false;
        }

        return true;
    }


}
