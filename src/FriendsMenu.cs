/*
 * Runs a Unity friends screen with four tabs: the friend list, Facebook friends, outgoing requests
 * (with search and recommendations) and incoming requests. Picking a tab goes through
 * ChangeFocusingTabButton, which records the wanted tab in RequestedFocusingTabName and queues
 * polls on the shared root HTTP packet chain. The completion delegate then calls
 * SetFocusingTabButton, which destroys every spawned list group, switches tab bodies and GUI
 * regions, and rebuilds the focused tab's lines from the lists cached in AttackOnFriends. Button
 * releases from GuiManager or from a TouchScroller delegate reach OnButtonUp, which dispatches on
 * ButtonId. Each server action shows an HttpEventDialog while its packet is in flight. Its
 * response handler edits the cached lists and redraws through
 * SetFocusingTabButton(RequestedFocusingTabName), and Update polls input, per-frame UI, the search
 * keyboard and the newsfeed dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public class FriendsMenu : MainMenuBase
{
    /// <summary>
    /// Handed to MainMenu.GoMainMenuBaseDirect when the player visits a friend; the resulting menu
    /// is cast to TroopMenu.
    /// </summary>
    public GameObject			TroopMenuPrefabs;
    /// <summary>
    /// Container prefab whose children are found by name (FriendListGroup, FriendListLine,
    /// FriendRequestSendLine, HonorSentEvent and the rest) and instantiated. Every group spawner
    /// depends on those child names existing.
    /// </summary>
    public GameObject			FriendsMenuPrefabs;
	/// <summary>
	/// These dialog prefabs are spawned with OnDialogButton as their handler. Only the ids
	/// Dialog_CannotRemoveFriendInTime and Dialog_ConfirmRemoveFriend get explicit handling there.
	/// </summary>
	public GameObject			Dialog_ConfirmRemoveFriendPrefab;
	public GameObject			Dialog_CannotRemoveFriendInTimePrefab;
    public GameObject           Dialog_AlertUserFriendsAreFullPrefab;
    public GameObject           Dialog_AlertFriendFriendsAreFullPrefab;
	/// <summary>
	/// Passed to FB.FeedShare. FeedLink and FeedPicture go through new Uri first, so an empty or
	/// malformed value throws inside FacebookNewsFeed, and OnFacebookNewsFeedButton catches it.
	/// </summary>
	public string				FeedLink = string.Empty;
	public string				FeedLinkName = string.Empty;
	public string				FeedPicture = string.Empty;
	public string				FeedLinkCaption = string.Empty;
	public string				FeedLinkDescription = string.Empty;
	/// <summary>
	/// Keys resolved through MultiLanguage.ToText. LastLoginDateFormatText is also used as a
	/// string.Format pattern whose {0} receives the whole number of days since last login.
	/// </summary>
	public string				SearchingFriendGuideText = string.Empty;
	public string				TodayLoginText = string.Empty;
	public string				LastLoginDateFormatText = string.Empty;
	/// <summary>
	/// Vertical gap between spawned lines. Line n moves down by n times this value, and the scroll
	/// size is the absolute value of count times interval, so 5 lines at 0.5 give a size of 2.5.
	/// </summary>
	public float				FriendLineInterval = 0.0f;
    
	/// <summary>
	/// At most one instance of each list group exists at a time. Each spawner destroys the previous
	/// one before instantiating, and SetFocusingTabButton destroys all five before rebuilding the
	/// focused tab.
	/// </summary>
	private GameObject			            FriendListGroupObject = null;
	private GameObject			            FriendFacebookGroupObject = null;
	private GameObject		            	FriendRequestSendGroupObject = null;
	private GameObject			            FriendRequestCancelGroupObject = null;
	private GameObject			            FriendAcceptGroupObject = null;
	/// <summary>
	/// Set by FbNewsFeedCallback to a short text describing the share outcome.
	/// </summary>
	private string							FacebookCallBackResponse = null;
	/// <summary>
	/// FocusingTabName is the tab currently drawn and drives input, per-frame refresh and spawning.
	/// RequestedFocusingTabName is the tab whose data was last asked for, and response handlers
	/// redraw to it.
	/// </summary>
	private string							FocusingTabName = string.Empty;
	private string							RequestedFocusingTabName = string.Empty;
	private TouchScroller					TouchScroller_FriendList = null;
	private TouchScroller					TouchScroller_FriendFacebook = null;
	private TouchScroller					TouchScroller_FriendRequestCancel = null;
	private TouchScroller					TouchScroller_FriendRequestSend = null;
	private TouchScroller					TouchScroller_FriendAccept = null;
	/// <summary>
	/// Non-null only while the search keyboard is open. UpdateKeyboardInput clears it on cancel or
	/// done.
	/// </summary>
	private TouchScreenKeyboard 			SearchingFriendKeyboard = null;
    /// <summary>
    /// Written by the static search response handler through the packet's owner object. While
    /// non-null, OnFriendRequestSendButton only accepts a request to this user's id; a successful
    /// add clears it.
    /// </summary>
    private AttackOnFriends.FriendInfo      SearchedFriendInfo = null;
	private string							SearchingFriendUserName = string.Empty;
	/// <summary>
	/// The newsfeed dialog is polled in Update. The posting object keeps the dialog open until
	/// FbNewsFeedCallback destroys it, and the success flag carries the callback result to
	/// OnCompletedFacebookNewfeedHttpEventDialog.
	/// </summary>
	private HttpEventDialog					FacebookNewsfeedHttpEventDialog = null;
	private GameObject						FacebookNewsfeedHttpEventPostingObject = null;
	private bool							FacebookNewsfeedIsSucceeded = false;
    
    
    /// <summary>
    /// Scrollers are looked up before any group is spawned, because every spawner ends in
    /// RefreshTouchScrollerComponent. The friend list is first drawn from whatever is cached, and
    /// RequestFriends then polls and redraws it when the data arrives.
    /// </summary>
    public override void    Start()
    {
        base.Start();

		// Shows the typed text in the touch keyboard's input field, used by the friend-name
		// search.
		TouchScreenKeyboard.hideInput = false;
				
		GameInfo.RefreshLocalUserDataOnEnter();

		// Expects all five tab-body paths to exist; a missing one leaves a null Transform whose
		// gameObject access throws.
		InitTouchScrollers();
        SpawnSubMenuTopBar();
        InitLoggedInFacebook();
        
        // The visible tab and the requested tab are both set to the friend list so that the
        // RequestFriends completion redraws the same tab.
        SetFocusingTabButton("FriendListTab");
        RequestedFocusingTabName = "FriendListTab";
        RequestFriends();

		// The accept-tab badge reflects MainMenu.HasNewRequestedFriends; SetFocusingTabButton
		// recomputes it on every redraw.
		SetNewRequestedFriendIcon (MainMenu.HasNewRequestedFriends ());
	}
	
	/// <summary>
	/// Fetches the TouchScroller on each tab body. The request tab has two scrollers, one for
	/// pending outgoing requests and one for the send/recommend list.
	/// </summary>
	private void			InitTouchScrollers()
	{
		Transform tsTransform1				= transform.Find("TabMenuBodies/FriendListTab");
		Transform tsTransform_FriendFacebook = transform.Find("TabMenuBodies/FriendFacebookTab");
		Transform tsTransform2				= transform.Find("TabMenuBodies/FriendRequestTab/TouchScroller_FriendRequestCancel");
		Transform tsTransform_FriendRequestSend = transform.Find ("TabMenuBodies/FriendRequestTab/TouchScroller_FriendRequestSend");
		Transform tsTransform_FriendAccept  = transform.Find("TabMenuBodies/FriendAcceptTab");

		TouchScroller_FriendList			= tsTransform1.gameObject.GetComponent<TouchScroller>();
		TouchScroller_FriendFacebook		= tsTransform_FriendFacebook.gameObject.GetComponent<TouchScroller>();
		TouchScroller_FriendRequestCancel	= tsTransform2.gameObject.GetComponent<TouchScroller>();
		TouchScroller_FriendRequestSend     = tsTransform_FriendRequestSend.gameObject.GetComponent<TouchScroller>();
		TouchScroller_FriendAccept			= tsTransform_FriendAccept.gameObject.GetComponent<TouchScroller>();
	}
	
	/// <summary>
	/// Does not switch the visible tab itself. It records the wanted tab and starts that tab's
	/// poll, and the poll's completion delegate calls SetFocusingTabButton. A name outside the four
	/// cases only changes RequestedFocusingTabName.
	/// </summary>
	private void			ChangeFocusingTabButton(string tabName)
	{
		RequestedFocusingTabName = tabName;

		switch (tabName)
		{
		case "FriendListTab":				RequestFriends();				break;				
		case "FriendFacebookTab":			RequestFacebookFriends();		break;
		case "FriendRequestTab":			RequestFriendRequestTab();		break;
		case "FriendAcceptTab":				RequestFriendAcceptTab();		break;
		}		
	}
	
	/// <summary>
	/// Central redraw: set the focused tab, mark its tab button, enable the matching GUI regions,
	/// destroy all list groups, activate only the matching body, refresh the new-request badge,
	/// then spawn the focused tab's groups. Response handlers call it to rebuild after editing
	/// cached data.
	/// </summary>
	private void			SetFocusingTabButton(string tabName)
	{
		FocusingTabName = tabName;
		
		Transform mainMenuButtonsTransform = transform.Find("TabMenu/TabButtons");
		if (mainMenuButtonsTransform == null)
			return;
		
		foreach (Transform childTransform in mainMenuButtonsTransform)
		{
			GuiButton guiButton = childTransform.gameObject.GetComponent<GuiButton>();
			if (guiButton == null)
				continue;

			// Radio-style behaviour: only the child whose GameObject name equals tabName is
			// switched on, so tab buttons must be named exactly like the tab bodies.
			guiButton.SetSwitchedState(guiButton.gameObject.name == tabName);
		}

		// The friend-button region serves both the list and accept tabs; each other region belongs
		// to one tab.
		GuiRegionManager.ActiveRegion("FriendRequestCancelButton", (tabName == "FriendRequestTab"));
		GuiRegionManager.ActiveRegion("FriendRequestSendButton", (tabName == "FriendRequestTab"));
		GuiRegionManager.ActiveRegion("FriendButton", (tabName == "FriendListTab" || tabName == "FriendAcceptTab"));				
		GuiRegionManager.ActiveRegion("FriendFacebookButton", (tabName == "FriendFacebookTab"));		
		
		// All groups are destroyed whichever tab is focused, so a group from the previously shown
		// tab never survives a switch. Destroy takes effect at the end of the frame.
		if (FriendListGroupObject != null)					Destroy(FriendListGroupObject);
		if (FriendFacebookGroupObject != null)				Destroy(FriendFacebookGroupObject);
		if (FriendRequestSendGroupObject != null)			Destroy(FriendRequestSendGroupObject);
		if (FriendRequestCancelGroupObject != null)			Destroy(FriendRequestCancelGroupObject);
		if (FriendAcceptGroupObject != null)				Destroy(FriendAcceptGroupObject);

		Transform mainMenuBodiesTransform					= transform.Find("TabMenuBodies");
		if (mainMenuBodiesTransform == null)
			return;
		
		// Activates the body whose name equals tabName and deactivates every sibling.
		foreach (Transform childTransform in mainMenuBodiesTransform)
		{
			GameObjectActiveSetter.SetActive(childTransform, childTransform.gameObject.name == tabName);
		}

		SetNewRequestedFriendIcon (MainMenu.HasNewRequestedFriends ());

		SpawnFocusingGroupObject();
	}
	
	/// <summary>
	/// Maps the focused tab to its spawners. The request tab builds two groups: the pending
	/// outgoing requests and the recommended players below them.
	/// </summary>
	private void			SpawnFocusingGroupObject()
	{
		switch (FocusingTabName)
		{
		case "FriendListTab":
			SpawnFriendListGroup();
			break;
			
		case("FriendFacebookTab"):
			SpawnFriendFacebookGroup();
			break;
			
		case "FriendRequestTab":
			SpawnFriendRequestCancelGroup();
			SpawnRecommendedFriendGroup();
			break;
			
		case("FriendAcceptTab"):
			SpawnFriendAcceptGroup();
			break;
		}
	}
	
	/// <summary>
	/// Hands the freshly spawned group to the focused tab's scroller and routes its button presses
	/// to OnTouchScrollerButton. Every spawner calls this last, because each spawn replaces the
	/// group object the scroller was holding.
	/// </summary>
	private void			RefreshTouchScrollerComponent()
	{
		switch (FocusingTabName)
		{
		case "FriendListTab":
			if (TouchScroller_FriendList != null)
			{
				TouchScroller_FriendList.SetScrollingTouchButton(
					FriendListGroupObject);
				TouchScroller_FriendList.SetTouchScrollerButtonDelegate(
					new TouchScrollerButtonDelegate(OnTouchScrollerButton));
			}
			break;
		case "FriendFacebookTab":
			if (TouchScroller_FriendFacebook != null)
			{
				TouchScroller_FriendFacebook.SetScrollingTouchButton(
					FriendFacebookGroupObject);
				TouchScroller_FriendFacebook.SetTouchScrollerButtonDelegate(
					new TouchScrollerButtonDelegate(OnTouchScrollerButton));
			}
			break;
			
		// The request tab has two independent scrollers. Both are rebound whenever either of its
		// groups is respawned.
		case "FriendRequestTab":
			if(TouchScroller_FriendRequestCancel != null)
			{
				TouchScroller_FriendRequestCancel.SetScrollingTouchButton(
					FriendRequestCancelGroupObject);
				TouchScroller_FriendRequestCancel.SetTouchScrollerButtonDelegate(
					new TouchScrollerButtonDelegate(OnTouchScrollerButton));
			}
			
			if (TouchScroller_FriendRequestSend != null)
			{
				TouchScroller_FriendRequestSend.SetScrollingTouchButton(
					FriendRequestSendGroupObject);
				TouchScroller_FriendRequestSend.SetTouchScrollerButtonDelegate(
					new TouchScrollerButtonDelegate(OnTouchScrollerButton));
			}
			break;
			
		case "FriendAcceptTab":
			if (TouchScroller_FriendAccept != null)
			{
				TouchScroller_FriendAccept.SetScrollingTouchButton(
					FriendAcceptGroupObject);
				TouchScroller_FriendAccept.SetTouchScrollerButtonDelegate(
					new TouchScrollerButtonDelegate(OnTouchScrollerButton));
			}
			break;
		}
	}
	
    /// <summary>
    /// Shows the localized guide text while no name has been entered, and otherwise the name last
    /// typed on the keyboard.
    /// </summary>
    private void RefreshSearchingText()
    {
		if (SearchingFriendUserName == string.Empty)
		{
			TextMeshSetter.SetText( transform, "FriendAddPanel/SearchingUserNameText", 
				MultiLanguage.ToText(gameObject, SearchingFriendGuideText));
		}
		else
		{
			TextMeshSetter.SetText( transform, "FriendAddPanel/SearchingUserNameText", 
				SearchingFriendUserName);
		}
    }
    
    /// <summary>
    /// Input is checked first, then the newsfeed dialog completion, then the per-frame UI refresh,
    /// then the search keyboard.
    /// </summary>
    private void Update()
    {
		CheckUiInput();

		// FbNewsFeedCallback removes the manual posting object. Once the dialog reports completion
		// it is closed here exactly once, and the recorded success flag is passed on and reset for
		// the next share.
		if (FacebookNewsfeedHttpEventDialog != null && FacebookNewsfeedHttpEventDialog.IsCompleted())
		{
			FacebookNewsfeedHttpEventDialog.CloseEvent();
			FacebookNewsfeedHttpEventDialog = null;
			OnCompletedFacebookNewfeedHttpEventDialog(FacebookNewsfeedIsSucceeded);
			FacebookNewsfeedIsSucceeded = false;
		}
		
		RefreshRealtimeUi();
		UpdateKeyboardInput();
    }
	
	/// <summary>
	/// Runs every frame for the focused tab only. Profile pictures appear as soon as the picture
	/// cache has them, and honor buttons flip when their timers run out; the request and accept
	/// tabs have nothing to refresh.
	/// </summary>
	private void			RefreshRealtimeUi()
	{
		switch (FocusingTabName)
		{
		case "FriendListTab":
			AttackOnFriends attackOnFriends1 = AttackOnFriends.GetAttackOnFriends();
			List<AttackOnFriends.FriendInfo> friendsInfoList = attackOnFriends1.GetFriendsInfos();
			// An empty list is skipped, so a tab with no friends never walks its line group.
			if (0 < friendsInfoList.Count)
			{
				UpdateFriendFacebookImage(FriendListGroupObject, friendsInfoList);
				RefreshFriendRegenHonorInfo();
			}
			break;
		case "FriendFacebookTab":
			AttackOnFriends attackOnFriends2 = AttackOnFriends.GetAttackOnFriends();
			List<AttackOnFriends.FriendInfo> facebookFrinedsInfoList = attackOnFriends2.GetFacebookFrinedsInfoList();
			if (0 < facebookFrinedsInfoList.Count)
			{
				UpdateFriendFacebookImage(FriendFacebookGroupObject, facebookFrinedsInfoList);
			}
			// Facebook login state can change outside this menu, so the login and newsfeed
			// controls are re-evaluated every frame on this tab.
			UpdateFacebookButtons();
			break;
		case "FriendRequestTab":
			break;
		case "FriendAcceptTab":
			break;
		}
	}
	
	/// <summary>
	/// Polls the keyboard opened by OnFriendSearchButton, because the touch keyboard reports its
	/// result through flags rather than a callback.
	/// </summary>
	private void			UpdateKeyboardInput()
	{
        // Update Searching Friend Keybord Input //
        if (SearchingFriendKeyboard != null)
        {
            // Cancel drops the handle and leaves the previous search name and result in place.
            if (SearchingFriendKeyboard.wasCanceled == true)
            {
                SearchingFriendKeyboard = null;
                return;
            }
            else if (SearchingFriendKeyboard.done == true)
            {
				// Stores the typed name, shows it, and removes the previous search result line
				// before sending the new lookup, so a stale result is not shown while the request
				// is in flight.
				SearchingFriendUserName = SearchingFriendKeyboard.text;
				RefreshSearchingText();
				SearchingFriendKeyboard = null;

				if (FriendRequestSendGroupObject != null)
				{
					Destroy(FriendRequestSendGroupObject);
					FriendRequestSendGroupObject = null;
				}

				RequestMatchingFriend();
                return;
            }
        } // Update Searching Friend Keybord Input //
	}

    private void OnGUI ()
    {
    }
    
    /// <summary>
    /// Sends the name lookup with the menu's own GameObject as owner so that the static handler can
    /// find this component. It then queues a delegate packet that spawns the result line once the
    /// lookup has been processed.
    /// </summary>
    private void RequestMatchingFriend()
    {
        HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
        
        GameInfo gameInfo = GameInfo.GetGameInfo();
        if (gameInfo == null)
            return;

        JSONObject sendObject = new JSONObject();
        sendObject.AddField("user_id", GameInfo.GetMyUserId());
        sendObject.AddField("user_name", SearchingFriendUserName);
        HttpToGameServer.SendJsonPacketFromRoot("/friends/friend/represent/get/by/user_name",
            sendObject, friends_friend_represent_get_by_email_id_result, gameObject);
        HttpToGameServer.SendDelegatePacketFromRoot(OnCompletedSearchingFriend);
		// Attaches the most recently queued packet on the root chain to the dialog, so the dialog
		// stays up through the completion delegate as well.
		httpEventDialog.AddPostingObject(HttpToGameServer.GetRootHttpPacket().GetLastChildPacket().gameObject);
        return;
    }

    /// <summary>
    /// Runs after the lookup response on the packet chain. Nothing is spawned when the handler
    /// found no match.
    /// </summary>
    private void OnCompletedSearchingFriend(HttpPacket httpPacket)
    {
        if (SearchedFriendInfo != null)
        {
            SpawnSearchedFriendGruop();
        }
    }

    /// <summary>
    /// Static, so it reaches the menu through httpPacket.OwnerObject. The search result is stored
    /// on whichever FriendsMenu owns the packet.
    /// </summary>
    private static void friends_friend_represent_get_by_email_id_result(HttpPacket httpPacket)
    {
        WWW www = httpPacket.Www;
        string wwwString = www.text;

        JSONObject jsonObject = new JSONObject(wwwString);
        // A plain "none" body means no player matched. SearchedFriendInfo is cleared, and
        // no line is spawned for this search.
        if (wwwString =="none")
        {
            if (httpPacket.OwnerObject != null)
                httpPacket.OwnerObject.GetComponent<FriendsMenu>().SearchedFriendInfo = null;
            return;
        }

        // ReceiveFriendsRepresent parses the reply into a list. Only its first entry becomes the
        // search result, and an empty or null list clears it.
        AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendInfo> friendsRepresent = AttackOnFriends.ReceiveFriendsRepresent(jsonObject);

        // If the owner GameObject is gone, the parsed result is discarded.
        if (httpPacket.OwnerObject == null)
            return;
        FriendsMenu requestedFriendsMenu = httpPacket.OwnerObject.GetComponent<FriendsMenu>();

		if (friendsRepresent != null && 0 < friendsRepresent.Count)
			requestedFriendsMenu.SearchedFriendInfo		= friendsRepresent[0];
        else
            requestedFriendsMenu.SearchedFriendInfo		= null;
    }
	
	/// <summary>
	/// Sets the side menu from two inputs, SDK login and the shared event. Logged in: login text
	/// shown, newsfeed enabled, sharing cursor on only while the event runs. Logged out: login
	/// button enabled, newsfeed disabled, dimmed sharing cursor while the event runs.
	/// </summary>
	private void			UpdateFacebookButtons()
	{
		bool sharedEventOn = AttackOnFacebookItemsUpdator.IsSharedEventOn();

		string path = "TabMenuBodies/FriendFacebookTab/SideMenu/";
        if (FB.IsInitialized && FB.IsLoggedIn)
        {
            SetFacebookLoginButtonEnable(false);
			SetButtonEnable(path + "FacebookNewsFeedButton", true);
			GameObjectActiveSetter.SetActive(transform, path + "Facebook_Event_Cursor_Login", false);
			if (sharedEventOn)
			{
				GameObjectActiveSetter.SetActive(transform, path + "Facebook_Event_Cursor_Sharing", true);
				GameObjectActiveSetter.SetActive(transform, path + "Facebook_Event_Cursor_Sharing_Dimmed", false);
			}
			else
			{
				GameObjectActiveSetter.SetActive(transform, path + "Facebook_Event_Cursor_Sharing", false);
				GameObjectActiveSetter.SetActive(transform, path + "Facebook_Event_Cursor_Sharing_Dimmed", false);
			}
        }
        else
        {
            SetFacebookLoginButtonEnable(true);
			SetButtonEnable(path + "FacebookNewsFeedButton", false);

			UserData userData = GameInfo.GetMyUserData();
			// The login hint cursor shows only when the player's stored account has no
			// facebook_id, meaning the account was never linked.
			bool needLogin = string.IsNullOrEmpty(userData.DbFacebook.facebook_id);
			
			GameObjectActiveSetter.SetActive(transform, path + "Facebook_Event_Cursor_Login", needLogin);
			if (sharedEventOn)
			{
				GameObjectActiveSetter.SetActive(transform, path + "Facebook_Event_Cursor_Sharing", false);
				GameObjectActiveSetter.SetActive(transform, path + "Facebook_Event_Cursor_Sharing_Dimmed", true);
			}
			else
			{
				GameObjectActiveSetter.SetActive(transform, path + "Facebook_Event_Cursor_Sharing", false);
				GameObjectActiveSetter.SetActive(transform, path + "Facebook_Event_Cursor_Sharing_Dimmed", false);
			}
        }
	}
	
	/// <summary>
	/// Swaps the login button for a "logged in" label. The activeSelf checks avoid calling
	/// SetActive when the object is already in the wanted state, since this runs every frame.
	/// </summary>
	private void SetFacebookLoginButtonEnable(bool enableButton)
	{
		Transform loginButtonTransform = transform.Find("TabMenuBodies/FriendFacebookTab/SideMenu/FacebookLoginButton");
		Transform loginTextTransform = transform.Find("TabMenuBodies/FriendFacebookTab/SideMenu/FacebookLoginText");

		if (enableButton)
		{
			if (loginButtonTransform != null)
			{
				if (loginButtonTransform.gameObject.activeSelf == false)
					loginButtonTransform.gameObject.SetActive(true);

				GuiButton loginButton = loginButtonTransform.gameObject.GetComponent<GuiButton>();
				if (loginButton != null)
				{
					loginButton.SetButtonEnable(true);
				}
			}

			if (loginTextTransform != null && loginTextTransform.gameObject.activeSelf == true)
			{
				loginTextTransform.gameObject.SetActive(false);
			}
		}
		else
		{
			if (loginButtonTransform != null && loginButtonTransform.gameObject.activeSelf == true)
			{
				loginButtonTransform.gameObject.SetActive(false);
			}
			
			if (loginTextTransform != null)
			{
				if (loginTextTransform.gameObject.activeSelf == false)
					loginTextTransform.gameObject.SetActive(true);

				TextMeshStringCopyer textMeshCopyer = loginTextTransform.gameObject.GetComponent<TextMeshStringCopyer>();
				if (textMeshCopyer != null)
				{
					textMeshCopyer.SetText("logged in");
				}
			}
		}
	}
	
	/// <summary>
	/// Enables or disables a GuiButton by path under this menu. A missing object or component is
	/// silently ignored.
	/// </summary>
	private void SetButtonEnable(string buttonPath, bool enableButton)
	{
		Transform buttonTransform = transform.Find(buttonPath);
		if (buttonTransform != null)
		{
			GuiButton button = buttonTransform.gameObject.GetComponent<GuiButton>();
			if (button != null)
			{
				button.SetButtonEnable(enableButton);
			}
		}
	}
	
	/// <summary>
	/// Renderer sorting is done after all Update work so it sees this frame's newly spawned lines
	/// and icons.
	/// </summary>
	private void LateUpdate()
	{
        // Sort all particle systems and tk2Ds of LevelManager
        LevelManager.SortAllRenderers();
	}
	
	/// <summary>
	/// Top-level menu buttons take priority. When GuiManager reports a hit on the MenuButton layer,
	/// the scrollers get no input this frame, so a press cannot trigger both.
	/// </summary>
	private bool CheckUiInput()
	{
		// Check Gui Input First //
		bool buttonHit = GuiManager.CheckGuiInput("MenuButton", OnButton);
        if (buttonHit == true)
            return buttonHit;

		switch (FocusingTabName)
		{
		case "FriendListTab":
			if (TouchScroller_FriendList != null)
			{
				TouchScroller_FriendList.CheckUiInput();
			}
			break;
		case "FriendFacebookTab":
			if (TouchScroller_FriendFacebook != null)
			{
				TouchScroller_FriendFacebook.CheckUiInput();
			}
			break;
		case "FriendRequestTab":
			if(TouchScroller_FriendRequestCancel != null)
			{
				TouchScroller_FriendRequestCancel.CheckUiInput();
			}
			if (TouchScroller_FriendRequestSend != null)
			{
				TouchScroller_FriendRequestSend.CheckUiInput();
			}
			break;
		case "FriendAcceptTab":
			if (TouchScroller_FriendAccept != null)
			{			
				TouchScroller_FriendAccept.CheckUiInput();
			}
			break;
		}
        
		return false;
	}
		
	/// <summary>
	/// Acts only on release, so a press that is dragged off never fires an action.
	/// </summary>
	public void			OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
	{
		if (buttonDown == false)
			OnButtonUp(guiButton);
	}
	
	/// <summary>
	/// Dispatches by ButtonId. Tab buttons start a poll, line buttons act on the user id stored in
	/// the button's UserExtendId, and unknown ids fall through to the base menu.
	/// </summary>
	public void			OnButtonUp(GuiButton button)
	{
        switch (button.ButtonId)
        {
        // Left Menu Buttons in the Friends Menu //
        case "FriendListTabButton": 				OnFriendListTabButton(); break;
        case "FriendFacebookTabButton": 			OnFriendFacebookTabButton(); break;
        case "FriendRequestTabButton": 				OnFriendRequestTabButton(); break;
        case "FriendAcceptTabButton": 				OnFriendAcceptTabButton(); break;

        // Friends Menu Buttons
		case "HonorSendButton":						OnHonorSendButton(button);	break;
		case "HonorReceiveButton":					OnHonorReceiveButton(button);		break;
		case "FriendVisitButton":					OnFriendVisitButton(button);		break;
		case "FriendRemoveButton":					OnFriendRemoveButton(button);		break;
        case "FriendRequestSendButton": 			OnFriendRequestSendButton (button); break;
        case "FriendRequestCancelButton": 			OnFriendRequestCancelButton(button); break;
		case "FriendSearchButton":					OnFriendSearchButton();			break;
		case "FriendAcceptButton":					OnFriendAcceptButton(button);		break;
		case "FriendRejectButton":					OnFriendRejectButton(button);		break;
		case "FacebookFriendRequestCancelButton":	OnFacebookFriendRequestCancelButton(button);		break;
		case "FacebookFriendRequestSendButton":		OnFacebookFriendRequestSendButton(button);			break;
		case "FacebookNewsFeedButton":				OnFacebookNewsFeedButton(button);					break;
		case "FacebookLoginButton":					OnFacebookLoginButton(button);						break;
		
		default:						base.OnButtonUp(button);			break;
		}
	}
	
	private void				OnFriendListTabButton()
	{
		ChangeFocusingTabButton("FriendListTab");
	}
	
	private void				OnFriendFacebookTabButton()
	{
		ChangeFocusingTabButton("FriendFacebookTab");
	}
	
	private void				OnFriendRequestTabButton()
	{
		ChangeFocusingTabButton("FriendRequestTab");
	}
	
	private void				OnFriendAcceptTabButton()
	{
		ChangeFocusingTabButton("FriendAcceptTab");
	}

    /// <summary>
    /// Cancels a request the player sent. The id comes from UserExtendId, written at spawn, and is
    /// matched against to_id because outgoing requests point at the other user. An unparsable id
    /// only logs.
    /// </summary>
    private void				OnFriendRequestCancelButton(GuiButton button)
    {
        // Get Cancel Target ID
		ulong friendUserId = 0L;
		bool valid = ulong.TryParse(button.UserExtendId, out friendUserId);
		if (valid == false)
		{
			CDebug.Log("error to parse user id");
			return;
		}
		
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendshipInfo> friendshipsInfoList = attackOnFriends.GetFriendshipsInfoList();
		// A request missing from the cache sends nothing.
		AttackOnFriends.FriendshipInfo cancelFriendshipInfo = friendshipsInfoList.Find(x=>x.Friendship.to_id == friendUserId);
		if (cancelFriendshipInfo == null)
			return;

		JSONObject sendObject = new JSONObject();
		sendObject.AddField("user_id", GameInfo.GetMyUserId());
		sendObject.AddField("friendship_id", cancelFriendshipInfo.Friendship.friendship_id);
		
		// The server is sent the friendship_id, not the user id. The reply names the removed
		// friendship, so the handler needs no parameter.
		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot(
			"/friendship_requests/cancel", sendObject, on_recv_friendship_requests_cancel);
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
    }

    /// <summary>
    /// Removes the friendship named by removed_friendship_id from the cache and redraws. A missing
    /// or zero id, or an id no longer cached, leaves the screen unchanged.
    /// </summary>
    private void on_recv_friendship_requests_cancel(HttpPacket httpPacket)
    {
        CDebug.Log(httpPacket.Www.text);
        JSONObject jsonObject = new JSONObject(httpPacket.Www.text);
        if (jsonObject == null)
            return;
		
		ulong removedFriendshipId = 0;
		jsonObject.GetField(ref removedFriendshipId, "removed_friendship_id", 0L);
		if (removedFriendshipId == 0)
			return;

		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendshipInfo> friendshipsInfoList = attackOnFriends.GetFriendshipsInfoList();
		int removeIndex = friendshipsInfoList.FindIndex( x=>x.Friendship.friendship_id == removedFriendshipId);
		if (removeIndex == -1)
			return;
		
		friendshipsInfoList.RemoveAt(removeIndex);

		SetFocusingTabButton(RequestedFocusingTabName);
    }

	/// <summary>
	/// Removing a friend asks for confirmation first. The pressed line button is stored on the
	/// dialog so OnDialogButton can read the friend id from it after OK.
	/// </summary>
	private void			OnFriendRemoveButton(GuiButton button)
	{
		DialogBase dialog = DialogBase.SpawnDialog(Dialog_ConfirmRemoveFriendPrefab, OnDialogButton, gameObject);
		if (dialog != null)
			dialog.SetCallerButton(button);
	}
	
	/// <summary>
	/// Sends the removal with the friend's user id boxed as ParamObject;
	/// on_recv_friends_couple_remove casts it back to ulong.
	/// </summary>
	private void			RemoveFriend(GuiButton callerButton)
	{
		ulong friendUserId = 0L;
		bool valid = ulong.TryParse(callerButton.UserExtendId, out friendUserId);
		if (valid == false)
		{
			CDebug.Log("error to parse user id");
			return;
		}
		
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();

		JSONObject sendObject = new JSONObject();
		sendObject.AddField("user_id", GameInfo.GetMyUserId());
		sendObject.AddField("friend_id", friendUserId);
		
		HttpPacket httpPacket =  HttpToGameServer.SendJsonPacketFromRoot(
			"/friends/couple/remove", sendObject, on_recv_friends_couple_remove, null, friendUserId);
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
	}
	
	/// <summary>
	/// Three outcomes. "not_a_time" shows the cannot-remove dialog. Any result other than "ok" is
	/// ignored. "ok" drops the friend from the cached list and redraws.
	/// </summary>
	private void on_recv_friends_couple_remove(HttpPacket httpPacket)
	{
		JSONObject jsonObject = new JSONObject(httpPacket.Www.text);

		string resultString = string.Empty;
		jsonObject.GetField(ref resultString, "result", string.Empty);
		if (resultString == "not_a_time")
		{
			DialogBase.SpawnDialog(
				Dialog_CannotRemoveFriendInTimePrefab, OnDialogButton, gameObject);
			return;
		}
		else if (resultString != "ok")
		{
			return;
		}
		
		// Unboxing requires ParamObject to hold a ulong, which RemoveFriend always supplies.
		ulong friendUserId = (ulong)httpPacket.ParamObject;
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendInfo> friendsInfos = attackOnFriends.GetFriendsInfos();
		int removeIndex = friendsInfos.FindIndex( x=>x.user_id == friendUserId);
		if (removeIndex == -1)
			return;

		friendsInfos.RemoveAt(removeIndex);

		SetFocusingTabButton(RequestedFocusingTabName);
	}

	/// <summary>
	/// Accepts an incoming request. The friendship is matched by from_id, because incoming requests
	/// originate from the other user. The friendship id rides along as ParamObject so the handler
	/// can find the same entry.
	/// </summary>
	private void			OnFriendAcceptButton(GuiButton button)
	{
		ulong friendUserId = 0L;
		bool valid = ulong.TryParse(button.UserExtendId, out friendUserId);
		if (valid == false)
		{
			CDebug.Log("error to parse user id");
			return;
		}
		
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        List<AttackOnFriends.FriendshipInfo> friendshipsInfoList = attackOnFriends.GetFriendshipsInfoList();
        AttackOnFriends.FriendshipInfo acceptFriendshipInfo = friendshipsInfoList.Find(
            x=>x.Friendship.from_id == friendUserId);
        if (acceptFriendshipInfo == null)
            return;
		
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		
		JSONObject sendObject = new JSONObject();
		sendObject.AddField("user_id", GameInfo.GetMyUserId());
		sendObject.AddField("friendship_id", acceptFriendshipInfo.Friendship.friendship_id);
		sendObject.AddField("from_id", acceptFriendshipInfo.Friendship.from_id);
		
		HttpPacket httpPacket =  HttpToGameServer.SendJsonPacketFromRoot(
			"/friendship_requests/one/accept", sendObject, on_recv_friendship_requests_one_accept, null, 
			acceptFriendshipInfo.Friendship.friendship_id);
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
	}
	
    /// <summary>
    /// Handles the accept reply. If the friendship is no longer cached, it returns before any
    /// result is looked at, so the full-list dialogs are not shown in that case.
    /// </summary>
    private void on_recv_friendship_requests_one_accept(HttpPacket httpPacket)
    {
		CDebug.Log(httpPacket.Www.text);
		JSONObject jsonObject = new JSONObject(httpPacket.Www.text);
		if (jsonObject == null)
			return;
		
		string resultString = string.Empty;
		jsonObject.GetField(ref resultString, "result", string.Empty);
		
		ulong friendshipId = (ulong)httpPacket.ParamObject;
		
        AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        List<AttackOnFriends.FriendshipInfo> friendshipsInfoList = attackOnFriends.GetFriendshipsInfoList();
		int targetFriendshipIndex = friendshipsInfoList.FindIndex( x=>x.Friendship.friendship_id == friendshipId);
		if (targetFriendshipIndex == -1)
			return;
		
		// "cancel" means the request is no longer valid on the server, so it is simply dropped.
		if (resultString == "cancel")
		{
			friendshipsInfoList.RemoveAt(targetFriendshipIndex);
		}
		else if (resultString == "ok")
		{
            List<AttackOnFriends.FriendInfo> friendsInfos = attackOnFriends.GetFriendsInfos();
            AttackOnFriends.FriendInfo friendInfo = friendshipsInfoList[targetFriendshipIndex].Friend.Duplicate();
			friendInfo.honor_sent_time = 0;
			friendInfo.honor_received = false;
            friendsInfos.Add(friendshipsInfoList[targetFriendshipIndex].Friend);
			friendshipsInfoList.RemoveAt(targetFriendshipIndex);
		}
		else if (resultString == "user_friends_full")
		{
			DialogBase.SpawnDialog(
				Dialog_AlertUserFriendsAreFullPrefab, OnDialogButton, gameObject);
		}
		else if (resultString == "friend_friends_full")
		{
			DialogBase.SpawnDialog(
				Dialog_AlertFriendFriendsAreFullPrefab, OnDialogButton, gameObject);
		}
    
        // The requested-friends count is recomputed and the tab redrawn for every reply that
        // reaches this point, including the full-list cases.
        attackOnFriends.RefreshRequestedFriendsCountByOldList();
        SetFocusingTabButton(RequestedFocusingTabName);
    }
	
	/// <summary>
	/// Mirror of accept. The incoming request is found by from_id, and its friendship_id is sent
	/// and carried as ParamObject.
	/// </summary>
	private void			OnFriendRejectButton(GuiButton button)
	{
		ulong friendUserId = 0L;
		bool valid = ulong.TryParse(button.UserExtendId, out friendUserId);
		if (valid == false)
		{
			CDebug.Log("error to parse user id");
			return;
		}
		
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendshipInfo> friendshipsInfoList = attackOnFriends.GetFriendshipsInfoList();
		AttackOnFriends.FriendshipInfo rejectingFriendshipInfo = friendshipsInfoList.Find(x=>x.Friendship.from_id == friendUserId);
		if (rejectingFriendshipInfo == null)
			return;
		
		JSONObject sendObject = new JSONObject();
		sendObject.AddField("user_id", GameInfo.GetMyUserId());
		sendObject.AddField("friendship_id", rejectingFriendshipInfo.Friendship.friendship_id);
		sendObject.AddField("from_id", rejectingFriendshipInfo.Friendship.from_id);
		
		HttpPacket httpPacket =  HttpToGameServer.SendJsonPacketFromRoot(
			"/friendship_requests/one/reject", sendObject, on_recv_friendship_requests_one_reject, null, 
            rejectingFriendshipInfo.Friendship.friendship_id);
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
	}
	
	/// <summary>
	/// Only "cancel" and "ok" remove the pending entry; any other result leaves it cached and the
	/// screen unchanged.
	/// </summary>
	private void on_recv_friendship_requests_one_reject(HttpPacket httpPacket)
    {
		CDebug.Log(httpPacket.Www.text);
		JSONObject jsonObject = new JSONObject(httpPacket.Www.text);
		if (jsonObject == null)
			return;
		
		string resultString = string.Empty;
		jsonObject.GetField(ref resultString, "result", string.Empty);
		if (resultString != "cancel" && resultString != "ok")
			return;

		ulong friendshipId = (ulong)httpPacket.ParamObject;
		
        AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendshipInfo> friendshipsInfoList = attackOnFriends.GetFriendshipsInfoList();
		int targetFriendshipIndex = friendshipsInfoList.FindIndex( x=>x.Friendship.friendship_id == friendshipId);
		if (targetFriendshipIndex == -1)
			return;

		friendshipsInfoList.RemoveAt(targetFriendshipIndex);
		
		attackOnFriends.RefreshRequestedFriendsCountByOldList();
		SetFocusingTabButton(RequestedFocusingTabName);
	}

    /// <summary>
    /// Sends a request from the request tab. While a search result exists, only that user id is
    /// accepted; otherwise the target must be in the recommended list. The found FriendInfo travels
    /// as ParamObject so the reply can build the pending entry.
    /// </summary>
    private void				OnFriendRequestSendButton(GuiButton button)
    {
        ulong toId = 0L;
        bool valid = ulong.TryParse(button.UserExtendId, out toId);
        if (valid == false)
        {
            CDebug.Log("error to parse user id");
            return;
        }

        AttackOnFriends.FriendInfo sendingTargetFriendInfo = null;
        if (SearchedFriendInfo != null)
        {
            if (SearchedFriendInfo.user_id != toId)
                return;

            sendingTargetFriendInfo = SearchedFriendInfo;
        }

        else
        {
            AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
            List<AttackOnFriends.FriendInfo> recommendedFriendsInfoList = attackOnFriends.GetRecommendedFriendsInfoList();
            sendingTargetFriendInfo = recommendedFriendsInfoList.Find(x=>x.user_id == toId);
        }

        if (sendingTargetFriendInfo == null)
            return;
        
        HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
        JSONObject sendObject = new JSONObject();
        sendObject.AddField("user_id", GameInfo.GetMyUserId());
        sendObject.AddField("to_id", toId);
        HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot(
            "/friendship_requests/add", sendObject, on_recv_friendship_requests_add, null, sendingTargetFriendInfo);
        httpEventDialog.AddPostingObject(httpPacket.gameObject);
    }

    /// <summary>
    /// Builds the pending entry locally from the player to the target, using the new_friendship_id
    /// from the reply (0 if the field is absent). Then it clears the search result and redraws.
    /// </summary>
    private void on_recv_friendship_requests_add(HttpPacket httpPacket)
    {
		CDebug.Log(httpPacket.Www.text);
		JSONObject jsonObject = new JSONObject(httpPacket.Www.text);
		if (jsonObject == null)
			return;
		
		ulong newFriendShipId = 0;
		jsonObject.GetField(ref newFriendShipId, "new_friendship_id", 0L);
		
		GameInfo gameInfo = GameInfo.GetGameInfo();
		AttackOnFriends.FriendInfo friendInfo = (AttackOnFriends.FriendInfo)httpPacket.ParamObject;
		
		AttackOnFriends.FriendshipInfo newFriendship = new AttackOnFriends.FriendshipInfo();
		newFriendship.Friendship = new DbFriendshipRequest();
		newFriendship.Friendship.friendship_id = newFriendShipId;
		newFriendship.Friendship.from_id = GameInfo.GetMyUserId();
		newFriendship.Friendship.to_id = friendInfo.user_id;
        newFriendship.Friend = friendInfo.Duplicate();
		
        // Clearing the search result makes later send presses validate against the recommended
        // list again.
        if (SearchedFriendInfo != null)
            SearchedFriendInfo = null;

		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendshipInfo> friendshipsInfoList = attackOnFriends.GetFriendshipsInfoList();
		friendshipsInfoList.Add(newFriendship);

		SetFocusingTabButton(RequestedFocusingTabName);
	}

	/// <summary>
	/// Opens the keyboard pre-filled with the last searched name. The EmailAddress layout only
	/// chooses the key layout, and the text is still sent as user_name.
	/// </summary>
	private void			OnFriendSearchButton()
	{
		SearchingFriendKeyboard = TouchScreenKeyboard.Open(SearchingFriendUserName,
			TouchScreenKeyboardType.EmailAddress);
	}
	
	/// <summary>
	/// Shares the regular cancel path, so the reply is handled by
	/// on_recv_friendship_requests_cancel.
	/// </summary>
	private void OnFacebookFriendRequestCancelButton(GuiButton button)
	{
		OnFriendRequestCancelButton(button);
	}
	
	/// <summary>
	/// Same removal logic as the regular cancel handler: drop the friendship named by
	/// removed_friendship_id, then redraw.
	/// </summary>
	private void on_recv_friendship_requests_cancel_from_facebook(HttpPacket httpPacket)
    {
        CDebug.Log(httpPacket.Www.text);
        JSONObject jsonObject = new JSONObject(httpPacket.Www.text);
        if (jsonObject == null)
            return;
		
		ulong removedFriendshipId = 0;
		jsonObject.GetField(ref removedFriendshipId, "removed_friendship_id", 0L);
		if (removedFriendshipId == 0)
			return;

		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendshipInfo> friendshipsInfoList = attackOnFriends.GetFriendshipsInfoList();
		int removeIndex = friendshipsInfoList.FindIndex( x=>x.Friendship.friendship_id == removedFriendshipId);
		if (removeIndex == -1)
			return;
		
		friendshipsInfoList.RemoveAt(removeIndex);

		SetFocusingTabButton(RequestedFocusingTabName);
    }
	
	/// <summary>
	/// Unlike the request-tab send, this does no local target check. The raw user id is carried as
	/// ParamObject and resolved against the Facebook friend list when the reply arrives.
	/// </summary>
	private void OnFacebookFriendRequestSendButton(GuiButton button)
    {
        ulong toId = 0L;
        bool valid = ulong.TryParse(button.UserExtendId, out toId);
        if (valid == false)
        {
            CDebug.Log("error to parse user id");
            return;
        }

        HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
        
        JSONObject sendObject = new JSONObject();
        sendObject.AddField("user_id", GameInfo.GetMyUserId());
        sendObject.AddField("to_id", toId);

        HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot(
            "/friendship_requests/add", sendObject, on_recv_friendship_requests_add_from_facebook, null, toId);
        httpEventDialog.AddPostingObject(httpPacket.gameObject);
    }
	
	/// <summary>
	/// Expects toId to still be in the cached Facebook friend list, since that entry is duplicated
	/// into the new pending request. The line's button then flips from send to cancel on redraw.
	/// </summary>
	private void on_recv_friendship_requests_add_from_facebook(HttpPacket httpPacket)
    {
		CDebug.Log(httpPacket.Www.text);
		JSONObject jsonObject = new JSONObject(httpPacket.Www.text);
		if (jsonObject == null)
			return;
		
		ulong newFriendShipId = 0L;
		jsonObject.GetField(ref newFriendShipId, "new_friendship_id", 0L);
		
		GameInfo gameInfo = GameInfo.GetGameInfo();
		
        ulong toId = (ulong)httpPacket.ParamObject;
        AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        List<AttackOnFriends.FriendInfo> facebookFrinedsInfoList = attackOnFriends.GetFacebookFrinedsInfoList();
        AttackOnFriends.FriendInfo addFriendFriendInfo = facebookFrinedsInfoList.Find( x=> x.user_id == toId);

		AttackOnFriends.FriendshipInfo newFriendship = new AttackOnFriends.FriendshipInfo();
		newFriendship.Friendship = new DbFriendshipRequest();
		newFriendship.Friendship.friendship_id = newFriendShipId;
		newFriendship.Friendship.from_id = GameInfo.GetMyUserId();
		newFriendship.Friendship.to_id = (ulong)httpPacket.ParamObject;
        newFriendship.Friend = addFriendFriendInfo.Duplicate();
		
		List<AttackOnFriends.FriendshipInfo> friendshipsInfoList = attackOnFriends.GetFriendshipsInfoList();
		friendshipsInfoList.Add(newFriendship);

		SetFocusingTabButton(RequestedFocusingTabName);
	}
	
	/// <summary>
	/// Queues the friendship poll and the recommended-friends poll on the root chain, then one
	/// delegate that redraws once both have run. The dialog is attached to that last packet.
	/// </summary>
	private void			RequestFriendRequestTab()
	{
        AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        if (attackOnFriends == null)
			return;
		
		HttpPacket rootHttpPacket = HttpToGameServer.GetRootHttpPacket();
        attackOnFriends.PollingFriendshipInfo(rootHttpPacket);
        attackOnFriends.PollingRecommendedFriendsInfo(rootHttpPacket);
        
		rootHttpPacket.SendDelegatePacket(OnCompletedRequestFriendRequestTab);

		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		HttpPacket lastHttpPacket = rootHttpPacket.GetLastChildPacket();
		httpEventDialog.AddPostingObject(lastHttpPacket.gameObject);
	}
	
	private void			OnCompletedRequestFriendRequestTab(HttpPacket httpPacket)
	{
		SetFocusingTabButton(RequestedFocusingTabName);
	}
	
	/// <summary>
	/// Only the friendship list feeds the accept tab. When polling returns no packet, the redraw
	/// runs at once instead of waiting on the chain.
	/// </summary>
	private void			RequestFriendAcceptTab()
	{
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        if (attackOnFriends == null)
            return;

		HttpPacket rootHttpPacket = HttpToGameServer.GetRootHttpPacket();
		HttpPacket completeHttpPacket = attackOnFriends.PollingFriendshipInfo(rootHttpPacket);
		
		if (completeHttpPacket != null)
		{
			HttpPacket completeDelegatePacket = rootHttpPacket.SendDelegatePacket(
				OnCompletedRequestFriendAcceptTab);
			HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
			httpEventDialog.AddPostingObject(completeDelegatePacket.gameObject);
		}
		else
		{
			OnCompletedRequestFriendAcceptTab (null);
		}
	}
	
	private void			OnCompletedRequestFriendAcceptTab(HttpPacket httpPacket)
	{
		SetFocusingTabButton(RequestedFocusingTabName);
	}

	/// <summary>
	/// Facebook lines need pending friendships to choose between send and cancel buttons, so both
	/// polls are queued. Only the Facebook poll's result decides whether to wait or redraw
	/// immediately.
	/// </summary>
	private void			RequestFacebookFriends()
	{
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        if (attackOnFriends == null)
            return;
		
		HttpPacket rootHttpPacket = HttpToGameServer.GetRootHttpPacket();
        attackOnFriends.PollingFriendshipInfo(rootHttpPacket);
		HttpPacket pollingHttpPacket = attackOnFriends.PollingFacebookFriendsInfo(rootHttpPacket);
		
		if (pollingHttpPacket != null)
		{
			HttpPacket completeHttpPacket = rootHttpPacket.SendDelegatePacket(
				OnCompletedRequestFacebookFriends);

			HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
			httpEventDialog.AddPostingObject(completeHttpPacket.gameObject);
		}
		else
		{
			OnCompletedRequestFacebookFriends(null);
		}
	}
	
	private void			OnCompletedRequestFacebookFriends(HttpPacket httpPacket)
	{
		SetFocusingTabButton(RequestedFocusingTabName);
	}

	
	/// <summary>
	/// When the poll returns no packet, the list is redrawn at once from the cache.
	/// </summary>
	private void			RequestFriends()
	{
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		if (attackOnFriends == null)
			return;
			
		HttpPacket rootHttpPacket = HttpToGameServer.GetRootHttpPacket();
		HttpPacket pollingHttpPacket = attackOnFriends.PollingFriendsInfo(rootHttpPacket);
		
		if (pollingHttpPacket != null)
		{
			HttpPacket completeHttpPacket = rootHttpPacket.SendDelegatePacket(
                OnCompletedRequestFriends);

			HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
			httpEventDialog.AddPostingObject(completeHttpPacket.gameObject);
		}
		else
		{
			OnCompletedRequestFriends(null);
		}
	}
	
	/// <summary>
	/// Redraws whichever tab was last requested, which may not be the friend list if the player
	/// switched tabs meanwhile.
	/// </summary>
	private void			OnCompletedRequestFriends(HttpPacket httpPacket)
	{
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		if (attackOnFriends == null)
			return;

		SetFocusingTabButton(RequestedFocusingTabName);
	}
    
    
	/// <summary>
	/// Reorders the list in place. Players seen within 604800 seconds (seven days) come first and
	/// the rest follow, each part sorted by character level, highest first. Example: A (level 10, 1
	/// day), B (level 30, 10 days), C (level 20, 2 days) gives C, A, B.
	/// </summary>
	private void			SortFriendInfoListAsLoginTime(
		List<AttackOnFriends.FriendInfo> friendsInfos)
	{
		// To sort, Seperate to NewList, OldList
		
		List<AttackOnFriends.FriendInfo> newList = 
			new List<AttackOnFriends.FriendInfo>();
		List<AttackOnFriends.FriendInfo> oldList = 
			new List<AttackOnFriends.FriendInfo>();
		
		for (int index = 0; index < friendsInfos.Count; index++)
		{
			float pastTime = ServerTimer.GetPastTime(friendsInfos[index].login_time);
			// A login exactly 604800 seconds ago still counts as recent; only strictly older
			// logins go to the second part.
			if (604800.0f < pastTime)
				oldList.Add(friendsInfos[index]);
			else
				newList.Add(friendsInfos[index]);
		}
		
        // List.Sort is not stable, so players with equal levels may come out in any order.
        newList.Sort(
		(x, y)=>
		{
			return y.represent_character.char_level - x.represent_character.char_level;
		});

        oldList.Sort(
        (x, y) =>
        {
            return y.represent_character.char_level - x.represent_character.char_level;
        });
		
		// The caller's list is refilled, which is why the spawners pass a copy rather than the
		// cached list.
		friendsInfos.Clear();
		friendsInfos.AddRange(newList);
		friendsInfos.AddRange(oldList);
	}
	
	/// <summary>
	/// Finds each friend's line by the "Friend" + user_id name given at spawn. Entries with empty
	/// names were never spawned and are skipped, as are ids with no line.
	/// </summary>
	private void			UpdateFriendFacebookImage(GameObject groupObject, List<AttackOnFriends.FriendInfo> friendsInfos)
	{
		if (groupObject == null)
			return;
		
		Transform groupTransform = groupObject.transform;
		if (groupTransform == null)
			return;
            
		foreach (AttackOnFriends.FriendInfo friendInfo in friendsInfos)
		{
			if (friendInfo.user_name == string.Empty)
				continue;
			
			Transform friendTransform = groupTransform.Find("Friend" + friendInfo.user_id);
			if (friendTransform == null)
				continue;
			
            SetFriendFacebookImage(friendTransform, friendInfo);
		}
	}
	
	/// <summary>
	/// A character_info_id of 0 means no represent character, and no icon is made. Any previous
	/// "Icon" child is destroyed before the new head icon is attached, so repeated calls do not
	/// stack icons.
	/// </summary>
	private void			SpawnFriendCharacterImage(Transform friendTransform, AttackOnFriends.FriendInfo friendInfo)
	{
		if (friendInfo.represent_character.character_info_id == 0)
			return;
		
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		if (attackOnFriends == null)
			return;

		Transform iconPositionTransform = friendTransform.Find("FriendIcon/CharacterIcon");
		if (iconPositionTransform == null)
			return;
		
		Transform oldCharacterIconCplane = iconPositionTransform.Find("Icon");
		if (oldCharacterIconCplane != null)
		{
			Destroy(oldCharacterIconCplane.gameObject);
		}

		// The character id is resolved to a name through the game rules; the spawner builds the
		// head icon from that name and the star level.
		string characterName = Rules.GetRules().characters_ids.FindCharacterInfoName(
			friendInfo.represent_character.character_info_id);

		GameObject friendCharacterIconPrefab = GuiCharacterSpawner.SpawnCharacterHeadIcon(characterName, 
			friendInfo.represent_character.star_level);
		if (friendCharacterIconPrefab != null)
		{
			friendCharacterIconPrefab.name = "Icon";
			LocalTransformData.AttachKeepingLocal(friendCharacterIconPrefab.transform, iconPositionTransform);
            // The icon goes on the GuiSprite sorting layer so it draws with the menu's sprites.
            LayerUtil.SetDescendantSortingLayer(friendCharacterIconPrefab.transform, "GuiSprite");
		}
	}

    /// <summary>
    /// Shows the friend's picture only when the cache has a profile picture with a loaded texture,
    /// and otherwise hides the image object. Because RefreshRealtimeUi calls this every frame, a
    /// picture appears as soon as it is cached.
    /// </summary>
    private void			SetFriendFacebookImage(Transform friendTransform, AttackOnFriends.FriendInfo friendInfo)
	{
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		if (attackOnFriends == null)
			return;
		
		Transform facebookImageTransform = friendTransform.Find("FacebookImage");
		if (facebookImageTransform == null)
			return;
		
		AttackOnFriends.FacebookPicture facebookPicture = attackOnFriends.GetFacebookPicture(friendInfo.facebook_id);
		if( facebookPicture != null && facebookPicture.FacebookHasProfilePicture==true && facebookPicture.FacebookTexture!=null )
		{
			GameObject facebookImageTexture = facebookImageTransform.gameObject;
            facebookImageTransform.gameObject.SetActive(true);	            
            
			if (facebookImageTexture.GetComponent<Renderer>() == null)
				return;
			
			if (facebookImageTexture.GetComponent<Renderer>().material == null)
				return;
			
			facebookImageTexture.GetComponent<Renderer>().material.mainTexture = facebookPicture.FacebookTexture;
		}
		else
		{
			facebookImageTransform.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Seconds left before honor can be sent again, counted from 82800 seconds after
	/// honor_sent_time and clamped at zero. Example: sent 80000 seconds ago gives 2800; sent 90000
	/// seconds ago gives 0.
	/// </summary>
	public int				GetFriendHonorRegenRemainedTime(AttackOnFriends.FriendInfo friend)
	{
		float pastHours = ServerTimer.GetPastTime(friend.honor_sent_time);
		int remainedSeconds = (int)(82800.0f - pastHours);
		if (remainedSeconds < 0)
			remainedSeconds = 0;
        return Mathf.CeilToInt((float)remainedSeconds);
	}
	
	/// <summary>
	/// Splits seconds into minutes and seconds, each padded to two digits. Minutes are not capped
	/// at 59: 2800 gives "46:40" and 3725 gives "62:05".
	/// </summary>
	public string			ConvertHonorRegenTimeToString(int remainedTime)
	{
		int minute = remainedTime / 60;
		int seconds = remainedTime % 60;
		
		return minute.ToString("D2") + ":" + seconds.ToString("D2");
	}
	
	/// <summary>
	/// For each spawned friend line, exactly one of three buttons is shown. Send appears once the
	/// cooldown is over; receive appears while honor from the friend is waiting; otherwise the
	/// completed marker appears. Send wins even when honor is also waiting.
	/// </summary>
	private void			RefreshFriendRegenHonorInfo()
	{
		if (FriendListGroupObject == null)
			return;
		Transform groupTransform = FriendListGroupObject.transform;
		if (groupTransform == null)
			return;
			
        AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        List<AttackOnFriends.FriendInfo> friendsInfos = attackOnFriends.GetFriendsInfos();
		
		foreach (AttackOnFriends.FriendInfo friendInfo in friendsInfos)
		{
			if (friendInfo.user_name == string.Empty)
				continue;
			
			Transform friendTransform = groupTransform.Find("Friend" + friendInfo.user_id);
			if (friendTransform == null)
				continue;
			
			string onButtonName = string.Empty;
			int remainHonorRegenTime = GetFriendHonorRegenRemainedTime(friendInfo);
			if (remainHonorRegenTime <= 0)
				onButtonName = "HonorSendButton";
			else if (friendInfo.honor_received == true)
				onButtonName = "HonorReceiveButton";
			else
				onButtonName = "HonorCompletedButton";
			
			GameObjectActiveSetter.SetActive(friendTransform, "HonorSendButton", 
				"HonorSendButton" == onButtonName);
			GameObjectActiveSetter.SetActive(friendTransform, "HonorReceiveButton",
				"HonorReceiveButton" == onButtonName);
			GameObjectActiveSetter.SetActive(friendTransform, "HonorCompletedButton",
				"HonorCompletedButton" == onButtonName);
		}
	}
	
	/// <summary>
	/// Fills level, star level and name. A login_time of 0 hides the last-login text. Days are
	/// truncated, so under one day shows the today text and 1.9 days shows as 1.
	/// </summary>
	private void			SetTextFriendBasicInfo(Transform friendLineTransform, AttackOnFriends.FriendInfo friendInfo)
	{
		TextMeshSetter.SetText(friendLineTransform, "FriendIcon/CharacterLevelText", 
			"Lv " + friendInfo.represent_character.char_level);

        TextMeshSetter.SetText(friendLineTransform, "FriendIcon/StarLevelNumberText",
            friendInfo.represent_character.star_level.ToString());

		TextMeshSetter.SetText(friendLineTransform, "NicknameText", friendInfo.user_name);
		
		float pastTime = ServerTimer.GetPastTime(friendInfo.login_time);

		if (friendInfo.login_time == 0)
		{
			GameObjectActiveSetter.SetActive(friendLineTransform, "LastLoginDateText", false);
		}
		else
		{
			GameObjectActiveSetter.SetActive(friendLineTransform, "LastLoginDateText", true);

			int pastDays = SecondsToDays(pastTime);
			
			if (pastDays == 0)
			{
				TextMeshSetter.SetText(friendLineTransform, "LastLoginDateText", 
					MultiLanguage.ToText(gameObject, TodayLoginText));
			}
			else
			{
				MultiLanguage.ProperLangText properText = MultiLanguage.ToText(gameObject, LastLoginDateFormatText);
				// The localized pattern receives the day count, so a pattern "{0} days ago" with 3
				// days becomes "3 days ago".
				properText.Text = string.Format(properText.Text, pastDays);
				TextMeshSetter.SetText(friendLineTransform, "LastLoginDateText", properText);
			}
		}
	}
  	
	/// <summary>
	/// Stores the user id as a decimal string on the named button; the button handlers parse it
	/// back with ulong.TryParse. A missing button or component is skipped.
	/// </summary>
	private void			SetButtonExtendedIdAsUserId(Transform friendLineTransform, string buttonName, ulong userId)
	{
		Transform buttonTransform = friendLineTransform.Find(buttonName);
		if (buttonTransform == null)
			return;
		
		GuiButton guiButton = buttonTransform.gameObject.GetComponent<GuiButton>();
		if (guiButton == null)
			return;
		
		guiButton.UserExtendId = userId.ToString();
	}
	
	/// <summary>
	/// Rebuilds the friend list group. It instantiates the group at the marker's world position,
	/// adds one line per named friend in sorted order, sets ids and texts, refreshes honor buttons,
	/// sizes the scroller and updates the count label. Any missing prefab or marker stops the
	/// build.
	/// </summary>
	private void			SpawnFriendListGroup()
    {
		if (FriendListGroupObject != null)
		{
			Destroy(FriendListGroupObject);
			FriendListGroupObject = null;
		}
		
		if (FriendsMenuPrefabs == null)
			return;
		Transform groupPositionTransform = transform.Find("TabMenuBodies/FriendListTab/FriendListGroupPosition");
		if (groupPositionTransform == null)
			return;
		Transform prefabGroupTransform = FriendsMenuPrefabs.transform.Find("FriendListGroup");
		if (prefabGroupTransform == null)
			return;
		FriendListGroupObject = Instantiate(prefabGroupTransform.gameObject) as GameObject;
		if (FriendListGroupObject == null)
			return;
		FriendListGroupObject.transform.position = groupPositionTransform.position;

		// The group prefab must carry a TouchScrollingPanel, or no lines are added.
		TouchScrollingPanel touchScroller = FriendListGroupObject.GetComponent<TouchScrollingPanel>();
		if (touchScroller == null)
			return;
				
		if (FriendsMenuPrefabs == null)
			return;
		Transform prefabLineTransform = FriendsMenuPrefabs.transform.Find("FriendListLine");
		if (prefabLineTransform == null)
			return;
		
		int spawnedCount = 0;
		
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendInfo> friendsInfos = attackOnFriends.GetFriendsInfos();
		
		// The cached list is copied before sorting so that its order, used elsewhere in this menu,
		// is left untouched.
		List<AttackOnFriends.FriendInfo> tempFriendsInfos = new List<AttackOnFriends.FriendInfo>(friendsInfos);
		SortFriendInfoListAsLoginTime(tempFriendsInfos);

		foreach (AttackOnFriends.FriendInfo friendInfo in tempFriendsInfos)
		{
			if (friendInfo.user_name == string.Empty)
				continue;
				
			GameObject friendLineClone = Instantiate(prefabLineTransform.gameObject) as GameObject;

            // Lines are named by user id; UpdateFriendFacebookImage, RefreshFriendRegenHonorInfo
            // and SpawnHonorEvent find them by this name.
            friendLineClone.name = "Friend" + friendInfo.user_id;
			if (friendLineClone == null)
				return;
			Vector3 localPosition = friendLineClone.transform.localPosition;
			// The offset uses only lines actually spawned, so skipped empty-name entries leave no
			// gap.
			localPosition.y -= FriendLineInterval * spawnedCount;
			friendLineClone.transform.localPosition = localPosition;
			// Attaching keeps the line's local offset relative to the group, so the stack moves
			// with the group.
			LocalTransformData.AttachKeepingLocal(friendLineClone.transform, FriendListGroupObject.transform);
						
			SetButtonExtendedIdAsUserId(friendLineClone.transform, 
				"HonorSendButton", friendInfo.user_id);
			SetButtonExtendedIdAsUserId(friendLineClone.transform,
				"HonorReceiveButton", friendInfo.user_id);
			SetButtonExtendedIdAsUserId(friendLineClone.transform, 
				"FriendVisitButton", friendInfo.user_id);
			SetButtonExtendedIdAsUserId(friendLineClone.transform,
				"FriendRemoveButton", friendInfo.user_id);
						
			SetTextFriendBasicInfo(friendLineClone.transform, friendInfo);
			SpawnFriendCharacterImage(friendLineClone.transform, friendInfo);
			
			spawnedCount++;
		}
		
		// Sets the honor buttons at once, rather than a frame later in RefreshRealtimeUi.
		RefreshFriendRegenHonorInfo();
		
		if (TouchScroller_FriendList != null)
			TouchScroller_FriendList.SetScrollingSize(Mathf.Abs(-FriendLineInterval * spawnedCount));
		
		// Counts every cached friend, including entries with empty names that got no line. For
		// example, 12 friends display as "12/30".
		string friendsCountText = friendsInfos.Count + "/" + 30;
		TextMeshSetter.SetText(transform, 
			"TabMenuBodies/FriendListTab/StatusBar/FriendsCountText", friendsCountText);

        RefreshTouchScrollerComponent();
    }
	
	/// <summary>
	/// Builds the Facebook tab. Players already in the friends list are left out. Each line gets
	/// the Facebook display name found by a non-empty facebook_id, and shows a cancel button if a
	/// pending friendship with that user exists, or a send button otherwise.
	/// </summary>
	private void			SpawnFriendFacebookGroup()
    {
		if (FriendFacebookGroupObject != null)
		{
			Destroy(FriendFacebookGroupObject);
			FriendFacebookGroupObject = null;
		}
		
		if (FriendsMenuPrefabs == null)
			return;
		Transform groupPositionTransform = transform.Find("TabMenuBodies/FriendFacebookTab/FriendFacebookGroupPosition");
		if (groupPositionTransform == null)
			return;
		Transform prefabGroupTransform = FriendsMenuPrefabs.transform.Find("FriendFacebookGroup");
		if (prefabGroupTransform == null)
			return;
		FriendFacebookGroupObject = Instantiate(prefabGroupTransform.gameObject) as GameObject;
		if (FriendFacebookGroupObject == null)
			return;
		FriendFacebookGroupObject.transform.position = groupPositionTransform.position;

		TouchScrollingPanel touchScroller = FriendFacebookGroupObject.GetComponent<TouchScrollingPanel>();
		if (touchScroller == null)
			return;
		
		if (FriendsMenuPrefabs == null)
			return;
		Transform prefabLineTransform = FriendsMenuPrefabs.transform.Find("FriendFacebookLine");
		if (prefabLineTransform == null)
			return;
		
		int spawnedCount = 0;
		
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendInfo> facebookFriendsInfo = attackOnFriends.GetFacebookFrinedsInfoList();
		List<AttackOnFriends.FriendInfo> friendsInfos = attackOnFriends.GetFriendsInfos();
		List<AttackOnFriends.FriendshipInfo> friendshipsInfos = attackOnFriends.GetFriendshipsInfoList();
		List<AttackOnFriends.FacebookFriendInfo> facebookFriendsInFacebook = attackOnFriends.GetFacebookFrinedsInfoListInFacebook();
		
		// Sorted on a copy, as on the friend list, so the cached Facebook list keeps its order.
		List<AttackOnFriends.FriendInfo> tempFacebookFriendsInfos = new List<AttackOnFriends.FriendInfo>(facebookFriendsInfo);
		SortFriendInfoListAsLoginTime(tempFacebookFriendsInfos);
		
		foreach (AttackOnFriends.FriendInfo facebookFriend in tempFacebookFriendsInfos)
		{
			if (facebookFriend.user_name == string.Empty)
				continue;
			
			//친구가 또 추가됬을때 (목록에서 이미 친구인 계정 있으면)
			//친구 목록에서이미 보여주고 있으므로 소셜 친구 목록에서는 보여주지 않는다
			if (friendsInfos.Find(x=>x.user_id == facebookFriend.user_id) != null)
				continue;
				
			GameObject friendLineClone = Instantiate(prefabLineTransform.gameObject) as GameObject;

            friendLineClone.name = "Friend" + facebookFriend.user_id;
			if (friendLineClone == null)
				return;
			Vector3 localPosition = friendLineClone.transform.localPosition;
			localPosition.y -= FriendLineInterval * spawnedCount;
			friendLineClone.transform.localPosition = localPosition;
			LocalTransformData.AttachKeepingLocal(friendLineClone.transform, FriendFacebookGroupObject.transform);
				
			// 페북 사진을 여기서 초기화 할 수 없고 따로 매니저가 페북 사진을 가지고 있어야 함
				
			SetButtonExtendedIdAsUserId(friendLineClone.transform, 
				"FacebookFriendRequestCancelButton", facebookFriend.user_id);
			SetButtonExtendedIdAsUserId(friendLineClone.transform,
				"FacebookFriendRequestSendButton", facebookFriend.user_id);
						
			SetTextFriendBasicInfo(friendLineClone.transform, facebookFriend);
			SpawnFriendCharacterImage(friendLineClone.transform, facebookFriend);
			
			//FacebookName은 Info에 없기 때문에 따로 뽑아서 출력시켜 줘야 한다
			AttackOnFriends.FacebookFriendInfo findedFacebookFriendInFacebook = facebookFriendsInFacebook.Find
					(x=> 	x.FacebookId == facebookFriend.facebook_id 
						&&	x.FacebookId != string.Empty);
						
			if (findedFacebookFriendInFacebook != null && findedFacebookFriendInFacebook.FacebookName != string.Empty)
			{
                        	TextMeshSetter.SetText(friendLineClone.transform, "FacebookNameText", 
			                findedFacebookFriendInFacebook.FacebookName);
			}
            
            // The pending check matches the friendship's Friend by user id, whichever direction
            // the request went.
            bool onCancelButton = friendshipsInfos.FindIndex(x=>x.Friend.user_id == facebookFriend.user_id) != -1;

			GameObjectActiveSetter.SetActive(friendLineClone.transform, "FacebookFriendRequestCancelButton", onCancelButton);
			GameObjectActiveSetter.SetActive(friendLineClone.transform, "FacebookFriendRequestSendButton", !onCancelButton);

			spawnedCount++;
		}
		
		if (TouchScroller_FriendFacebook != null)
			TouchScroller_FriendFacebook.SetScrollingSize(Mathf.Abs(-FriendLineInterval * spawnedCount));

        RefreshTouchScrollerComponent();
	}
	
	/// <summary>
	/// Builds the pending outgoing list. Friendships addressed to the player are skipped, so only
	/// requests the player sent appear, each with a cancel button carrying the other user's id.
	/// </summary>
	private void			SpawnFriendRequestCancelGroup()
	{
		if (FriendRequestCancelGroupObject != null)
		{
			Destroy(FriendRequestCancelGroupObject);
			FriendRequestCancelGroupObject = null;
		}
		
		if (FriendsMenuPrefabs == null)
			return;
		Transform groupPositionTransform = transform.Find("TabMenuBodies/FriendRequestTab/FriendRequestCancelGroupPosition");
		if (groupPositionTransform == null)
			return;
		Transform prefabGroupTransform = FriendsMenuPrefabs.transform.Find("FriendRequestCancelGroup");
		if (prefabGroupTransform == null)
			return;
		FriendRequestCancelGroupObject = Instantiate(prefabGroupTransform.gameObject) as GameObject;
		if (FriendRequestCancelGroupObject == null)
			return;
		FriendRequestCancelGroupObject.transform.position = groupPositionTransform.position;

		TouchScrollingPanel touchScroller = FriendRequestCancelGroupObject.GetComponent<TouchScrollingPanel>();
		if (touchScroller == null)
			return;
		
		if (FriendsMenuPrefabs == null)
			return;
		Transform prefabLineTransform = FriendsMenuPrefabs.transform.Find("FriendRequestCancelLine");
		if (prefabLineTransform == null)
			return;
		
		int spawnedCount = 0;
		
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendshipInfo> friendshipsInfoList = attackOnFriends.GetFriendshipsInfoList();
		ulong myUserId = GameInfo.GetMyUserId();
		foreach (AttackOnFriends.FriendshipInfo friendshipInfo in friendshipsInfoList)
		{
			if (friendshipInfo == null)
				continue;
			
			if (friendshipInfo.Friendship.to_id == myUserId)
				continue;
			
			if (friendshipInfo.Friend.user_name == string.Empty)
				continue;
			
			GameObject friendLineClone = Instantiate(prefabLineTransform.gameObject) as GameObject;

            friendLineClone.name = "Friend" + friendshipInfo.Friend.user_id;
			if (friendLineClone == null)
				return;
			Vector3 localPosition = friendLineClone.transform.localPosition;
			localPosition.y -= FriendLineInterval * spawnedCount;
			friendLineClone.transform.localPosition = localPosition;
			LocalTransformData.AttachKeepingLocal(friendLineClone.transform, FriendRequestCancelGroupObject.transform);
				
			SetButtonExtendedIdAsUserId(friendLineClone.transform, 
				"FriendRequestCancelButton", friendshipInfo.Friend.user_id);
						
			SetTextFriendBasicInfo(friendLineClone.transform, friendshipInfo.Friend);
			SpawnFriendCharacterImage(friendLineClone.transform, friendshipInfo.Friend);
			
			spawnedCount++;
		}
		
		if (TouchScroller_FriendRequestSend != null)
			TouchScroller_FriendRequestCancel.SetScrollingSize(Mathf.Abs(-FriendLineInterval * spawnedCount));
		
         RefreshTouchScrollerComponent();
    }
	
    /// <summary>
    /// Shows the single search result in the send group, replacing the recommended list spawned
    /// there. The line is always named "Friend0" and sits at the group position without offset. A
    /// user_id of 0 counts as no result.
    /// </summary>
    private void			SpawnSearchedFriendGruop()
    {
		if (FriendRequestSendGroupObject != null)
		{
			Destroy(FriendRequestSendGroupObject);
			FriendRequestSendGroupObject = null;
		}
		
		if (SearchedFriendInfo == null)
			return;

        Transform groupPositionTransform = transform.Find("TabMenuBodies/FriendRequestTab/FriendRequestSendGroupPosition");
        if (groupPositionTransform == null)
            return;

        Transform prefabGroupTransform = FriendsMenuPrefabs.transform.Find("FriendRequestSendGroup");
        if (prefabGroupTransform == null)
            return;

        FriendRequestSendGroupObject = Instantiate(prefabGroupTransform.gameObject) as GameObject;
        if (FriendRequestSendGroupObject == null)
            return;
        FriendRequestSendGroupObject.transform.position = groupPositionTransform.position;

		TouchScrollingPanel touchScroller = FriendRequestSendGroupObject.GetComponent<TouchScrollingPanel>();
		if (touchScroller == null)
			return;
		
		if (FriendsMenuPrefabs == null)
			return;
		Transform prefabLineTransform = FriendsMenuPrefabs.transform.Find("FriendRequestSendLine");
		if (prefabLineTransform == null)
			return;

		if (SearchedFriendInfo.user_id == 0)
			return;

        GameObject friendLineClone = Instantiate(prefabLineTransform.gameObject) as GameObject;

        friendLineClone.name = "Friend0";
        if (friendLineClone == null)
                return;
        Vector3 localPosition = friendLineClone.transform.localPosition;
        friendLineClone.transform.localPosition = localPosition;
        LocalTransformData.AttachKeepingLocal(friendLineClone.transform, FriendRequestSendGroupObject.transform);
            
        SetButtonExtendedIdAsUserId(friendLineClone.transform, 
            "FriendRequestSendButton", SearchedFriendInfo.user_id);
        
		// The send button is hidden when the result is already a friend, already has a request
		// from the player, or is the player.
		bool onButton = true;

		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendInfo> friendsInfo = attackOnFriends.GetFriendsInfos();
		if (friendsInfo.Find(x=>x.user_id==SearchedFriendInfo.user_id) != null)
			onButton = false;
        List<AttackOnFriends.FriendshipInfo> friendshipsInfo = attackOnFriends.GetFriendshipsInfoList();
        AttackOnFriends.FriendshipInfo friendshipInfo = 
            friendshipsInfo.Find(x => x.Friendship.to_id == SearchedFriendInfo.user_id);
        if (friendshipInfo != null)
            onButton = false;

		GameInfo gameInfo = GameInfo.GetGameInfo();
		if (SearchedFriendInfo.user_id == GameInfo.GetMyUserId())
			onButton = false;

		GameObjectActiveSetter.SetActive(friendLineClone.transform, "FriendRequestSendButton", onButton);
        
		SetTextFriendBasicInfo(friendLineClone.transform, SearchedFriendInfo);

		SpawnFriendCharacterImage(friendLineClone.transform, SearchedFriendInfo);
		
        RefreshTouchScrollerComponent();
	}

    /// <summary>
    /// Fills the send group with recommended players using the same button rules as the search
    /// result. Because both share FriendRequestSendGroupObject, a later search result replaces this
    /// list and a redraw brings it back.
    /// </summary>
    private void			SpawnRecommendedFriendGroup()
    {
        if (FriendRequestSendGroupObject != null)
        {
            Destroy(FriendRequestSendGroupObject);
            FriendRequestSendGroupObject = null;
        }

        Transform groupPositionTransform = transform.Find("TabMenuBodies/FriendRequestTab/FriendRequestSendGroupPosition");
        if (groupPositionTransform == null)
            return;
        Transform prefabGroupTransform = FriendsMenuPrefabs.transform.Find("FriendRequestSendGroup");
        if (prefabGroupTransform == null)
            return;

        FriendRequestSendGroupObject = Instantiate(prefabGroupTransform.gameObject) as GameObject;
        if (FriendRequestSendGroupObject == null)
            return;
        FriendRequestSendGroupObject.transform.position = groupPositionTransform.position;

        TouchScrollingPanel touchScroller = FriendRequestSendGroupObject.GetComponent<TouchScrollingPanel>();
        if (touchScroller == null)
            return;

        if (FriendsMenuPrefabs == null)
            return;
        Transform prefabLineTransform = FriendsMenuPrefabs.transform.Find("FriendRequestSendLine");
        if (prefabLineTransform == null)
            return;

        int spawnedCount = 0;

		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendInfo> recommendedFriendsInfo = attackOnFriends.GetRecommendedFriendsInfoList();
		List<AttackOnFriends.FriendInfo> friendsInfo = attackOnFriends.GetFriendsInfos();
		List<AttackOnFriends.FriendshipInfo> friendshipsInfo = attackOnFriends.GetFriendshipsInfoList();

		foreach (AttackOnFriends.FriendInfo friend in recommendedFriendsInfo)
		{
            if (friend.user_name == string.Empty)
                continue;

            GameObject friendLineClone = Instantiate(prefabLineTransform.gameObject) as GameObject;
			if (friendLineClone == null)
				return;

			friendLineClone.name = "Friend" + friend.user_id;

			Vector3 localPosition = friendLineClone.transform.localPosition;
			localPosition.y -= FriendLineInterval * spawnedCount;
			friendLineClone.transform.localPosition = localPosition;
			LocalTransformData.AttachKeepingLocal(friendLineClone.transform, FriendRequestSendGroupObject.transform);

			SetButtonExtendedIdAsUserId(friendLineClone.transform, 
				"FriendRequestSendButton", friend.user_id);
            
			// The send button is hidden for existing friends, players already sent a request, and
			// the player's own id.
			bool onButton = true;

			if (friendsInfo.Find(x=>x.user_id==friend.user_id) != null)
				onButton = false;
            AttackOnFriends.FriendshipInfo friendshipInfo = friendshipsInfo.Find(x=>x.Friendship.to_id==friend.user_id);
            if (friendshipInfo != null)
                onButton = false;

			GameInfo gameInfo = GameInfo.GetGameInfo();
			if (friend.user_id == GameInfo.GetMyUserId())
				onButton = false;

			GameObjectActiveSetter.SetActive(friendLineClone.transform, "FriendRequestSendButton", onButton);
			
			SetTextFriendBasicInfo(friendLineClone.transform, friend);

			SpawnFriendCharacterImage(friendLineClone.transform, friend);
			
			spawnedCount++;
		}

        if (TouchScroller_FriendRequestSend != null)
            TouchScroller_FriendRequestSend.SetScrollingSize(Mathf.Abs(-FriendLineInterval * spawnedCount));
            
        RefreshTouchScrollerComponent();
    }
	
	/// <summary>
	/// Builds the incoming request list. Friendships sent by the player are skipped, and each
	/// remaining line gets accept and reject buttons carrying the requester's user id.
	/// </summary>
	private void			SpawnFriendAcceptGroup()
    {
		if (FriendAcceptGroupObject != null)
		{
			Destroy(FriendAcceptGroupObject);
			FriendAcceptGroupObject = null;
		}
		
		if (FriendsMenuPrefabs == null)
			return;
		Transform groupPositionTransform = transform.Find("TabMenuBodies/FriendAcceptTab/FriendAcceptGroupPosition");
		if (groupPositionTransform == null)
			return;
		Transform prefabGroupTransform = FriendsMenuPrefabs.transform.Find("FriendAcceptGroup");
		if (prefabGroupTransform == null)
			return;
		FriendAcceptGroupObject = Instantiate(prefabGroupTransform.gameObject) as GameObject;
		if (FriendAcceptGroupObject == null)
			return;
		FriendAcceptGroupObject.transform.position = groupPositionTransform.position;

		TouchScrollingPanel touchScroller = FriendAcceptGroupObject.GetComponent<TouchScrollingPanel>();
		if (touchScroller == null)
			return;
		
		if (FriendsMenuPrefabs == null)
			return;
		Transform prefabLineTransform = FriendsMenuPrefabs.transform.Find("FriendAcceptLine");
		if (prefabLineTransform == null)
			return;
		
		int spawnedCount = 0;
		
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		List<AttackOnFriends.FriendshipInfo> friendshipsInfoList = attackOnFriends.GetFriendshipsInfoList();
		ulong myUserId = GameInfo.GetMyUserId();
		foreach (AttackOnFriends.FriendshipInfo friendshipInfo in friendshipsInfoList)
		{
			if (friendshipInfo == null)
				continue;
			
			if (friendshipInfo.Friendship.from_id == myUserId)
				continue;
			
			if (friendshipInfo.Friend.user_name == string.Empty)
				continue;
			
			GameObject friendLineClone = Instantiate(prefabLineTransform.gameObject) as GameObject;

            friendLineClone.name = "Friend" + friendshipInfo.Friend.user_id;
			if (friendLineClone == null)
				return;
			Vector3 localPosition = friendLineClone.transform.localPosition;
			localPosition.y -= FriendLineInterval * spawnedCount;
			friendLineClone.transform.localPosition = localPosition;
			LocalTransformData.AttachKeepingLocal(friendLineClone.transform, FriendAcceptGroupObject.transform);
				
			SetButtonExtendedIdAsUserId(friendLineClone.transform, 
				"FriendAcceptButton", friendshipInfo.Friend.user_id);
			SetButtonExtendedIdAsUserId(friendLineClone.transform,
				"FriendRejectButton", friendshipInfo.Friend.user_id);
						
			SetTextFriendBasicInfo(friendLineClone.transform, friendshipInfo.Friend);
			SpawnFriendCharacterImage(friendLineClone.transform, friendshipInfo.Friend);
			
			spawnedCount++;
		}
		
		if (TouchScroller_FriendAccept != null)
			TouchScroller_FriendAccept.SetScrollingSize(Mathf.Abs(-FriendLineInterval * spawnedCount));
		
        RefreshTouchScrollerComponent();
    }

	/// <summary>
	/// Sends honor to a friend. The reply carries friend_id itself, so no ParamObject is attached.
	/// </summary>
	private void			OnHonorSendButton(GuiButton button)
	{
		ulong friendId = 0;
		bool result = ulong.TryParse(button.UserExtendId, out friendId);
		if (result == false)
		{
			CDebug.Log("error to parse user id");
			return;
		}
		
		JSONObject sendObject = new JSONObject();
		sendObject.AddField("user_id", GameInfo.GetMyUserId());
		sendObject.AddField("friend_id", friendId);

		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/friends/regen_honor/send",
			sendObject, on_recv_friends_regen_honor_send, gameObject);
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
	}
	
	/// <summary>
	/// Handles the honor-send reply. A reply without "now" is dropped entirely. Server time is
	/// synced before is_sent is checked. On success the friend's honor_sent_time becomes the server
	/// time, restarting the cooldown at its full 82800 seconds.
	/// </summary>
	private void on_recv_friends_regen_honor_send(HttpPacket httpPacket)
	{
		WWW www = httpPacket.Www;
		JSONObject jsonObject = new JSONObject(www.text);
		
		ulong friend_id	= 0;
		bool is_sent = false;
		ulong now = 0;
		uint honor = 0;
		
		jsonObject.GetField(ref friend_id, "friend_id", 0L);
		jsonObject.GetField(ref is_sent, "is_sent", false);
		bool result = jsonObject.GetField(ref now, "now", 0L);
		if (result == false)
		{
			return;
		}
		ServerTimer.SetServerTime(now);
		
		if (is_sent == false)
		{
			return;
		}

		UserData userData = GameInfo.GetMyUserData();
		// The reply is also passed to the player's user data through UpdateOpenedProductResult
		// before the friend entry is updated.
		userData.UpdateOpenedProductResult(jsonObject);
		
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        List<AttackOnFriends.FriendInfo> friendsInfos = attackOnFriends.GetFriendsInfos();
        AttackOnFriends.FriendInfo sentFriendInfo = friendsInfos.Find(x => x.user_id == friend_id);
		if (sentFriendInfo != null)
		{
			sentFriendInfo.honor_sent_time = now;
		}
        
		SpawnHonorEvent("HonorSentEvent", friend_id);
		RefreshCharacterWealthInfo();
	}
	
	/// <summary>
	/// Plays the named honor effect at the friend line's HonorSpawnPoint. Then, when that friend
	/// has no honor waiting and there is more than one friend, the whole list group moves up by one
	/// line interval. Nothing happens if the list group or line is missing.
	/// </summary>
	private void			SpawnHonorEvent(string honorEventName, ulong userId)
	{
		if (FriendListGroupObject == null || FriendsMenuPrefabs == null)
			return;
		Transform groupTransform = FriendListGroupObject.transform;
		if (groupTransform == null)
			return;
		Transform spawnPointTransform = groupTransform.Find("Friend" + userId + "/HonorSpawnPoint");
		if (spawnPointTransform == null)
			return;
		Vector3 spawnPosition = spawnPointTransform.position;
		Transform honorEventPrefabTransform = FriendsMenuPrefabs.transform.Find(honorEventName);
		if (honorEventPrefabTransform == null)
			return;
		
		GameObject honorSentEventObj = Instantiate(honorEventPrefabTransform.gameObject) as GameObject;
		if (honorSentEventObj == null)
			return;
		
		honorSentEventObj.transform.position = spawnPosition;
				
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        List<AttackOnFriends.FriendInfo> friendsInfos = attackOnFriends.GetFriendsInfos();
		AttackOnFriends.FriendInfo targetFriendInfo = friendsInfos.Find(
            x => x.user_id == userId);
        if (targetFriendInfo == null)
            return;

        if (targetFriendInfo.honor_received == true)
            return;

		if (friendsInfos.Count <= 1)
			return;
		
		Vector3 groupTransformPostion = FriendListGroupObject.transform.position;
		groupTransformPostion.y += FriendLineInterval;
		FriendListGroupObject.transform.position = groupTransformPostion;
	}
	
	/// <summary>
	/// Claims honor a friend sent. The friend id goes both in the body and as ParamObject, because
	/// the reply only reports result_flag.
	/// </summary>
	private void			OnHonorReceiveButton(GuiButton button)
	{
		ulong friendUserId = 0;
		bool valid = ulong.TryParse(button.UserExtendId, out friendUserId);
		if (valid == false)
		{
			CDebug.Log("error to parse user id");
			return;
		}
		
		JSONObject sendObject = new JSONObject();
		sendObject.AddField("user_id", GameInfo.GetMyUserId());
		sendObject.AddField("friend_id", friendUserId);

		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/friends/regen_honor/receive",
			sendObject, on_recv_friends_regen_honor_receive, gameObject, friendUserId);
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
	}
	
	/// <summary>
	/// Only result_flag "ok" applies the reply. The friend's waiting flag is cleared, so
	/// RefreshFriendRegenHonorInfo stops showing the receive button, and the received effect plays
	/// on the line.
	/// </summary>
	private void			on_recv_friends_regen_honor_receive(HttpPacket httpPacket)
	{
		WWW www = httpPacket.Www;
		
		string wwwString = www.text;
		
		JSONObject jsonObject = new JSONObject(wwwString);
		
		string resultFlag = string.Empty;
		jsonObject.GetField(ref resultFlag, "result_flag", string.Empty);
		if (resultFlag != "ok")
			return;

		UserData userData = GameInfo.GetMyUserData();
		userData.UpdateOpenedProductResult(jsonObject);
		
		ulong friendUserId = (ulong)httpPacket.ParamObject;

		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        List<AttackOnFriends.FriendInfo> friendsInfos = attackOnFriends.GetFriendsInfos();
        AttackOnFriends.FriendInfo sentFriendInfo = friendsInfos.Find(x => x.user_id == friendUserId);
		if (sentFriendInfo != null)
		{
			sentFriendInfo.honor_received = false;

			SpawnHonorEvent("HonorReceivedEvent", friendUserId);
		}
		
		RefreshCharacterWealthInfo();
	}
    	
	/// <summary>
	/// Covers an SDK session that is already logged in while the server record has no facebook_id.
	/// It queues AttackOnFriends.LogInFacebook on the root chain with a dialog so the account gets
	/// linked.
	/// </summary>
	private void			InitLoggedInFacebook()
	{
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		if (attackOnFriends == null)
			return;

		UserData userData = GameInfo.GetMyUserData();		
		if (FB.IsInitialized && FB.IsLoggedIn && userData.DbFacebook.facebook_id == string.Empty)
		{
			if (attackOnFriends == null)
				return;

			HttpToGameServer.GetRootHttpPacket().SendDelegatePacket(attackOnFriends.LogInFacebook);
			
			HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
			httpEventDialog.AddPostingObject(
				HttpToGameServer.GetRootHttpPacket().GetLastChildPacket().gameObject);
		}	
	}
	
	/// <summary>
	/// Disables the button against repeat taps, then queues LogInFacebook and
	/// OnCompletedFacebookLogin in that order on the root chain. The dialog tracks the last of
	/// them, so it stays up until the follow-up has run.
	/// </summary>
	private void OnFacebookLoginButton(GuiButton button)
	{
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		if(attackOnFriends==null) return;

		button.SetButtonEnable(false);

		HttpToGameServer.GetRootHttpPacket().SendDelegatePacket(attackOnFriends.LogInFacebook);
		HttpToGameServer.GetRootHttpPacket().SendDelegatePacket(OnCompletedFacebookLogin);

		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(
			HttpToGameServer.GetRootHttpPacket().GetLastChildPacket().gameObject);
	}
	
	/// <summary>
	/// After login, mail is refreshed and the Facebook tab is re-requested so friends found through
	/// Facebook are polled and drawn.
	/// </summary>
	private void			OnCompletedFacebookLogin(HttpPacket httpPacket)
	{
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		if (attackOnFriends == null)
			return;
			
		AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();
		attackOnMail.RefreshMails();
		
        ChangeFocusingTabButton("FriendFacebookTab");
	}
	
	/// <summary>
	/// Reports a share to the server only when the sharing event is on and the share callback
	/// reported success; otherwise the completed share has no effect.
	/// </summary>
	private void			OnCompletedFacebookNewfeedHttpEventDialog(bool sharedNewsfeed)
	{
		UserData userData = GameInfo.GetMyUserData();
	
		if (AttackOnFacebookItemsUpdator.IsSharedEventOn() && sharedNewsfeed == true)
		{
			JSONObject sendObject = new JSONObject();
			sendObject.AddField("user_id", GameInfo.GetMyUserId());
			sendObject.AddField("facebook_id", userData.DbFacebook.facebook_id);
			
			HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/facebook/newsfeed/set",
				sendObject, facebook_newsfeed_set_result);
			HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
			httpEventDialog.AddPostingObject(httpPacket.gameObject);
		}
	}
	
	/// <summary>
	/// Takes past_time from the reply scaled by 0.001 (5000 becomes 5.0) to start the shared-event
	/// item timer. When is_generated is true, mail is refreshed.
	/// </summary>
	private void			facebook_newsfeed_set_result(HttpPacket httpPacket)
	{
		WWW www = httpPacket.Www;
		JSONObject jsonObject = new JSONObject(www.text);
		if (jsonObject == null)
			return;
			
		bool isGenerated = false;
		ulong pastTime = 0L;
		
		jsonObject.GetField(ref isGenerated, "is_generated", false);
		jsonObject.GetField(ref pastTime, "past_time", 0L);
        
        AttackOnFacebookItemsUpdator itemUpdator = AttackOnFacebookItemsUpdator.GetAttackOnFacebookItemsUpdator();
        itemUpdator.InitSharedEventItemPastTime((float)pastTime * 0.001f);
		
		if (isGenerated == true)
		{
			AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();
			attackOnMail.RefreshMails();
		}
	}
	
	/// <summary>
	/// The newsfeed dialog is created without auto-destroy and holds a manual posting object.
	/// FbNewsFeedCallback removes that object, and Update then closes the dialog. If
	/// FacebookNewsFeed throws, the posting object is removed here so the dialog can complete.
	/// </summary>
	private void			OnFacebookNewsFeedButton(GuiButton button)
	{
		button.SetButtonEnable(false);

		FacebookNewsfeedHttpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		FacebookNewsfeedHttpEventDialog.SetAutoDestroy(false);
		
		FacebookNewsfeedHttpEventPostingObject = FacebookNewsfeedHttpEventDialog.AddManualPostingObject();
		
		string resultString = string.Empty;
		try
		{
			FacebookNewsFeed();
			resultString = "ok";
		}
		catch(System.Exception exception)
		{
			resultString = exception.Message;
			if (FacebookNewsfeedHttpEventPostingObject != null)
			{
				Destroy(FacebookNewsfeedHttpEventPostingObject);
				FacebookNewsfeedHttpEventPostingObject = null;
			}
		}		
	}
		
	/// <summary>
	/// Posts to the player's own feed, using an empty target id and media source. The success flag
	/// is reset before the call so a failed or missing callback never reports success.
	/// </summary>
	private void			FacebookNewsFeed()
	{
		string toFacebookId = string.Empty;
		string mediaSource = string.Empty;
		
		FacebookNewsfeedIsSucceeded = false;
		
        Uri linkUri = new Uri(FeedLink);
		Uri pictureUri = new Uri(FeedPicture);
		
		FB.FeedShare(
			toId: toFacebookId,
			link: linkUri,
			linkName: FeedLinkName,
			linkCaption: FeedLinkCaption,
			linkDescription: FeedLinkDescription,
			picture: pictureUri,
			mediaSource: mediaSource,
			callback: FbNewsFeedCallback);
	}
	
    /// <summary>
    /// A non-empty Error marks failure; anything else counts as success. In both cases the manual
    /// posting object is destroyed, letting Update see the dialog complete.
    /// </summary>
    protected void FbNewsFeedCallback(IShareResult result)
    {
        if (string.IsNullOrEmpty(result.Error) == false)
        {
            FacebookCallBackResponse = "Error Response:\n" + result.Error;
        }
        else
        {
			FacebookCallBackResponse = "Empty Response\n";
			FacebookNewsfeedIsSucceeded = true;
        }
		
		if (FacebookNewsfeedHttpEventPostingObject != null)
		{
			Destroy(FacebookNewsfeedHttpEventPostingObject);
			FacebookNewsfeedHttpEventPostingObject = null;
		}
    }
	
    /// <summary>
    /// Turns off this menu's GUI regions and destroys all list groups before the base class tears
    /// down the rest.
    /// </summary>
    protected override void DestroyAllMenuObjects()
    {
		GuiRegionManager.ActiveRegion("FriendButton", false);
		GuiRegionManager.ActiveRegion("FriendRequestCancelButton", false);
		GuiRegionManager.ActiveRegion("FriendRequestSendButton", false);
		GuiRegionManager.ActiveRegion("FriendFacebookButton", false);
		
		if (FriendListGroupObject != null)					Destroy(FriendListGroupObject);
		if (FriendFacebookGroupObject != null)				Destroy(FriendFacebookGroupObject);
		if (FriendRequestSendGroupObject != null)			Destroy(FriendRequestSendGroupObject);
		if (FriendRequestCancelGroupObject != null)			Destroy(FriendRequestCancelGroupObject);
		if (FriendAcceptGroupObject != null)				Destroy(FriendAcceptGroupObject);
		
        base.DestroyAllMenuObjects();
    }
    	
	/// <summary>
	/// When the menu is deactivated, the five list groups and four regions are recorded with
	/// BackupActiveObject and BackupRegion before control passes to the base class.
	/// </summary>
	public override void SetActiveMenu(bool activeMenu)
	{
		if (activeMenu == false)
		{
			BackupActiveObject(FriendListGroupObject);
			BackupActiveObject(FriendFacebookGroupObject);
			BackupActiveObject(FriendRequestSendGroupObject);
			BackupActiveObject(FriendRequestCancelGroupObject);
			BackupActiveObject(FriendAcceptGroupObject);
			
			BackupRegion("FriendButton");
			BackupRegion("FriendFacebookButton");
			BackupRegion("FriendRequestCancelButton");
			BackupRegion("FriendRequestSendButton");
		}
		
		base.SetActiveMenu(activeMenu);
	}

	/// <summary>
	/// Acts on release. The cannot-remove dialog just closes. The remove-confirm dialog removes the
	/// friend from its stored caller button only on OkButton, and closes for any button.
	/// </summary>
	private void			OnDialogButton(DialogBase dialog, GuiButton guiButton, bool buttonDown)
    {
        if (buttonDown == true)
            return;

		if (dialog.DialogId == "Dialog_CannotRemoveFriendInTime")
		{
			dialog.CloseDilaog();
		}
		else if (dialog.DialogId == "Dialog_ConfirmRemoveFriend")
		{
            if (guiButton.ButtonId == "OkButton")
            {
                RemoveFriend(dialog.GetCallerButton());
            }

            dialog.CloseDilaog();
		}
    }
	
	/// <summary>
	/// Scroller line buttons act on release only, and are forwarded with buttonDown false so they
	/// follow the same OnButtonUp dispatch as menu buttons.
	/// </summary>
	private void			OnTouchScrollerButton(TouchScroller touchScroller, 
		GuiButton button, bool buttonDown, object paramObject)
	{
		if (buttonDown == true)
			return;

		OnButton(button, buttonDown, paramObject);
	}

	/// <summary>
	/// Parses the friend id from the line button; an unparsable id only logs.
	/// </summary>
	private void			OnFriendVisitButton(GuiButton button)
	{
		ulong friendUserId = 0;
		bool valid = ulong.TryParse(button.UserExtendId, out friendUserId);
		if (valid == false)
		{
			CDebug.Log("error to parse user id");
			return;
		}

		RequestFriendVisit(friendUserId);
	}

	/// <summary>
	/// Polls the friend's characters, then queues the switch to the troop menu after that poll, or
	/// straight on the root chain if no poll packet was made. The friend id goes as ParamObject,
	/// and the dialog tracks the delegate packet.
	/// </summary>
	private void			RequestFriendVisit(ulong friendUserId)
	{
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		HttpPacket rootHttpPacket = HttpToGameServer.GetRootHttpPacket();
		
		HttpPacket pollingHttpPacket = attackOnFriends.PollingFriendVisitCharacters(rootHttpPacket, friendUserId);
		
		HttpPacket completeHttpPacket = null;
		if (pollingHttpPacket != null)
		{
			CDebug.Log("add OnCompleteFriendVisitCharacters. after polling");
			completeHttpPacket = pollingHttpPacket.SendDelegatePacket(OnCompleteFriendVisitUser, null, friendUserId);
		}
		else
		{
			CDebug.Log("add OnCompleteFriendVisitCharacters");
			completeHttpPacket = rootHttpPacket.SendDelegatePacket(OnCompleteFriendVisitUser, null, friendUserId);
		}

		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(completeHttpPacket.gameObject);
	}

	/// <summary>
	/// Switches to the troop menu first, then gives it the visited friend's cached user data. If
	/// the friend or its data is missing from the cache, the troop menu opens without display data
	/// set.
	/// </summary>
	private void			OnCompleteFriendVisitUser(HttpPacket httpPacket)
	{
		MainMenuBase nextMenu = MainMenu.GoMainMenuBaseDirect(TroopMenuPrefabs, this);
		if (nextMenu == null)
			return;
		TroopMenu nextTroopMenu = (TroopMenu)nextMenu;
		if (nextTroopMenu == null)
			return;

		ulong friendUserId = (ulong)httpPacket.ParamObject;
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        List<AttackOnFriends.FriendInfo> friendsInfos = attackOnFriends.GetFriendsInfos();
        AttackOnFriends.FriendInfo visitedFriendInfo = friendsInfos.Find(x => x.user_id == friendUserId);
        if (visitedFriendInfo == null)
            return;

		if (visitedFriendInfo.friend_user_data == null)
			return;
		
		nextTroopMenu.SetDisplayUserData(visitedFriendInfo.friend_user_data, null);
	}
    
	/// <summary>
	/// Whole days, truncated: 190000 seconds is about 2.2 days and returns 2, and anything under
	/// 86400 seconds returns 0.
	/// </summary>
	public int			SecondsToDays(float seconds)
	{
		float days = seconds / 60.0f / 60.0f / 24.0f;

		return (int)days;
	}

	/// <summary>
	/// Toggles the new-request badge on the accept tab button.
	/// </summary>
	private void			SetNewRequestedFriendIcon(bool displayNewIcon)
	{
		GameObjectActiveSetter.SetActive(transform, "TabMenu/TabButtons/FriendAcceptTab/NewIcon", displayNewIcon);
	}
}
