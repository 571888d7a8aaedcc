/*
 * Runs a dialog for picking the interface language. Start calls
 * GameInfo.RefreshLocalUserDataOnEnter, backs up the current language and highlights its button.
 * Each language button applies its language at once through SwitchLanguageButton. OK posts the new
 * language to the server only if it differs from the entry snapshot. Cancel re-applies the
 * backed-up language. Both OK and Cancel then release the "Dialog2Button" input region and destroy
 * the dialog.
 */
using UnityEngine;

public class LanguageDialog : MonoBehaviour {
	/// <summary>
	/// Holds the language active when the dialog opened, so Cancel can pass it back to
	/// SwitchLanguageButton and undo every switch made while the dialog was open.
	/// </summary>
	string BackupLanguage = string.Empty;

	// Use this for initialization
	void Start () {
		// SendLanguageToServer compares against GetLocalUserDataOnEnter, so this refresh runs
		// before any language button can change the user's lang.
		GameInfo.RefreshLocalUserDataOnEnter();

		// Region setup
		GuiRegionManager.ActiveRegion( "Dialog2Button", true );

		GameInfo gameInfo = GameInfo.GetGameInfo();
		// Store current state of Language setting
		BackupLanguage = gameInfo.Language;

		LANGUAGE_TYPE selectedLanguage = GameInfo.LanguageStringToLanguageEnum( gameInfo.Language );
		SetFocusButton( selectedLanguage );
	}

	// Update is called once per frame
	void Update () {
        CheckUiInput();
	}

    public void CheckUiInput() {
        CheckSettingDialogUiInput();
    }

    bool CheckSettingDialogUiInput()
    {
        // Input for the region activated in Start is routed to OnButton.
        return GuiManager.CheckGuiInput( "Dialog2Button", OnButton );
    }

    public void OnButton( GuiButton guiButton, bool buttonDown, object paramObject )
    {
        // Only the release of a button acts; presses are ignored.
        if ( false == buttonDown )
        {
            OnButtonUp( guiButton );
        }
    }

    public void OnButtonUp(GuiButton button)
    {
        CDebug.Log("on button up " + button.ButtonId);

        string buttonId = button.ButtonId;

        // Language buttons use ids shaped "LanguageButton.X", so names[1] is the language string;
        // ids with no dot or extra dots fail the length check below and do nothing.
        string[] names = buttonId.Split('.');

        if (buttonId == "OkButton")
        {
			// The request is queued before the dialog object is destroyed.
			this.SendLanguageToServer();

			GuiRegionManager.ActiveRegion( "Dialog2Button", false );

            DestroyAllMenuObjects();
            Destroy(this.gameObject);
        }
        else if (buttonId == "CancelButton")
        {
            // Cancel
			this.SwitchLanguageButton( this.BackupLanguage );

			GuiRegionManager.ActiveRegion( "Dialog2Button", false );
            DestroyAllMenuObjects();
            Destroy(this.gameObject);
        }
        else if ( names[0] == "LanguageButton" )
        {
            if (names.Length == 2)
                OnLanguageButton(names[1]);
        }
        else if (buttonId == "NicknameButton")
        {
            OnNicknameButton();
        }
    }

    public void DestroyAllMenuObjects()
    {
    }

    private void OnLanguageButton( string languageString )
    {
        this.SwitchLanguageButton( languageString );
    }

    private void SwitchLanguageButton( string languageString )
    {
        GameInfo gameInfo = GameInfo.GetGameInfo();
        UserData userData = GameInfo.GetMyUserData();

        // Both copies must change together: SendLanguageToServer compares userData's lang to
        // decide whether to send, but puts gameInfo.Language in the payload.
        userData.DbUserInfo.lang = languageString;
        gameInfo.Language = languageString;

        LANGUAGE_TYPE selectedLanguage = GameInfo.LanguageStringToLanguageEnum( languageString );
        SetFocusButton( selectedLanguage );
        MultiLanguage.SwitchTextMeshText( languageString );
    }

    private void OnNicknameButton()
    {
    }

    void SetFocusButton(LANGUAGE_TYPE languageType)
    {
        // Only direct children of "LanguageButtons" are scanned; without that child nothing is
        // highlighted.
        Transform languageRoot = this.transform.Find( "LanguageButtons" );
        if ( null == languageRoot )
        {
            return;
        }

        string languageName = languageType.ToString();

		foreach ( Transform childTransform in languageRoot )
		{
            GuiButton guiButton = childTransform.gameObject.GetComponent<GuiButton>();
            if ( null == guiButton )
                continue;

			// A button is on only when its GameObject name equals the enum's ToString. Children
			// without a GuiButton are skipped. If no name matches, every button is switched off.
			if ( childTransform.gameObject.name == languageName )
			{
                guiButton.SetSwitchedState( true );
			}
			else
			{
                guiButton.SetSwitchedState( false );
            }
        }
    }

    void SendLanguageToServer()
    {
		UserData userData = GameInfo.GetMyUserData();
		GameInfo gameInfo = GameInfo.GetGameInfo();

		// Switching to another language and back leaves the values equal, so no request is sent.
		if ( userData.DbUserInfo.lang != GameInfo.GetLocalUserDataOnEnter().DbUserInfo.lang )
		{
			JSONObject jsonObject = new JSONObject();
			jsonObject.AddField("user_id", GameInfo.GetMyUserId());
			jsonObject.AddField("lang", gameInfo.Language);
			
			// No result callback is given; HttpEventDialog is handed the packet's object to track
			// while it posts.
			HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot( "/users/user/lang/set", jsonObject, null, null, null );
			HttpEventDialog httpEventDialogComponent  = HttpEventDialog.CreateHttpEventDialog();
			httpEventDialogComponent.AddPostingObject( httpPacket.gameObject );
		}
    }
}
