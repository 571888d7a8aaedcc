/*
 * Lazily creates one GameObject that hosts this component, passes achievement unlocks straight to
 * AndroidGpgs, and logs achievement text delivered to OnLoadAchievements.
 */
using UnityEngine;

public class GoogleArchivements:MonoBehaviour
{
	static private GoogleArchivements GoogleArchivementsInstance;

	static public	GoogleArchivements	GetGoogleArchivements()
	{
		if( null == GoogleArchivementsInstance )
		{
			GameObject addPointObject = new GameObject("GoogleArchivements");
			GoogleArchivementsInstance = addPointObject.AddComponent<GoogleArchivements>();
			AttackOnRootSingletone.AttachSingletoneObject(addPointObject);
		}
		return GoogleArchivementsInstance;
	}


	private void	OnLoadAchievements( string jsonAchievementsText )
	{
		Debug.Log("OnLoadAchievements:" + jsonAchievementsText );
		// Only the exact text "error" triggers a re-login. Any other text is logged and ignored.
		if( "error" == jsonAchievementsText )
		{
			NetworkReLogin.ReLogin("archivements_error");
			return;
		}
	}
	
	public void	UnlockArchivement(string archivementId)
	{
		AndroidGpgs.UnlockArchivement(archivementId);
	}
}
