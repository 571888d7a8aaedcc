using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 遊戲輸入系統設定類別
/// </summary>
public class GameInputSetting : MonoBehaviour
{
	/// <summary>
	/// 遊戲輸入設定實體
	/// </summary>
	private static GameInputSetting GameInputSettingObject;
	
	/// <summary>
	/// 滑鼠輸入映射名稱列表表, 需和 UnityEngine Input 的設定一致
	/// </summary>
	public List<string> MouseInputButtonNames;
	/// <summary>
	/// The base offsets keep mouse and key binding ids in separate ranges; for example, mouse index
	/// 2 becomes 10002.
	/// </summary>
	private const int MouseInputButtonBaseIndex = 10000;

	/// <summary>
	/// 鍵盤輸入映射名稱列表, 需和 UnityEngine Input 的設定一致
	/// </summary>
	public List<string> KeyInputButtonNames;
	/// <summary>
	/// Key index 3 becomes 2003. This range stays clear of mouse ids only while there are fewer
	/// than 8000 key names.
	/// </summary>
	private const int KeyInputButtonBaseIndex = 2000;
	
	private void Awake()
	{
		// Disabled at once; the component only holds data and needs no Update.
		enabled = false;
	}
	
	/// <summary>
	/// 取得遊戲輸入設定實體
	/// </summary>
	public static GameInputSetting GetGameInputSetting()
	{
		// 檢查以確保存在遊戲物件實體
		if(GameInputSettingObject == null)
		{
			// The object built by this factory must carry a GameInputSetting component, or the
			// lookup below stays null.
			GameObject GameInputSettingGameObject = ManualFactory.CreateManualObject("GameInputSetting");
			GameInputSettingObject = GameInputSettingGameObject.GetComponent<GameInputSetting>();
		}
		
		return GameInputSettingObject;
	}
	
	/// <summary>
	/// 滑鼠按鍵輸入映射名稱轉換成識別碼
	/// </summary>
	public int MouseInputButtonNameToId
	(
		string buttonName
	)
	{
		int ButtonIndex = MouseInputButtonNames.FindIndex(x => x == buttonName);
		if(ButtonIndex == -1)
		{
			// -1 is returned for an unknown name; it can never collide with a real id, because
			// those are at least the base offset.
			return -1;
		}
		
		return MouseInputButtonIndexToId(ButtonIndex);
	}
	
	/// <summary>
	/// 滑鼠按鍵系統將輸入存成陣列形式, 此函式轉換成不會重複的 Id 數字
	/// </summary>
	/// <param name="buttonIndex">
	/// 輸入的陣列 Index
	/// </param>
	/// <returns>
	/// 回傳識別按鍵識別碼
	/// </returns>
	public int MouseInputButtonIndexToId
	(
		int buttonIndex
	)
	{
		int ButtonIndex = buttonIndex + MouseInputButtonBaseIndex;
		return ButtonIndex;
	}
	
	/// <summary>
	/// 鍵盤按鍵輸入映射名稱轉換成識別碼
	/// </summary>
	public int KeyInputButtonNameToId
	(
		string buttonName
	)
	{
		int ButtonIndex = KeyInputButtonNames.FindIndex(x => x == buttonName);
		if(ButtonIndex == -1)
		{
			return -1;
		}
		
		return KeyInputButtonIndexToId(ButtonIndex);
	}
	
	/// <summary>
	/// 鍵盤按鍵系統將輸入存成陣列形式, 此函式轉換成不會重複的 Id 數字
	/// </summary>
	/// <param name="buttonIndex">
	/// 輸入的陣列 Index
	/// </param>
	/// <returns>
	/// 回傳識別按鍵識別碼
	/// </returns>
	public int KeyInputButtonIndexToId
	(
		int buttonIndex
	)
	{
		int ButtonIndex = buttonIndex + KeyInputButtonBaseIndex;
		return ButtonIndex;
	}
}
