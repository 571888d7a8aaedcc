/*
 * Runs the chat screen: each frame it polls GUI and touch-scroller input, feeds on-screen keyboard
 * text into either the chat draft or the channel dialog, and rebuilds the chat lines whenever the
 * revision kept by AttackOnChatting changes. Received messages become localized lines through the
 * format settings and are laid out top to bottom ChatLineInterval apart. The scroller follows the
 * tail unless the user is touching it. Start must run first, since it loads the guide text, finds
 * the scroller and installs the packet delegate that keeps JoinedRoom in step with joined-room
 * packets. Sending and joining also go through the AttackOnChatting singleton.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class ChattingMenu : MainMenuBase
{
	// Settings.
	public int ChatLineInterval = 0;
	/// <summary>
	/// Each format is localized through MultiLanguage.ToText and then filled by string.Format; this
	/// one takes the user name as {0} and the chat text as {1}.
	/// </summary>
	public string ChatTextFormat = string.Empty;
	/// <summary>
	/// Filled with user name, product name, character full name and star level as {0} to {3}.
	/// </summary>
	public string GotCharacterTextFormat = string.Empty;
	/// <summary>
	/// Filled with user name, weapon name and star level as {0} to {2}.
	/// </summary>
	public string GotWeaponTextFormat = string.Empty;
	/// <summary>
	/// Filled with user name and room id; chat_existed_room_users messages use this format too.
	/// </summary>
	public string UserJoinedRoomTextFormat = string.Empty;
	/// <summary>
	/// Filled with user name as {0} and room id as {1}.
	/// </summary>
	public string UserLeavedRoomTextFormat = string.Empty;

	// Settings.
	public string ChattingGuideText = string.Empty;

	/// <summary>
	/// Room number shown on the channel button as "Ch." plus the number; set from AttackOnChatting
	/// in Start, when joining a channel, and when a joined-room packet names this user.
	/// </summary>
	public int JoinedRoom = 0;

	// TouchScroller.
	TouchScroller TouchScroller_Chatting = null;

	// For updating.
	MultiLanguage.ProperLangText ChattingGuideMultiText = null;
	GameObject ChattingLinesObject = null;
	GameObject ChannelDialogObject = null;
	/// <summary>
	/// Last chat revision drawn; RefreshUi rebuilds only when AttackOnChatting reports a different
	/// value, so nothing is built while its revision still equals the starting 0.
	/// </summary>
	int ChatInternalRevision = 0;
	string ChattingInputText = string.Empty;
	string ChattingChannelText = string.Empty;
	/// <summary>
	/// Cleared while the scroller is touched and set again once it is released within its bounds;
	/// while set, a rebuild jumps to the tail.
	/// </summary>
	bool IsAutoScroll = true;

	// Text input type.
	enum TEXT_INPUT_TYPE
	{
		NONE = 0,
		CHATTING,
		CHANNEL,
	}

	/// <summary>
	/// Tells UpdateKeyboardInput whether the open keyboard edits the chat draft or the channel
	/// number.
	/// </summary>
	TEXT_INPUT_TYPE TextInputType = TEXT_INPUT_TYPE.NONE;

	// For touch screen keyboards.
	TouchScreenKeyboard TouchKeyboard = null;

	// Use this for initialization.
	public override void Start() {
		// The guide text and scroller looked up here are used by every Update; the delegate is
		// installed before the joined room is read, so joined-room packets that arrive later
		// update JoinedRoom.
		base.Start();

		// Refresh user data for just in case.
		GameInfo.RefreshLocalUserDataOnEnter();

		this.ChattingGuideMultiText = MultiLanguage.ToText(gameObject, this.ChattingGuideText);

		this.TouchScroller_Chatting = gameObject.GetComponent<TouchScroller>();

		SpawnSubMenuTopBar();

		// Install recv packet delegate.
		AttackOnChatting AoC = AttackOnChatting.GetAttackOnChatting();
		AoC.SetRecvPacketDelegate(OnRecvPacketDelegate);

		// Set initial joined room.
		JoinedRoom = AoC.GetJoinedRoom();
	}

	void LateUpdate() {
		// Runs after every Update call of the frame, so the sort also covers lines spawned by
		// RefreshUi in that frame.
		LevelManager.SortAllRenderers();
	}

	// Update is called once per frame.
	void Update() {
		// Keyboard text is fitted and stored before the label is redrawn and the lines are
		// rebuilt; the auto-scroll flag set below is read by RefreshUi only on the next frame.
		CheckUiInput();
		UpdateKeyboardInput();
		UpdateChattingInputText();

		RefreshUi();

		// Auto scrolling if buttom.
		if (this.TouchScroller_Chatting != null) {
			// Get self touch state.
			if (this.TouchScroller_Chatting.GetTouchState() == TouchScroller.TOUCH_STATE.UNTOUCH) {
				// Check scroll is out of bounds.
				if (this.TouchScroller_Chatting.IsOutOfScrollerBounds() == false) {
					IsAutoScroll = true;
				}
			}
			else {
				// User touch is prior.
				IsAutoScroll = false;
			}
		}
	}

	void UpdateChattingInputText() {
		// An empty draft shows the localized guide text instead of a blank label.
		if (ChattingInputText == string.Empty) {
			TextMeshSetter.SetText(transform, "ChattingInput/InputText", this.ChattingGuideMultiText);
		}
		else {
			TextMeshSetter.SetText(transform, "ChattingInput/InputText", ChattingInputText);
		}
	}

	void UpdateChattingChannelInputText() {
		// Does nothing when no channel dialog has been spawned or the dialog lacks
		// Dialog_InputChattingChannel.
		if (ChannelDialogObject == null) {
			return;
		}

		Dialog_InputChattingChannel shortId = ChannelDialogObject.GetComponent<Dialog_InputChattingChannel>();
		if (shortId == null) {
			return;
		}

		shortId.SetChannelText(ChattingChannelText);
	}

	void CheckUiInput() {
		// Check gui button.
		if (GuiManager.CheckGuiInput("MenuButton", OnButton)) {
			// The dialog is closed.
			return;
		}

		// Check touch scroller input if can.
		if (this.TouchScroller_Chatting != null) {
			// Skipped in a frame where the GUI button check already returned true.
			this.TouchScroller_Chatting.CheckUiInput();
		}
	}

	public void OnButton(GuiButton guiButton
			, bool buttonDown
			, System.Object paramObject) {
		// Button down already processed in GuiManager.
		if (buttonDown) {
			// Only the release of a button triggers an action.
			return;
		}

		OnButtonUp(guiButton);
	}

	public void OnButtonUp(GuiButton button) {
		// Ids other than the two below fall back to the base menu's handling.
		switch (button.ButtonId) {
			case "ChannelButton":
				OnChannelButton(button);
				break;

			case "ChattingInputButton":
				OnChattingInputButton(button);
				break;

			default:
				// Do default action.
				base.OnButtonUp(button);
				break;
		}
	}

	/// <summary>
	/// Each press spawns a fresh unparented dialog from the menu's hidden Prefabs child, and its
	/// buttons are routed back to OnDialogButton.
	/// </summary>
	void OnChannelButton(GuiButton button) {
		// Spawn channel input dialog.
		ChannelDialogObject = SpawnHiddenPrefab(
				"Dialog_InputChattingChannelPrefab"
				, "Dialog_InputChattingChannel");
		// Nothing happens when the prefab is not under Prefabs.
		if (ChannelDialogObject == null) {
			return;
		}

		// Install dialog button delegate.
		DialogBase dialogBase = ChannelDialogObject.GetComponent<DialogBase>();
		dialogBase.SetCaller(gameObject);
		dialogBase.SetDialogButtonDelegate(OnDialogButton);
	}

	void OnChannelInputButton(GuiButton button) {
		TextInputType = TEXT_INPUT_TYPE.CHANNEL;

		// Opens a number pad prefilled with the current channel text; UpdateKeyboardInput polls it
		// every frame.
		TouchKeyboard = TouchScreenKeyboard.Open(ChattingChannelText
				, TouchScreenKeyboardType.NumberPad);
	}

	void RefreshUi() {
		// Check chat revision.
		AttackOnChatting AoC = AttackOnChatting.GetAttackOnChatting();
		if (ChatInternalRevision == AoC.GetChatInternalRevision()) {
			return;
		}

		// Update revision.
		ChatInternalRevision = AoC.GetChatInternalRevision();

		// Spawn chatting lines.
		SpawnChattingLinesGroup();

		// Refresh channel button.
		RefreshChannelButtonText();

		// Tail scroll if enabled.
		if (IsAutoScroll) {
			// Uses the flag left by the previous frame's Update, so new messages scroll into view
			// unless the user was dragging.
			if (this.TouchScroller_Chatting != null) {
				this.TouchScroller_Chatting.SetScrollingPointAsFittingToTailBounds();
			}
		}
	}

	// Make message to chatting text.
	public MultiLanguage.ProperLangText MakeMessageToChattingText(
			AttackOnChatting.Message message) {
		// Stays null for an unknown packet id, and the weapon and character cases return null when
		// a prefab is not found.
		MultiLanguage.ProperLangText chattingText = null;

		// Make message text.
		switch (message.packet_id) {
			case "chat_text":
			{
				AttackOnChatting.MessageChat msgChat =
						(AttackOnChatting.MessageChat)message;
				// The format is localized with this component's gameObject, and the filled string
				// replaces Text on that same object.
				chattingText = MultiLanguage.ToText(gameObject, ChatTextFormat);
				chattingText.Text = string.Format(chattingText.Text
						, msgChat.user_name
						, msgChat.text
						);
				break;
			}

			case "chat_got_character":
			{
				// For server side message.
				AttackOnChatting.MessageGotCharacter msgGotCharacter =
						(AttackOnChatting.MessageGotCharacter)message;
				chattingText = MultiLanguage.ToText(gameObject, GotCharacterTextFormat);

				// Find product text.
				ProductFactory productFactory = ProductFactory.GetFactory();
				// Product and character lookups are null-checked, like the weapon lookup below.
				Product product = productFactory.FindPrefabComponent
						<Product>(msgGotCharacter.product_id);
				if (product == null) {
					return null;
				}
				string productTypeText = product.FindProductName().Text;

				// Character text.
				CharacterFactory factory = CharacterFactory.GetFactory();
				// The character id is first mapped to a prefab name through the rules; that prefab
				// then supplies the full name for the given star level.
				string character_info_name = Rules.GetRules().characters_ids
						.FindCharacterInfoName(msgGotCharacter.character_info_id);
				CharacterInfo CharacterObject = factory.FindPrefabComponent
						<CharacterInfo>(character_info_name);
				if (CharacterObject == null) {
					return null;
				}
				string characterText = CharacterObject.FindCharacterFullName(
						msgGotCharacter.star_level).Text;

				chattingText.Text = string.Format(chattingText.Text
						, msgGotCharacter.user_name
						, productTypeText
						, characterText
						, msgGotCharacter.star_level
						);
				break;
			}

			case "chat_got_weapon":
			{
				// For server side message.
				AttackOnChatting.MessageGotWeapon msgGotWeapon =
						(AttackOnChatting.MessageGotWeapon)message;
				chattingText = MultiLanguage.ToText(gameObject, GotWeaponTextFormat);

				// Find item text.
				ItemFactory itemFactory = ItemFactory.GetFactory();
				Item_Weapon item = itemFactory.FindPrefabComponent<Item_Weapon>(
						msgGotWeapon.item_name_id);
				if (item == null) {
					return null;
				}
				string itemText = item.GetItemNameText().Text;

				chattingText.Text = string.Format(chattingText.Text
						, msgGotWeapon.user_name
						, itemText
						, msgGotWeapon.star_level
						);
				break;
			}

			case "chat_leaved_room":
			{
				AttackOnChatting.MessageLeavedRoom msgLeavedRoom =
						(AttackOnChatting.MessageLeavedRoom)message;
				chattingText = MultiLanguage.ToText(gameObject, UserLeavedRoomTextFormat);
				chattingText.Text = string.Format(chattingText.Text
						, msgLeavedRoom.user_name
						, msgLeavedRoom.room_id
						);
				break;
			}

			case "chat_joined_room":
			{
				AttackOnChatting.MessageJoinedRoom msgJoinedRoom =
						(AttackOnChatting.MessageJoinedRoom)message;
				chattingText = MultiLanguage.ToText(gameObject, UserJoinedRoomTextFormat);
				chattingText.Text = string.Format(chattingText.Text
						, msgJoinedRoom.user_name
						, msgJoinedRoom.room_id
						);
				break;
			}

			case "chat_existed_room_users":
			{
				AttackOnChatting.MessageExistedRoomUser msgJoinedRoom =
						(AttackOnChatting.MessageExistedRoomUser)message;
				// Users already present in a room are announced with the same text as a user
				// joining.
				chattingText = MultiLanguage.ToText(gameObject, UserJoinedRoomTextFormat);
				chattingText.Text = string.Format(chattingText.Text
						, msgJoinedRoom.user_name
						, msgJoinedRoom.room_id
						);
				break;
			}
		}

		return chattingText;
	}

	// This method do not attach to parent.
	GameObject SpawnHiddenPrefab(string path, string spawnedName) {
		// Find spawn prefab.
		Transform prefabTransform = transform.Find("Prefabs/" + path);
		if (prefabTransform == null) {
			return null;
		}

		// Spawn.
		GameObject spawnObject = GameObject.Instantiate(prefabTransform.gameObject) as GameObject;
		spawnObject.name = spawnedName;
		return spawnObject;
	}

	void SpawnChattingLinesGroup() {
		// Delete first.
		if (ChattingLinesObject != null) {
			// The old group and every line under it are destroyed, so each rebuild starts from an
			// empty list.
			Destroy(ChattingLinesObject);
		}
		if (this.TouchScroller_Chatting == null) {
			return;
		}

		// Spawn ChatGroup Group.
		ChattingLinesObject = SpawnHiddenPrefab("ChatGroupPrefab", "ChatGroup");
		if (ChattingLinesObject == null) {
			return;
		}

		// Register touch scroller delegate.
		this.TouchScroller_Chatting.SetScrollingTouchButton(ChattingLinesObject);
		this.TouchScroller_Chatting.SetTouchScrollerButtonDelegate(OnTouchScrollerButton);

		GuiRegionManager.ActiveRegion(
				this.TouchScroller_Chatting.PanelRegion, true);

		// Get chatting message list.
		AttackOnChatting AoC = AttackOnChatting.GetAttackOnChatting();
		List<AttackOnChatting.Message> messageList =
				AoC.GetMessageList();

		// Variables.
		Vector3 chatLinePos = Vector3.zero;

		// Spawn ChatLines.
		for (int i=0; i<messageList.Count; i++) {
			AttackOnChatting.Message message = messageList[i];

			// Convert message to chatting text.
			MultiLanguage.ProperLangText chatLineText = MakeMessageToChattingText(message);

			// Spawn chat line.
			GameObject spawnObject = SpawnHiddenPrefab("ChatLinePrefab", "ChatLine" + i);
			if (spawnObject == null) {
				// A missing line prefab ends the rebuild, keeping the lines built so far and
				// setting no new scrolling size.
				return;
			}

			// Set UI.
			TextMeshSetter.SetText(spawnObject.transform, chatLineText);
			// Lines go down from y 0 in message order, each ChatLineInterval below the previous;
			// with an interval of 30 and five messages they sit at 0 to -120, and the scrolling
			// size set after the loop is 150.
			LeftTopUi.SetPivotPositionAt(spawnObject, chatLinePos);

			// Attach.
			LocalTransformData.AttachKeepingLocal(
					spawnObject.transform, ChattingLinesObject.transform);

			// Next.
			chatLinePos.y -= ChatLineInterval;
		}

		// Set scrolling size.
		this.TouchScroller_Chatting.SetScrollingSize(
				messageList.Count * ChatLineInterval);
	}

	protected override void DestroyAllMenuObjects() {
		// Turns off the scroller's GUI region and destroys the chat group and any channel dialog
		// before the base cleanup.
		if (this.TouchScroller_Chatting != null) {
			GuiRegionManager.ActiveRegion(
					this.TouchScroller_Chatting.PanelRegion, false);
		}

		if (ChattingLinesObject != null) {
			Destroy(ChattingLinesObject);
		}
		if (ChannelDialogObject != null) {
			Destroy(ChannelDialogObject);
		}

		base.DestroyAllMenuObjects();
	}

	public override void SetActiveMenu(bool activeMenu) {
		// Backup active.
		if (activeMenu == false) {
			// When hiding, the chat group and the scroller region are backed up before the base
			// method runs.
			BackupActiveObject(ChattingLinesObject);
			if (this.TouchScroller_Chatting != null) {
				BackupRegion(this.TouchScroller_Chatting.PanelRegion);
			}
		}

		// Do base proecss finally.
		base.SetActiveMenu(activeMenu);
	}

	/// <summary>
	/// Polls the open keyboard each frame: cancelling drops it and keeps the last stored text,
	/// edits are fitted and written back to the keyboard, and finishing stores the final text.
	/// </summary>
	void UpdateKeyboardInput() {
		switch (TextInputType) {
			default:
			case TEXT_INPUT_TYPE.NONE:
				break;

			case TEXT_INPUT_TYPE.CHATTING:
			{
				if (TouchKeyboard != null) {
					// Check cancel.
					if (TouchKeyboard.wasCanceled) {
						TouchKeyboard = null;
						return;
					}

					// Compute fitting text for just in case.
					TouchKeyboard.text
							= ComputeFittingChattingInputText(TouchKeyboard.text);

					// Do not update channel here.
					if (TouchKeyboard.active) {
						// While the keyboard is open, the draft label follows every keystroke.
						ChattingInputText = TouchKeyboard.text;
						UpdateChattingInputText();
					}

					// Check text input end.
					if (TouchKeyboard.done) {
						ChattingInputText = TouchKeyboard.text;
						UpdateChattingInputText();
						TouchKeyboard = null;

						// Send chatting text.
						SendChattingText();
						// The draft is cleared after sending, and the UpdateChattingInputText call
						// later in Update shows the guide text again.
						ChattingInputText = string.Empty;
						return;
					}
				}
				break;
			}

			// Channel text is limited to four digits; finishing only stores it, and joining waits
			// for the dialog's OkButton.
			case TEXT_INPUT_TYPE.CHANNEL:
			{
				if (TouchKeyboard != null) {
					// Check cancel.
					if (TouchKeyboard.wasCanceled) {
						TouchKeyboard = null;
						return;
					}

					// Compute fitting text for just in case.
					TouchKeyboard.text
							= ComputeFittingChannelInputText(TouchKeyboard.text);

					if (TouchKeyboard.active) {
						ChattingChannelText = TouchKeyboard.text;
						UpdateChattingChannelInputText();
					}

					// Check text input end.
					if (TouchKeyboard.done) {
						ChattingChannelText = TouchKeyboard.text;
						UpdateChattingChannelInputText();
						TouchKeyboard = null;

						// Do not nothing.
						return;
					}
				}
				break;
			}
		}
	}

	string ComputeFittingChattingInputText(string inputText) {
		// Text unchanged since the last stored draft skips the fitting call.
		if (ChattingInputText == inputText) {
			return inputText;
		}

		// Try compute fitting text.
		Transform textTransform = transform.Find("ChattingInput/InputText");
		if (textTransform == null) {
			return inputText;
		}
		// Fits the text to the InputText label; when that label is missing, the text is kept as
		// is.
		return TextMeshSetter.ComputeFittingText(
				textTransform.gameObject, inputText);
	}

	/// <summary>
	/// Keeps digits only, then cuts to four: "a12-345x" becomes "12345" and then "1234".
	/// </summary>
	string ComputeFittingChannelInputText(string inputText) {
		// Number only.
		inputText = Regex.Replace(inputText, "[^0-9]", string.Empty);

		// 4 digit.
		if (4 < inputText.Length) {
			inputText = inputText.Substring(0, 4);
		}

		return inputText;
	}

	void OnChattingInputButton(GuiButton button) {
		TextInputType = TEXT_INPUT_TYPE.CHATTING;

		// Opens the default keyboard prefilled with any unsent draft.
		TouchKeyboard = TouchScreenKeyboard.Open(ChattingInputText
				, TouchScreenKeyboardType.Default);
	}

	void SendChattingText() {
		// An empty draft, including one the user cleared, sends nothing.
		if (ChattingInputText == string.Empty) {
			return;
		}

		// Prepare to send.
		if (this.TouchScroller_Chatting != null) {
			// Jumping to the tail and re-enabling auto-scroll keeps the tail in view on the next
			// rebuild.
			this.TouchScroller_Chatting.SetScrollingPointAsFittingToTailBounds();
			IsAutoScroll = true;
		}

		// Send text.
		AttackOnChatting AoC = AttackOnChatting.GetAttackOnChatting();
		AoC.SendChattingText(ChattingInputText);
	}

	void OnTouchScrollerButton(TouchScroller touchScroller
			, GuiButton button, bool buttonDown, System.Object paramObject) {
		// Button down already processed in TouchScroller.
		if (buttonDown) {
			return;
		}

		// Releases on scroller buttons are handled like ordinary menu buttons.
		OnButton(button, buttonDown, paramObject);
	}

	void OnGUI() {
	}

	// Input chatting channel.
	public void OnDialogButton(DialogBase dialog
			, GuiButton guiButton, bool buttonDown) {
		// Button down already processed.
		if (buttonDown) {
			return;
		}

		switch (guiButton.ButtonId) {
			case "ChannelInputButton":
				OnChannelInputButton(guiButton);
				break;

			case "OkButton":
			{
				// Parse.
				int channelNo = 0;
				// Empty or non-numeric text parses to 0, and channel 0 is never joined; "0012"
				// joins channel 12.
				int.TryParse(ChattingChannelText, out channelNo);
				if (channelNo != 0) {
					JoinChattingChannel(channelNo);
				}

				// Cancel dialog.
				dialog.CloseDilaog();
				// The dialog closes and keyboard routing resets whether or not a channel was
				// joined.
				TextInputType = TEXT_INPUT_TYPE.NONE;
				break;
			}

			// Cancel discards the typed number without joining and closes the dialog.
			case "CancelButton":
				// Back to empty text.
				ChattingChannelText = string.Empty;

				// Cancel dialog.
				dialog.CloseDilaog();
				break;
		}
	}

	void JoinChattingChannel(int channelNo) {
		AttackOnChatting AoC = AttackOnChatting.GetAttackOnChatting();
		// JoinedRoom is set at once, but the button text changes only at the next rebuild in
		// RefreshUi.
		AoC.JoinRoom(channelNo);

		// For UI.
		JoinedRoom = channelNo;
	}

	void OnRecvPacketDelegate(AttackOnChatting.Message msg) {
		// Only joined-room packets about this user change JoinedRoom; other packets and other
		// users are ignored here.
		if (msg.packet_id == "chat_joined_room") {
			AttackOnChatting.MessageJoinedRoom msgJoinedRoom =
					(AttackOnChatting.MessageJoinedRoom)msg;

			// Is me?
			if (GameInfo.GetMyUserId() == msgJoinedRoom.user_id) {
				JoinedRoom = ((AttackOnChatting.MessageJoinedRoom)msg).room_id;
			}
		}
	}

	void RefreshChannelButtonText() {
		// Room 12 shows as "Ch.12".
		TextMeshSetter.SetText(transform, "ChannelButton/ButtonText"
				, "Ch." + JoinedRoom.ToString());
	}

	public static MultiLanguage.ProperLangText StaticMakeMessageToChattingText(
			AttackOnChatting.Message message) {
		// Formats with the ChattingMenu prefab's settings and gameObject, so no open chatting menu
		// is needed.
		OutgamePrefabFactory factory = OutgamePrefabFactory.GetFactory();
		ChattingMenu chattingMenu = factory.FindPrefabComponent
				<ChattingMenu>("ChattingMenu");
		return chattingMenu.MakeMessageToChattingText(message);
	}
}
