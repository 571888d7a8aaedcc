/*
 * Reads an integer version code from a VersionCode component on the factory prefab named
 * NewVersionCode, and returns 0 when that prefab has no such component.
 */
using UnityEngine;

//####################################################################################################
// バージョンの監視
public class VersionCode : MonoBehaviour
{
	public int NewVersionCode = 0;

	// 旧バージョンに設定されているバージョンコードを返す。
	public static int GetNewVersionCode() {

		// バージョンコード格納用プレファブを探す
		ManualFactory factory = ManualFactory.GetFactory();
		GameObject versionCodeObject = factory.FindPrefab("NewVersionCode");
		VersionCode versionCode = versionCodeObject.GetComponent<VersionCode>();
		if(versionCode == null) {
			//---------------
			// バージョンコードがなかったら0
			return 0;
		}
		return versionCode.NewVersionCode;
	}
}
//####################################################################################################
