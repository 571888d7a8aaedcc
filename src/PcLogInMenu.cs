/*
 * Drives a login screen where an id and a password are typed into text-mesh buttons and the login
 * runs through a GameLogIn component supplied via SetGameLogInObject. Text comes from a
 * touch-screen keyboard, or from an immediate-mode GUI text field once the keyboard fails. While
 * the keyboard is visible, the GUI camera shifts so the edited field sits above it, and it is
 * restored otherwise. Update polls the login state each frame: success loads MainMenu, logging
 * shows an elapsed-seconds counter, and failure restores the form.
 */
using UnityEngine;

public class PcLogInMenu : MonoBehaviour
{
	/// <summary>
	/// The first two values index InputStrings and TextMeshStringCopyerList. INPUT_STRING_MAX,
	/// which is 2, sizes both arrays. INPUT_STRING_NONE lies past the end and only marks that no
	/// field is being edited.
	/// </summary>
	enum INPUT_STRING_TYPE
	{
		STRING_ID,
		STRING_PASSWORD,
		
		INPUT_STRING_MAX,
		INPUT_STRING_NONE,
	};
	
	private INPUT_STRING_TYPE InputStringType = INPUT_STRING_TYPE.INPUT_STRING_NONE;
	private string[] InputStrings = new string[(int)INPUT_STRING_TYPE.INPUT_STRING_MAX];
	private TextMeshStringCopyer[] TextMeshStringCopyerList = new TextMeshStringCopyer[(int)INPUT_STRING_TYPE.INPUT_STRING_MAX];
	
	private TouchScreenKeyboard LogInKeyboard;
	private bool TouchKeyboardIsFailed;
	private GameObject GameLogInObject = null;
	private GameLogIn GameLogInComponent = null;
	private Camera GuiCamera;
	private Vector3 BackupCameraPosition;
	private float LogInTime = 0.0f;
	
	void LateUpdate()
	{
		LevelManager.SortAllRenderers();
	}

	void Update()
	{
		CheckUiInput();
		
		// Until SetGameLogInObject supplies the component, only button input is processed.
		if (GameLogInComponent == null)
		{
			return;
		}
		
		
		if (GameLogInComponent.LogInState == GameLogIn.LOGIN_STATE.LOGIN_SUCCEEDED)
		{
			UserData userData = GameInfo.GetMyUserData();
			Application.LoadLevel("MainMenu");
		}
		else if (GameLogInComponent.LogInState == GameLogIn.LOGIN_STATE.LOGGING)
		{
			LogInTime += Time.deltaTime;
			// Accumulates scaled seconds while the login is in progress. The label shows whole
			// seconds, so 2.7 becomes "Connecting... 2".
			CountingPcLogin();
		}
		else if (GameLogInComponent.LogInState == GameLogIn.LOGIN_STATE.LOGIN_FAILED)
		{
			ResetPcLogin();
			// Resetting to LOGIN_NONE makes this failure branch run once per failure instead of
			// every frame.
			GameLogInComponent.LogInState = GameLogIn.LOGIN_STATE.LOGIN_NONE;
		}
	}
	
	void CountingPcLogin()
	{
		Transform normalLogIn = transform.Find("NormalLogIn");
		normalLogIn.gameObject.SetActive(false);
		
		Transform counting = transform.Find("Counting");
		counting.gameObject.SetActive(true);
		
		TextMeshSetter.SetText(transform, "Counting/CountingText", "Connecting... " + ((int)LogInTime).ToString());
	}
	
	void ResetPcLogin()
	{
		Transform normalLogIn = transform.Find("NormalLogIn");
		normalLogIn.gameObject.SetActive(true);
		
		Transform counting = transform.Find("Counting");
		counting.gameObject.SetActive(false);
		LogInTime = 0.0f;
		
	}
	
	// Use this for initialization
	void Start ()
	{
		InitCameras();
		
		TouchScreenKeyboard.hideInput = false;
		GuiCamera = SceneSystem.GetSystemObject<Camera>("GuiCamera");
		// Saved so RestoreCameraPosition can undo the keyboard shift.
		BackupCameraPosition = GuiCamera.transform.position;
		
		ActiveLogInObject(true);
		
		for (int i=0; i<(int)INPUT_STRING_TYPE.INPUT_STRING_MAX; ++i)
		{
			InputStrings[i] = string.Empty;
		}
		
		// Index 0 is the id and index 1 the password, matching the enum order.
		TextMeshStringCopyerList[0] = GetTextMeshStringCopyer("NormalLogIn/EditIdButton/ButtonText");
		TextMeshStringCopyerList[1] = GetTextMeshStringCopyer("NormalLogIn/EditPasswordButton/ButtonText");
	}
	
	void InitCameras()
	{
		GameObject currCameraObject = GameObject.FindGameObjectWithTag("MainCamera");
		if (currCameraObject != null)
		{
			SceneSystem.AddSystemObject("MainCamera", currCameraObject);
			Camera currCamera = currCameraObject.GetComponent<Camera>();
			
			ScreenRatioCamera.FixCameraToScreenRatio(currCamera);
		}
	}
	
	TextMeshStringCopyer GetTextMeshStringCopyer(string childName)
	{
		Transform childTransform = transform.Find(childName);
		if (childTransform == null)
		{
			return null;
		}
		
		TextMeshStringCopyer textMeshStringCopyer = childTransform.gameObject.GetComponent<TextMeshStringCopyer>();
		return textMeshStringCopyer;
	}
	
	bool CheckUiInput()
	{
		return GuiManager.CheckGuiInput("MenuButton", OnButton);
	}

	public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
	{
		if (buttonDown == true)
		{			
			OnButtonDown(guiButton);
		}
	}
	
	void OnGUI()
	{
		// Fallback path: a fixed 200×32 text field at (10,10) edits the active string. Each change
		// is copied to the button's text mesh.
		if (TouchKeyboardIsFailed == true)
		{
			if (InputStringType != INPUT_STRING_TYPE.INPUT_STRING_NONE)
			{
				string resultString = GUI.TextField(new Rect(10, 10, 200, 32), InputStrings[(int)InputStringType] );
				if (InputStrings[(int)InputStringType] != resultString)
				{
					InputStrings[(int)InputStringType] = resultString;
					
					TextMeshStringCopyer textMeshStringCopyer = TextMeshStringCopyerList[(int)InputStringType];
					if (textMeshStringCopyer != null)
					{
						textMeshStringCopyer.SetText(InputStrings[(int)InputStringType]);
					}
				}
			}
			
			return;
		}
		
		bool isMoveCameraPosition = false;
		if (LogInKeyboard != null)
		{
			if (InputStringType != INPUT_STRING_TYPE.INPUT_STRING_NONE)
			{
				TextMeshStringCopyer textMeshStringCopyer = TextMeshStringCopyerList[(int)InputStringType];
				// The keyboard's text is mirrored each frame and copied to the text mesh only when
				// it changes.
				if (InputStrings[(int)InputStringType] != LogInKeyboard.text)
				{
					InputStrings[(int)InputStringType] = LogInKeyboard.text;
					
					if (textMeshStringCopyer != null)
					{
						textMeshStringCopyer.SetText(InputStrings[(int)InputStringType]);
					}
				}
				
				if (textMeshStringCopyer != null && 
					GuiCamera != null &&
					TouchScreenKeyboard.visible == true && 
					LogInKeyboard.active == true)
				{
					// Centres the camera on the field's parent and then lowers it by a quarter
					// screen in world units. For example, with Screen.height 1080 and
					// orthographicSize 5, 270 pixels map to 270×10/1080 = 2.5 units.
					// Screen.height/4 uses integer division.
					Vector3 cameraPosition = textMeshStringCopyer.transform.parent.position;
					cameraPosition.z = GuiCamera.transform.position.z;
					
					float keyboardHeight = Screen.height /4;
					float calculatedHeight = keyboardHeight * (GuiCamera.orthographicSize*2.0f) / Screen.height;
					cameraPosition.y -= calculatedHeight;
					GuiCamera.transform.position = cameraPosition;
					isMoveCameraPosition = true;
				}
			}
		}
		
		// Any frame without an active, visible keyboard puts the camera back at its saved
		// position.
		if (isMoveCameraPosition == false)
		{
			RestoreCameraPosition();
		}
	}
	
	void OpenKeyboard(INPUT_STRING_TYPE inputStringType, bool isPassword)
	{
		if (LogInKeyboard != null)
		{
			// Deactivates the previous keyboard before another one opens.
			LogInKeyboard.active = false;
		}
	
		LogInKeyboard = TouchScreenKeyboard.Open(InputStrings[(int)inputStringType], TouchScreenKeyboardType.Default,
				false, false, isPassword);
		// Set before the checks below, so the fallback text field edits the field that was just
		// chosen.
		InputStringType = inputStringType;
		
		if (LogInKeyboard == null)
		{
			// Nothing resets this flag, so once set, this component keeps using the GUI text
			// field.
			TouchKeyboardIsFailed = true;
			return;
		}
		
		if (LogInKeyboard.done == true)
		{
			TouchKeyboardIsFailed = true;
			return;
		}		
	}

	private void OnButtonDown(GuiButton guiButton)
	{
		if (guiButton.ButtonId == "EditIdButton")
		{
			OpenKeyboard(INPUT_STRING_TYPE.STRING_ID, false);
		}
		else if (guiButton.ButtonId == "EditPasswordButton")
		{
			OpenKeyboard(INPUT_STRING_TYPE.STRING_PASSWORD, true);
		}
		else if (guiButton.ButtonId == "LogInButton")
		{
			LogInButton();
		}
		else if (guiButton.ButtonId == "LogInNewIdButton")
		{
			LogInNewIdButton();
		}
	}
	
	private void LogInButton()
	{
		GameLogInComponent.LoginAsCustum(InputStrings[0], "<pc-login-password>");
	}
	
	/// <summary>
	/// If either child object is missing, nothing is toggled.
	/// </summary>
	void ActiveLogInObject(bool bNormalLogin)
	{
		Transform normalLogInTransform = transform.Find("NormalLogIn");
		if (normalLogInTransform == null)
		{
			return;
		}
		
		Transform newLogInTransform = transform.Find("NewLogIn");
		if (newLogInTransform == null)
		{
			return;
		}
	
		if (bNormalLogin == true)
		{
			normalLogInTransform.gameObject.SetActive(true);
			newLogInTransform.gameObject.SetActive(false);
		}
		else
		{
			normalLogInTransform.gameObject.SetActive(false);
			newLogInTransform.gameObject.SetActive(true);
		}
	}
	
	private void LogInNewIdButton()
	{
		// Sends both typed strings: the id at index 0 and the password at index 1.
		GameLogInComponent.LoginAsCustomNew(InputStrings[0], InputStrings[1]);
	}
	
	void RestoreCameraPosition()
	{
		GuiCamera.transform.position = BackupCameraPosition;
	}
	
	public void SetGameLogInObject(GameObject gameLogInObject)
	{
		GameLogInObject = gameLogInObject;
		// If the object has no GameLogIn component, this field is null and Update skips the login
		// state handling.
		GameLogInComponent = GameLogInObject.GetComponent<GameLogIn>();
	}
}
