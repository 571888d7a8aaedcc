using UnityEngine;

/// <summary>
/// Dialog that shows one message (on its "MainText" child) with the buttons of its prefab; presses
/// go to the owner delegate as in DialogBase.
/// </summary>
public class MessageDialog : DialogBase
{
	public const string MessageTextPath = "MainText";

	public MessageDialog()
	{
	}

	public void SetMessage( MultiLanguage.ProperLangText message )
	{
		TextMeshSetter.SetText( this.transform, MessageTextPath, message );
	}

	/// <summary>
	/// Returns null when the prefab is null or has no MessageDialog.
	/// </summary>
	static public MessageDialog SpawnMessageDialog( GameObject dialogPrefab,
	                                                DialogButtonDelegate dialogButtonDelegate,
	                                                GameObject caller )
	{
		return DialogBase.SpawnDialog( dialogPrefab, dialogButtonDelegate, caller ) as MessageDialog;
	}
}
