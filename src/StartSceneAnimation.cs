/*
 * Runs the start-scene login as a per-frame state machine in UpdateLogin. Start resets GameInfo,
 * adds GameLogIn and MaintenanceServer components to a new object, begins the maintenance check
 * and sets the language. The animation label "START_LOGGIN" moves into the maintenance check; once
 * the server reports play, platform sign-in and billing setup run, then the game-server login, and
 * on Android leftover purchases are consumed. A tap then loads MainMenu, or quits after a failure,
 * while LoggingText carries the status key that UpdateLoggingText shows each frame.
 */
using UnityEngine;
using System.Xml.Serialization;


public class StartSceneAnimation : AnimationControlNotifier
{
	/// <summary>
	/// Each frame runs only the branch for the current value; LOGGING_LOAD_LEVEL is the terminal
	/// state and ignores all input.
	/// </summary>
	enum LOGGING_SEQUENCE
	{
		LOGGING_NONE,

		LOGGING_CHECKING_MAINTENANCE_BREAK,

		LOGGING_GOOGLE,
		LOGGING_GOOGLE_ACCOUNT,
		LOGGING_GOOGLE_BILLING,

		LOGGING_APPLE,
		LOGGING_APPLE_BILLING,

		LOGGING_GAME_SERVER,

		LOGGING_CONSUME_UNCONSUMED_CLIENT_PURCHASES,
		LOGGING_CONSUME_UNCONSUMED_SERVER_PURCHASES,

		LOGGING_DONE_FAILED,
		LOGGING_DONE_OK,
		
		LOGGING_LOAD_LEVEL,
	};

	/// <summary>
	/// Chooses which platform path runs after the maintenance check.
	/// </summary>
	enum LOGIN_AT_TYPE
	{
		LOGIN_AT_PC,
		LOGIN_AT_ANDROID,
		LOGIN_AT_IOS,
	};



	LOGGING_SEQUENCE LoggIngSequence = LOGGING_SEQUENCE.LOGGING_NONE;
	GameLogIn        GameLogInComponent = null;
	MaintenanceServer MaintenanceServerComponent = null;


	/// <summary>
	/// Holds a text key rather than display text; UpdateLoggingText translates it through
	/// MultiLanguage.ToText every frame.
	/// </summary>
	string LoggingText = string.Empty;
	LOGIN_AT_TYPE    LoginAtType = LOGIN_AT_TYPE.LOGIN_AT_PC;
	/// <summary>
	/// The last animation label seen; LOGGING_NONE uses it so a tap can skip from the start or logo
	/// sequence to the title.
	/// </summary>
	string EventLabelName = string.Empty;

	public	string	TextOnGoogleConnecting;
	public	string	TextOnAppleConnecting;

	public	string	TextOnGoogleFailed;
	public	string	TextOnAppleFailed;

	public	string	TextOnGoogleInventoryConnecting;
	public	string	TextOnAppleInventoryConnecting;

	public	string	TextOnGoogleInventoryFailed;
	public	string	TextOnAppleInventoryFailed;

	public	string	TextOnGameServerConnecting;
	public	string	TextOnGameServerConnected;
	public	string	TextOnGameServerFailed;

	public	string	TextOnLoadingGame;
	public	GameObject	LogInGuideObject = null;		// showing after maintenance-info check ends.
	public	GameObject	LogInGuideTextObject = null;
	public	GameObject	MaintenanceBreakPrefab = null;
	GameObject	MaintenanceBreakObject = null;

	public	GameObject	PcLoginPrefab = null;

	/// <summary>
	/// Credentials kept between the account step and the billing step, then cleared as soon as they
	/// are handed to GameLogIn.
	/// </summary>
	string	AccountId = string.Empty;
	string	AccountToken = string.Empty;
	string	AccountUserName = string.Empty;

	/// <summary>
	/// The consume states advance only when the matching field reads null; this class assigns them
	/// from the buyer calls.
	/// </summary>
	HttpPacket	ConsumeClientPurchaseHttpPacket = null;
	HttpPacket	ConsumeServerPurchaseHttpPacket = null;


	private void Start()
	{
		GameServerUrl.SERVER_TARGET_TYPE TargetServer = GameServerUrl.GetServerTargetType();

		Debug.Log("Connecting to server: " + TargetServer.ToString());





		// Reset comes first so the login works on fresh game info; bStartScene stays true until
		// the tap in LOGGING_DONE_OK.
		GameInfo.RebootGameInfo();
		GameInfo Info = GameInfo.GetGameInfo();
		Info.bStartScene = true;


		// Replaces the LOGIN_AT_PC initializer, so the Android path is the one taken after the
		// maintenance check.
		LoginAtType = LOGIN_AT_TYPE.LOGIN_AT_ANDROID;

		// Both components sit on one GameObject, which LoginManually later hands to the PC login
		// menu.
		GameObject LogInObject = new GameObject("GameLogIn");
		GameLogInComponent = LogInObject.AddComponent<GameLogIn>();
		MaintenanceServerComponent = LogInObject.AddComponent<MaintenanceServer>();

		// The check starts now, but its result is read only after START_LOGGIN switches to
		// LOGGING_CHECKING_MAINTENANCE_BREAK, so it can run during the intro animation.
		MaintenanceServerComponent.StartChecking();

		// A system language absent from GetDeviceLanguage's table yields an empty string here.
		string Language = GetDeviceLanguage();
		GameLogInComponent.SetDeviceLanguage(Language);
		InitLoginLanguage(Language);
	}
	

	// Update is called once per frame
	private void Update()
	{
		// Login state runs before the text update so a state change shows its new text in the same
		// frame.
		UpdateLogin();
		UpdateLoggingText();
	}



	private void UpdateLogin()
	{
		switch (LoggIngSequence)
		{
		// Before START_LOGGIN arrives, a tap only jumps the animation to the title sequence.
		case LOGGING_SEQUENCE.LOGGING_NONE:
			{
				if (Input.GetButtonUp("Fire1"))
				{
					if (EventLabelName == "SEQUENCE_START" || EventLabelName == "SEQUENCE_COMPANY_LOGO")
					{
						EventGoto("SEQUENCE_GAME_TITLE");
					}
				}
			}
			break;

		case LOGGING_SEQUENCE.LOGGING_CHECKING_MAINTENANCE_BREAK:
			{
				float RemainingTime = 0.0f;
				MaintenanceServer.CHECKING_RESULT_TYPE Result = MaintenanceServerComponent.GetCheckingResult(out RemainingTime);

				// Under maintenance the prefab is created once and timeScale set to 0; the
				// countdown text is refreshed every frame from the remaining seconds.
				if (Result == MaintenanceServer.CHECKING_RESULT_TYPE.RESULT_UNDER_MAINTENANCE)
				{
					if (MaintenanceBreakObject == null && MaintenanceBreakPrefab != null)
					{
						MaintenanceBreakObject = GameObject.Instantiate(MaintenanceBreakPrefab) as GameObject;
						Time.timeScale = 0.0f;
					}

					if (MaintenanceBreakObject != null)
					{
						string	NewText = SecondsToTimeText(RemainingTime);
						TextMeshSetter.SetText(MaintenanceBreakObject.transform, "TimeText", NewText);
					}
				}
				else
				if (Result == MaintenanceServer.CHECKING_RESULT_TYPE.RESULT_PLAYING_GAME)
				{
					// Restores the timeScale the maintenance branch may have set to 0 before any
					// login begins.
					Time.timeScale = 1.0f;
					MaintenanceServerComponent.DestroyRootHttpPacket();

					if (MaintenanceBreakObject != null)
					{
						GameObject.Destroy(MaintenanceBreakObject);
					}

					switch (LoginAtType)
					{
					case LOGIN_AT_TYPE.LOGIN_AT_PC:		LogInToPc();		break;
					case LOGIN_AT_TYPE.LOGIN_AT_ANDROID:	LogInToAndroid();	break;
					case LOGIN_AT_TYPE.LOGIN_AT_IOS:		LogInToIos();		break;
					}
				}
			}
			break;

		//	Google logging and recieving from each service.
		case LOGGING_SEQUENCE.LOGGING_GOOGLE:
			{
				// Results arrive as strings; a value other than "succeeded" or "failed" leaves the
				// state as is and is polled again next frame.
				string LoggingResult = AndroidGpgs.GetConnectionResult();

				if (LoggingResult == "succeeded")
				{
					LoggIngSequence = LOGGING_SEQUENCE.LOGGING_GOOGLE_ACCOUNT;

					AndroidGpgs.RequestAccount();
				}

				// Not chained with else, yet a "succeeded" result never reaches this branch
				// because the value is not "failed".
				if (LoggingResult == "failed")
				{
					LoggIngSequence = LOGGING_SEQUENCE.LOGGING_DONE_FAILED;

					LoggingText = TextOnGoogleFailed;
				}
				else
				if (LoggingResult == "connecting")
				{
					//	just waiting.
				}
			}
			break;

		case LOGGING_SEQUENCE.LOGGING_GOOGLE_ACCOUNT:
			{
				string LoggingResult = AndroidGpgs.GetAccountTokenResult();

				if (LoggingResult == "succeeded")
				{
					AccountId = AndroidGpgs.PopAccountEmail();
					AccountToken = AndroidGpgs.PopAccountToken();
			
					// A success without both an email and a token is rewritten to "failed" so the
					// check below handles it like any failure.
					if(AccountId != null && AccountId != string.Empty && AccountToken != null && AccountToken != string.Empty)
					{
						LoggIngSequence = LOGGING_SEQUENCE.LOGGING_GOOGLE_BILLING;

						AndroidGpgs.AddInAppProductIdListToQueryList();
						AndroidGpgs.ConnectBilling();

						LoggingText = TextOnGoogleInventoryConnecting;
					}
					else
					{
						LoggingResult = "failed";
					}

				}

				if (LoggingResult == "failed")
				{
					LoggIngSequence = LOGGING_SEQUENCE.LOGGING_DONE_FAILED;

					LoggingText = TextOnGoogleFailed;
				}
				else
				if (LoggingResult == "getting")
				{
					//	just waiting.
				}
			}
			break;

		case LOGGING_SEQUENCE.LOGGING_GOOGLE_BILLING:
			{
				string LoggingResult = AndroidGpgs.GetInventoryResult();

				if (LoggingResult == "succeeded")
				{
					// SKU details and purchases are stored in GameInfo before the game-server
					// login starts.
					string SkuDetails = AndroidGpgs.GetAllSkuDetails();

					GameInfo Info = GameInfo.GetGameInfo();
                    Info.InitSkuDetails(SkuDetails);


					string AllPurchases = AndroidGpgs.GetAllPurchases();
					Info.AllPurchses = AllPurchases;

					LoggIngSequence = LOGGING_SEQUENCE.LOGGING_GAME_SERVER;
					LoggingText = TextOnGameServerConnecting;

					// Credentials are cleared right after handing them over so they do not stay in
					// this component.
					GameLogInComponent.LoginAsAutoOnAndroid(AccountId, AccountToken);
					AccountId = string.Empty;
					AccountToken = string.Empty;
				}
				else
				if (LoggingResult == "failed")
				{
					LoggIngSequence = LOGGING_SEQUENCE.LOGGING_DONE_FAILED;

					LoggingText = TextOnGoogleInventoryFailed;
				}
				else
				if (LoggingResult == "connecting")
				{
					//	just waiting.
				}
			}
			break;

		//	Apple logging and recieving from each service.
		case LOGGING_SEQUENCE.LOGGING_APPLE:
			{
				string LoggingResult = AppleGameCenter.GetConnectionResult();

				if (LoggingResult == "succeeded")
				{
					// On iOS the auth payload goes into AccountId and AccountToken is left empty,
					// so LoginAsAutoOnIos receives an empty token.
					AccountId = AppleGameCenter.PopAuthPayload();
					AccountUserName = AppleGameCenter.PopPlayerName();

					if(AccountId != null && AccountId != string.Empty && AccountUserName != null && AccountUserName != string.Empty)
					{
						LoggIngSequence = LOGGING_SEQUENCE.LOGGING_APPLE_BILLING;

						AppleBuyer.AddInAppProductIdListToQueryList();
						AppleBuyer.ConnectBilling();

						LoggingText = TextOnAppleInventoryConnecting;
					}
					else
					{
						LoggingResult = "failed";
					}
				}

				if (LoggingResult == "failed")
				{
					LoggIngSequence = LOGGING_SEQUENCE.LOGGING_DONE_FAILED;

					LoggingText = TextOnAppleFailed;
				}
				else
				if (LoggingResult == "connecting")
				{
					//	just waiting.
				}
			}
			break;

		case LOGGING_SEQUENCE.LOGGING_APPLE_BILLING:
			{
				string LoggingResult = AppleBuyer.GetBillingConnectionResult();

				if (LoggingResult == "succeeded")
				{
					string SkuListArray = AppleBuyer.GetAllSkuDetails();

					GameInfo Info = GameInfo.GetGameInfo();
					Info.InitSkuDetails(SkuListArray);

					LoggIngSequence = LOGGING_SEQUENCE.LOGGING_GAME_SERVER;
					LoggingText = TextOnGameServerConnecting;

					GameLogInComponent.LoginAsAutoOnIos(AccountId, AccountToken);
					AccountId = string.Empty;
					AccountToken = string.Empty;
				}
				else
				if (LoggingResult == "failed")
				{
					LoggIngSequence = LOGGING_SEQUENCE.LOGGING_DONE_FAILED;

					LoggingText = TextOnAppleInventoryFailed;
				}
				else
				if (LoggingResult == "connecting")
				{
					//	just waiting.
				}
			}
			break;

		case LOGGING_SEQUENCE.LOGGING_GAME_SERVER:
			{
				//	LogIn
				if (GameLogInComponent.LogInState == GameLogIn.LOGIN_STATE.LOGIN_SUCCEEDED)
				{
					switch (LoginAtType)
					{
					case LOGIN_AT_TYPE.LOGIN_AT_PC:
						{
							LoggIngSequence = LOGGING_SEQUENCE.LOGGING_DONE_OK;
							LoggingText = TextOnGameServerConnected;
						}
						break;

					case LOGIN_AT_TYPE.LOGIN_AT_ANDROID:
						{
							// Android alone consumes leftover purchases, client side first and
							// then server side, before reaching LOGGING_DONE_OK.
							LoggIngSequence = LOGGING_SEQUENCE.LOGGING_CONSUME_UNCONSUMED_CLIENT_PURCHASES;

							GoogleBuyer	ARInstance = GoogleBuyer.GetGoogleBuyer();
							//	Must be initialized prior to archivement unlocking function.
							GoogleArchivements.GetGoogleArchivements();


							HttpPacket	RootHttpPacket = HttpToGameServer.GetRootHttpPacket();
							ConsumeClientPurchaseHttpPacket = ARInstance.ConsumePurchasedRemainedClientProduct(RootHttpPacket);
						}
						break;

					case LOGIN_AT_TYPE.LOGIN_AT_IOS:
						{
							LoggIngSequence = LOGGING_SEQUENCE.LOGGING_DONE_OK;
							LoggingText = TextOnGameServerConnected;
						}
						break;
					}
					

				}
				else
				if (GameLogInComponent.LogInState == GameLogIn.LOGIN_STATE.LOGIN_FAILED)
				{
					LoggIngSequence = LOGGING_SEQUENCE.LOGGING_DONE_FAILED;
					LoggingText = TextOnGameServerFailed;
				}
				else
				if (GameLogInComponent.LogInState == GameLogIn.LOGIN_STATE.LOGGING)
				{
					//	high chance, in this section.
				}
				else
				if (GameLogInComponent.LogInState == GameLogIn.LOGIN_STATE.LOGIN_NONE)
				{
					// The state becomes LOGGING_LOAD_LEVEL before LoginManually destroys this
					// object, so this component takes no further login step.
					if (Input.GetButtonUp("Fire1"))
					{
						LoggIngSequence = LOGGING_SEQUENCE.LOGGING_LOAD_LEVEL;

						LoginManually();
					}
				}
			}
			break;

		case LOGGING_SEQUENCE.LOGGING_CONSUME_UNCONSUMED_CLIENT_PURCHASES:
			{
				// The server-side consume starts only after the client-side packet field reads
				// null, which keeps the two requests in order.
				if (ConsumeClientPurchaseHttpPacket == null)
				{
					LoggIngSequence = LOGGING_SEQUENCE.LOGGING_CONSUME_UNCONSUMED_SERVER_PURCHASES;

					GoogleBuyer	ARInstance = GoogleBuyer.GetGoogleBuyer();

					HttpPacket	RootHttpPacket = HttpToGameServer.GetRootHttpPacket();
					ConsumeServerPurchaseHttpPacket = ARInstance.ConsumePurchasedRemainedServerProduct(RootHttpPacket);
				}
			}
			break;


		case LOGGING_SEQUENCE.LOGGING_CONSUME_UNCONSUMED_SERVER_PURCHASES:
			{
				if (ConsumeServerPurchaseHttpPacket == null)
				{
					LoggIngSequence = LOGGING_SEQUENCE.LOGGING_DONE_OK;
					LoggingText = TextOnGameServerConnected;
				}
			}
			break;

		case LOGGING_SEQUENCE.LOGGING_DONE_OK:
			{
				// A tap is needed to leave; bStartScene is cleared before MainMenu loads.
				if (Input.GetButtonUp("Fire1"))
				{
					GameInfo	LocalGameInfo = GameInfo.GetGameInfo();
					LocalGameInfo.bStartScene = false;
					

					LoggIngSequence = LOGGING_SEQUENCE.LOGGING_LOAD_LEVEL;
					LoggingText = TextOnLoadingGame;

					LoadMainMenuScene();
				}
			}
			break;

		case LOGGING_SEQUENCE.LOGGING_DONE_FAILED:
			{
				if (Input.GetButtonUp("Fire1"))
				{
					// Moving to LOGGING_LOAD_LEVEL first means further taps do nothing while the
					// application quits.
					LoggIngSequence = LOGGING_SEQUENCE.LOGGING_LOAD_LEVEL;

					Application.Quit();
				}
			}
			break;

		case LOGGING_SEQUENCE.LOGGING_LOAD_LEVEL:
			{
				//	Loading something, not supposed to arrive at this sequence.
			}
			break;
		}
	}

	private void UpdateLoggingText()
	{
		if (LogInGuideTextObject == null)
		{
			return;
		}

		// Translates the key every frame, so a language switch or new key shows at once.
		TextMeshSetter.SetText(LogInGuideTextObject.transform, MultiLanguage.ToText(gameObject, LoggingText));
	}

	/// <summary>
	/// Reached only through the START_LOGGIN label; it shows the guide object and hands control to
	/// the maintenance check.
	/// </summary>
	private void StartLogIn()
	{
		if (LogInGuideObject != null)
		{
			LogInGuideObject.SetActive(true);
		}
		LoggIngSequence = LOGGING_SEQUENCE.LOGGING_CHECKING_MAINTENANCE_BREAK;
		LoggingText = string.Empty;
	}


	private void LogInToAndroid()
	{
		LoggIngSequence = LOGGING_SEQUENCE.LOGGING_GOOGLE;
		LoggingText = TextOnGoogleConnecting;

		// Google sign-in and GCM start together; the GCM result is only logged and does not gate
		// the login.
		AndroidGpgs.ConnectGoogle();
		bool bGcmAvailable = AndroidGpgs.ConnectGcm();
		Debug.Log("gcm service is installed:" + bGcmAvailable);
	}

	private void LogInToIos()
	{
		LoggIngSequence = LOGGING_SEQUENCE.LOGGING_APPLE;
		LoggingText = TextOnAppleConnecting;

		AppleGameCenter.ConnectGameCenter();
	}

	/// <summary>
	/// Calls nothing on GameLogIn; progress then depends on LogInState, and a tap while it is
	/// LOGIN_NONE opens the manual menu.
	/// </summary>
	private void LogInToPc()
	{
		//	kind of final-result at a test environment.
		LoggIngSequence = LOGGING_SEQUENCE.LOGGING_GAME_SERVER;
		LoggingText = TextOnGameServerConnecting;
	}

	// <summary>
	// Handles the event label.
	// </summary>
	// <returns>The event label handler.</returns>
	// <param name="labelName">Label name.</param>
	public override void EventLabelHandler(string labelName)
	{
		EventLabelName = labelName;

		if (EventLabelName == "START_LOGGIN")
		{
			StartLogIn();
		}
	}



	//	Manual login, not supposed to be used for final game.
	private void LoginManually()
	{
		// The menu is given the GameLogIn object, and this scene object is destroyed so its Update
		// stops running.
		GameObject	NewLoginMenu = GameObject.Instantiate(PcLoginPrefab) as GameObject;
		PcLogInMenu	MenuComponent = NewLoginMenu.GetComponent<PcLogInMenu>();
		MenuComponent.SetGameLogInObject(GameLogInComponent.gameObject);

		GameObject.Destroy(gameObject);
	}



	private void LoadMainMenuScene()
	{
		StartCoroutine(StartLoad("MainMenu"));
	}

	private void LoadIntroScene()
	{
		StartCoroutine(StartLoad("IntroScene"));
	}


	private System.Collections.IEnumerator StartLoad(string levelName)
	{
		// Loads the scene asynchronously; the coroutine only logs once loading completes.
		AsyncOperation	async = Application.LoadLevelAsync(levelName);

		yield return async;

		CDebug.Log("Loading complete");
	}



	private void InitLoginLanguage(string deviceLanguage)
	{
		GameInfo	LocalGameInfo = GameInfo.GetGameInfo();

		// An unsupported or empty device language falls back to "kor" before the text meshes are
		// switched.
		if (GameInfo.IsSupportingLanguage(deviceLanguage) == false)
		{
			LocalGameInfo.Language = "kor";

		}
		else
		{
			LocalGameInfo.Language = deviceLanguage;
		}

		MultiLanguage.SwitchTextMeshText(LocalGameInfo.Language);
	}



	/// <summary>
	/// Maps Unity's SystemLanguage to three-letter codes; any value not listed, such as Unknown,
	/// returns an empty string.
	/// </summary>
	static private string	GetDeviceLanguage()
	{
		string	Language = string.Empty;

		switch (Application.systemLanguage)
		{
		case SystemLanguage.Afrikaans:				Language = "afr";		break;
		case SystemLanguage.Arabic:					Language = "ara";		break;
		case SystemLanguage.Basque:					Language = "eus";		break;
		case SystemLanguage.Belarusian:				Language = "bel";		break;
		case SystemLanguage.Bulgarian:				Language = "bul";		break;
		case SystemLanguage.Catalan:				Language = "cat";		break;
		case SystemLanguage.Chinese:				Language = "chi";		break;
		case SystemLanguage.Czech:					Language = "ces";		break;
		case SystemLanguage.Danish:					Language = "dan";		break;
		case SystemLanguage.Dutch:					Language = "nld";		break;
		case SystemLanguage.English:				Language = "eng";		break;
		case SystemLanguage.Estonian:				Language = "est";		break;
		case SystemLanguage.Faroese:				Language = "fao";		break;
		case SystemLanguage.Finnish:				Language = "fin";		break;
		case SystemLanguage.French:					Language = "fra";		break;
		case SystemLanguage.German:					Language = "deu";		break;
		case SystemLanguage.Greek:					Language = "ell";		break;
		case SystemLanguage.Hebrew:					Language = "heb";		break;
		case SystemLanguage.Hungarian:				Language = "hun";		break;
		case SystemLanguage.Icelandic:				Language = "isl";		break;
		case SystemLanguage.Indonesian:				Language = "ind";		break;
		case SystemLanguage.Italian:				Language = "ita";		break;
		case SystemLanguage.Japanese:				Language = "jpn";		break;
		case SystemLanguage.Korean:					Language = "kor";		break;
		case SystemLanguage.Latvian:				Language = "lav";		break;
		case SystemLanguage.Lithuanian:				Language = "lit";		break;
		case SystemLanguage.Norwegian:				Language = "nor";		break;
		case SystemLanguage.Polish:					Language = "pol";		break;
		case SystemLanguage.Portuguese:				Language = "por";		break;
		case SystemLanguage.Romanian:				Language = "ron";		break;
		case SystemLanguage.Russian:				Language = "rus";		break;
		case SystemLanguage.SerboCroatian:			Language = "hrv";		break;
		case SystemLanguage.Slovak:					Language = "slk";		break;
		case SystemLanguage.Slovenian:				Language = "slv";		break;
		case SystemLanguage.Spanish:				Language = "spa";		break;
		case SystemLanguage.Swedish:				Language = "swe";		break;
		case SystemLanguage.Thai:					Language = "tha";		break;
		case SystemLanguage.Turkish:				Language = "tur";		break;
		case SystemLanguage.Ukrainian:				Language = "ukr";		break;
		case SystemLanguage.Vietnamese:				Language = "vie";		break;
		}

		return Language;
	}


	/// <summary>
	/// Formats hours, minutes and seconds as two digits each; for example 3725.5 seconds gives a
	/// TimeSpan of 1 h 2 m 5 s and the text "01:02:05".
	/// </summary>
	private string	SecondsToTimeText(float timeSeconds)
	{
		System.TimeSpan	ts = System.TimeSpan.FromSeconds(timeSeconds);
		string	timeString = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
		
		return timeString;
	}
}
