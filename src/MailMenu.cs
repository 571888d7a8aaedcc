/*
 * Shows the player's mailbox as a scrolling list and lets them claim mails one by one or all at
 * once. Start wires the TouchScroller and calls RequestMails, which either polls the server or
 * uses AttackOnMail's cached list. OnCompletedPollingMails copies those mails into ServerMails,
 * and SpawnDisplayMails rebuilds every row from that list. Accept requests go to the game server.
 * Their result callbacks update the user data, drop claimed mails from ServerMails and from
 * AttackOnMail, rebuild the rows and tell any open ShopMenu and TroopMenu to refresh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MailMenu : MainMenuBase {
    public const int MaxProductButtons = 18;
    /// <summary>
    /// Vertical gap between rows in local units. Row N is lowered by N times this value, and the
    /// scroll size is the row count times it.
    /// </summary>
    public float MailListInterval = 0;

	public string EventMailTextFormat;
	public string ShopMailTextFormat;
	
	/// <summary>
	/// Templates for MultiLanguage.ToText, then string.Format. ShopMailTextFormat takes the display
	/// name. ProductFrom takes name and sender. ProductMessage takes name and body.
	/// ProductFromMessage takes name, sender and body. Message takes only the body, and FromMessage
	/// takes sender and body.
	/// </summary>
	public string MailTypeProductFromTextFormat;
	public string MailTypeProductFromMessageTextFormat;
	public string MailTypeProductMessageTextFormat;
	public string MailTypeMessageTextFormat;
	public string MailTypeFromMessageTextFormat;

	/// <summary>
	/// Must contain a "MailLine" row template and a "MailGroup" container template as children, or
	/// SpawnDisplayMails builds nothing.
	/// </summary>
	public GameObject MailDialogPrefabs = null;
	public GameObject AcceptAllMailsPrefab = null;

	GameObject OwnerObject = null;
	/// <summary>
	/// The live container holding every row; it is destroyed and re-instantiated on each rebuild.
	/// </summary>
	GameObject MailGroupObject = null;

	TouchScroller TouchScrollerComponent = null;

	/// <summary>
	/// Local working list that rows, accept-all and removal all read. Entries are DeepCopy results,
	/// not the entries AttackOnMail returns.
	/// </summary>
	List<AttackOnMail.ServerMail> ServerMails = new List<AttackOnMail.ServerMail>();
	bool MailUpdateIsEnable = true;

	public override void  Start()
	{
		base.Start();

		GameInfo.RefreshLocalUserDataOnEnter();

		// The TouchScroller must sit on the same object. Its delegate routes presses on scrolled
		// buttons into OnButtonUp.
		TouchScrollerComponent = GetComponent<TouchScroller>();
		TouchScrollerComponent.SetTouchScrollerButtonDelegate(this.OnTouchScrollerButton);

		GuiRegionManager.ActiveRegion( TouchScrollerComponent.PanelRegion, true );

		RefreshCharacterWealthInfo();

	    SpawnSubMenuTopBar();

		RequestMails();
	}

	void LateUpdate()
	{
		LevelManager.SortAllRenderers();
	}

	// Update is called once per frame
	void Update () {
		if ( TouchScrollerComponent != null )
		{
			// Scroller input is checked before the fixed menu buttons each frame.
			TouchScrollerComponent.CheckUiInput();
		}

		CheckMenuUiInput();
	}

	bool CheckMenuUiInput()
	{
		return GuiManager.CheckGuiInput( "MenuButton", OnButton );
	}
	public void SetOwnerObject(GameObject ownerObject)
	{
		this.OwnerObject = ownerObject;
	}

	private string GetProductId( Product product )
	{
		return product.gameObject.name;
	}

	private MultiLanguage.ProperLangText GetProductDisplayName( Product product )
	{
		return product.FindMailName();
	}

	/// <summary>
	/// Clones the product's "SmallBoxIcon" child under the row's icon slot, keeping its local
	/// transform; a product with no such child simply gets no icon.
	/// </summary>
	private void AttachProductIcon( Product product, Transform parentTransform )
	{
		Transform iconTransform = product.gameObject.transform.Find("SmallBoxIcon");
		if ( null == iconTransform )
		{
			return;
		}

		GameObject iconObject = (GameObject)UnityEngine.Object.Instantiate( iconTransform.gameObject );
		if ( null == iconObject )
		{
			return;
		}

		iconObject.name = "SmallBoxIcon";
		LocalTransformData.AttachKeepingLocal( iconObject.transform, parentTransform );
	}

	private void AttachItemIcon( string itemId, Transform parentTransform )
	{
		ItemFactory itemFactory = ItemFactory.GetFactory();
		if ( null == itemFactory )
		{
			return;
		}

		// FindPrefabIndex returns -1 for an unknown id, in which case no icon is attached.
		int itemPrefabIndex = itemFactory.FindPrefabIndex( itemId );
		if ( -1 == itemPrefabIndex )
		{
			return;
		}

		Item item = itemFactory.GetItem( itemPrefabIndex );
		Transform iconTransform = item.gameObject.transform.Find("SmallBoxIcon");
		if ( null == iconTransform )
		{
			return;
		}

		GameObject iconObject = UnityEngine.Object.Instantiate( iconTransform.gameObject ) as GameObject;
		if ( null == iconObject )
		{
			return;
		}

		iconObject.name = "SmallBoxIcon";
		LocalTransformData.AttachKeepingLocal( iconObject.transform, parentTransform );
	}


	private void SetActiveMailUpdate( bool activeMailUpdate )
	{
		MailUpdateIsEnable = activeMailUpdate;
	}

	private void RequestMails()
	{
		AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();
		if ( null == attackOnMail )
		{
			return;
		}

		// A non-null packet means a poll request went out. A delegate appended to the root then
		// calls OnCompletedPollingMails, and the wait dialog tracks that last child packet.
		HttpPacket httpPacket = attackOnMail.PollingMails();
        if (httpPacket != null)
        {
            HttpToGameServer.GetRootHttpPacket().SendDelegatePacket(OnCompletedPollingMails, null, null);
            HttpEventDialog httpEventDialogComponent = HttpEventDialog.CreateHttpEventDialog();
            httpEventDialogComponent.AddPostingObject(HttpToGameServer.GetRootHttpPacket().GetLastChildPacket().gameObject);
        }
        // cache based fetch
        else
        {
            OnCompletedPollingMails(null);
        }
	}

	private void OnCompletedPollingMails( HttpPacket httpPacket )
	{
		AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();

		// Cleared first so repeated polls replace the rows instead of duplicating them.
		ServerMails.Clear();
		List<AttackOnMail.ServerMail> serverMails = attackOnMail.GetServerMails();
		foreach ( AttackOnMail.ServerMail serverMail in serverMails )
		{
			ServerMails.Add( serverMail.DeepCopy() );
		}

		SpawnDisplayMails();
	}

	private void SpawnDisplayMails()
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();

		// The previous container is destroyed before any early return, so a rebuild that bails out
		// leaves no stale rows.
		if ( null != MailGroupObject )
		{
			UnityEngine.Object.Destroy( MailGroupObject );
			MailGroupObject = null;
		}

		if ( null == TouchScrollerComponent )
		{
			return;
		}

		if ( null == MailDialogPrefabs )
		{
			return;
		}

		Transform lineTransform = MailDialogPrefabs.transform.Find("MailLine");
		if ( null == lineTransform )
		{
			return;
		}

		GameObject mailLineObject = lineTransform.gameObject;
		if ( null == mailLineObject )
		{
			return;
		}

		Transform groupTransform = MailDialogPrefabs.transform.Find("MailGroup");
		if ( null == groupTransform )
		{
			return;
		}

		MailGroupObject = UnityEngine.Object.Instantiate( groupTransform.gameObject ) as GameObject;
		// The new container is placed at this menu's own "MailGroup" child and handed to the
		// scroller, which moves it.
		MailGroupObject.transform.position = this.transform.Find("MailGroup").position;

		TouchScrollerComponent.SetScrollingTouchButton( MailGroupObject );

		ProductFactory productFactory = ProductFactory.GetFactory();
		if ( null == productFactory )
		{
			return;
		}

		ItemFactory itemFactory = ItemFactory.GetFactory();
		if ( null == itemFactory )
		{
			return;
		}

		Transform noMailText = this.transform.Find("NoMailText");
		if ( null != noMailText )
		{
			// The "no mail" text depends on ServerMails.Count, so it stays hidden when mails exist
			// even if all of them are skipped below.
			if ( ServerMails.Count == 0 )
			{
				noMailText.gameObject.SetActive(true);
			}
			else
			{
				noMailText.gameObject.SetActive(false);
			}
		}

		int mailIndex = 0;
		foreach ( AttackOnMail.ServerMail mail in ServerMails )
		{
			Product findedProduct = null;
			Item findedItem = null;
			int serverProductItemCount = 0;

			// Ordinary mails must name a product ProductFactory knows, or the row is skipped
			// entirely. "ServerProduct" mails carry their item in SingleServerProductItem instead.
			if ( mail.product_id != "ServerProduct" )
			{
				findedProduct = productFactory.FindProduct( mail.product_id );
				if ( null == findedProduct )
				{
					CDebug.Log( "not exist product id:" + mail.product_id );
					continue;
				}
			}
			else if ( null != mail.SingleServerProductItem )
			{
				// An unknown item id (-1) does not skip the row. It is shown with an empty
				// displayId and no icon.
				int itemIndex = itemFactory.FindPrefabIndex( mail.SingleServerProductItem.item_name_id );
				if ( -1 != itemIndex )
				{
					findedItem = itemFactory.GetItem(itemIndex);
					serverProductItemCount = mail.SingleServerProductItem.item_count;

					if ( null == findedItem )
					{
						CDebug.Log( "not exist server product item id." );
						CDebug.Log("mail.SingleServerProductItem.item_name_id:" + mail.SingleServerProductItem.item_name_id);
						continue;
					}
				}
			}

			GameObject mailObject = UnityEngine.Object.Instantiate( mailLineObject ) as GameObject;
			mailObject.name = "Mail" + mailIndex;
			// make position
			Vector3 mailPosition = mailObject.transform.localPosition;
			// With MailListInterval 1.5, the third built row (index 2) sits 3.0 below the
			// template's y.
			mailPosition.y -= MailListInterval*mailIndex;
			mailObject.transform.localPosition = mailPosition;

			// mailIndex grows only for rows that reach the end of the loop, so skipped mails leave
			// no gap in names or spacing.
			LocalTransformData.AttachKeepingLocal( mailObject.transform, MailGroupObject.transform );

			Transform mailInfoTransform = mailObject.transform.Find("MailText");
			if ( null == mailInfoTransform )
			{
				continue;
            }

            // Stays empty when there is no product or item, which selects the message-only or
            // empty branches below.
            string displayId = string.Empty;

            if (findedProduct != null)
            {
                displayId = GetProductDisplayName(findedProduct).Text;
            }
            else if ( findedItem != null )
            {
                displayId = findedItem.MakeToProductName( serverProductItemCount ).Text;
            }

            // from shop mail
            if (mail.from_id == 1)
            {
                MultiLanguage.ProperLangText mailText = MultiLanguage.ToText(gameObject, ShopMailTextFormat);
                mailText.Text = string.Format(mailText.Text, displayId);

                TextMeshSetter.SetText(mailInfoTransform, mailText);
            }
            else if (displayId != string.Empty && mail.message != string.Empty)
            {
                /* 아이템이랑 메시지 둘다 있을때 */
                if (mail.from_id < 5)
                {
                    // The message is JSON text after tag replacement. FindMatchedText picks the
                    // text for the current gameInfo.Language, with "kor" passed as its third
                    // argument.
                    JSONObject message = new JSONObject(LanguageText.ReplaceSpecialTagToCharacters(mail.message));
                    string bodyMessage = MultiMessage.FindMatchedText(message, gameInfo.Language, "kor");

                    MultiLanguage.ProperLangText mailText = MultiLanguage.ToText(gameObject, MailTypeProductMessageTextFormat);
                    mailText.Text = string.Format(mailText.Text, displayId, bodyMessage);

                    TextMeshSetter.SetText(mailInfoTransform, mailText);
                }
                else
                {
                    JSONObject message = new JSONObject(LanguageText.ReplaceSpecialTagToCharacters(mail.message));
                    string bodyMessage = MultiMessage.FindMatchedText(message, gameInfo.Language, "kor");

                    MultiLanguage.ProperLangText mailText = MultiLanguage.ToText(gameObject, MailTypeProductFromMessageTextFormat);
                    mailText.Text = string.Format(mailText.Text, displayId, mail.from_name, bodyMessage);

                    TextMeshSetter.SetText(mailInfoTransform, mailText);
                }
            }
            /* 아이템만 있을때 */
            else if (displayId != string.Empty)
            {
                MultiLanguage.ProperLangText mailText = MultiLanguage.ToText(gameObject, MailTypeProductFromTextFormat);
                mailText.Text = string.Format(mailText.Text, displayId, mail.from_name);

                TextMeshSetter.SetText(mailInfoTransform, mailText);
            }
            /* 메세지만있을때*/
            else if (mail.message != string.Empty)
            {
                if (mail.from_id < 5)
                {
                    JSONObject message = new JSONObject(LanguageText.ReplaceSpecialTagToCharacters(mail.message));
                    string bodyMessage = MultiMessage.FindMatchedText(message, gameInfo.Language, "kor");

                    MultiLanguage.ProperLangText mailText = MultiLanguage.ToText(gameObject, MailTypeMessageTextFormat);
                    mailText.Text = string.Format(mailText.Text, bodyMessage );
                    TextMeshSetter.SetText(mailInfoTransform, mailText);
                }
                else
                {
                    JSONObject message = new JSONObject(LanguageText.ReplaceSpecialTagToCharacters(mail.message));
                    string bodyMessage = MultiMessage.FindMatchedText(message, gameInfo.Language, "kor");

                    MultiLanguage.ProperLangText mailText = MultiLanguage.ToText(gameObject, MailTypeFromMessageTextFormat);
                    mailText.Text = string.Format(mailText.Text, mail.from_name, bodyMessage);
                    TextMeshSetter.SetText(mailInfoTransform, mailText);
                }
            }
            else
            {
                // This fallback text is set directly, not through a localized format.
                TextMeshSetter.SetText( mailInfoTransform, "empty mail" );
            }

            Transform itemIconTransform = mailObject.transform.Find("Item_Icon");
            if (itemIconTransform != null)
            {
                if (findedProduct != null)
                {
                    AttachProductIcon(findedProduct, itemIconTransform);
                }
                else if ( findedItem != null )
                {
                    AttachItemIcon( findedItem.gameObject.name, itemIconTransform );
                }
            }

            Transform acceptButtonTransform = mailObject.transform.Find("AcceptButton");
			if ( null != acceptButtonTransform )
			{
				GuiButton guiButton = acceptButtonTransform.gameObject.GetComponent<GuiButton>();
				if ( guiButton != null )
				{
					// Every row's button shares the ButtonId "AcceptButton", so the mail id rides
					// in UserExtendId and OnAcceptMailButton parses it back.
					guiButton.UserExtendId = mail.mail_id.ToString();
				}
			}

			mailIndex++;
		}

		if ( TouchScrollerComponent != null )
		{
            // Mathf.Abs keeps the size positive whatever the sign of the interval; 4 rows at
            // interval 1.5 give 6.0.
            TouchScrollerComponent.SetScrollingSize((float)Mathf.Abs(((float)mailIndex) * -MailListInterval));			
		}
	}

	public void OnButton( GuiButton guiButton, bool buttonDown, object paramObject )
	{
		if ( false == buttonDown )
		{
			OnButtonUp( guiButton );
		}
	}

	public void OnButtonUp(GuiButton button)
	{
        CDebug.Log("on button up " + button.ButtonId);

		string buttonId = button.ButtonId;

        string[] names = buttonId.Split('.');

        if (button.ButtonId == "AcceptAllButton")
        {
            OnAcceptAllButton(button);
        }
		else if ( button.ButtonId == "AcceptButton" )
		{
			OnAcceptMailButton( button );
		}
		// base button (backward compatable)
		else
		{
			base.OnButtonUp( button );
		}
	}

	protected override void DestroyAllMenuObjects()
	{
		if (TouchScrollerComponent != null)
		{
			GuiRegionManager.ActiveRegion( TouchScrollerComponent.PanelRegion, false );
		}
		
		if ( null != MailGroupObject )
		{
			UnityEngine.Object.Destroy( MailGroupObject );
			MailGroupObject = null;
		}

		base.DestroyAllMenuObjects();
	}

	private void OnAcceptMailButton( GuiButton guiButton )
	{
		ulong mailId = 0;
		// If parsing fails, mailId stays 0 and the accept request is still sent with it.
		ulong.TryParse( guiButton.UserExtendId, out mailId );

		AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();
		if ( null == attackOnMail )
		{
			return;
		}

		// The returned packet is the re-enabling delegate, not the request. The wait dialog tracks
		// it, and mail updates stay disabled until it runs.
		HttpPacket httpPacket = AcceptMail( mailId );
		if ( httpPacket != null )
		{
			SetActiveMailUpdate( false );

			HttpEventDialog httpEventDialogComponent = HttpEventDialog.CreateHttpEventDialog();
			httpEventDialogComponent.AddPostingObject( httpPacket.gameObject );
		}
	}

	private void OnAcceptAllButton( GuiButton guiButton )
	{		
		// Only a confirmation dialog opens here. Its OkButton reaches OnAcceptAllMails through
		// OnMessageDialogButton.
		DialogBase.SpawnDialog( AcceptAllMailsPrefab, OnMessageDialogButton, this.gameObject );
    }

	private void OnAcceptAllMails()
	{
		HttpPacket httpPacket = AcceptAllMails();
		if ( httpPacket != null )
		{
			SetActiveMailUpdate( false );

			HttpEventDialog httpEventDialogComponent = HttpEventDialog.CreateHttpEventDialog();
			httpEventDialogComponent.AddPostingObject( httpPacket.gameObject );
		}
	}

	public HttpPacket AcceptMail( ulong mailId )
	{
		JSONObject requestJsonObject = new JSONObject();

		requestJsonObject.AddField("user_id", GameInfo.GetMyUserId());
        requestJsonObject.AddField("mail_id", mailId);

		// mailId is boxed as the packet's param object and read back in post_mails_accept_result.
		HttpToGameServer.SendJsonPacketFromRoot( "/mails/mail/accept", requestJsonObject, 
			post_mails_accept_result, this.gameObject, mailId );

		// This delegate is sent from the root after the accept request, and its packet is what
		// callers wait on.
		HttpPacket setActiveHttpPacket = HttpToGameServer.SendDelegatePacketFromRoot( SetActiveMailUpdate, null, null );
		return setActiveHttpPacket;
	}

	/// <summary>
	/// Overload matching the packet-delegate signature, so a finished packet can turn mail updates
	/// back on.
	/// </summary>
	private void SetActiveMailUpdate( HttpPacket httpPacket )
	{
		SetActiveMailUpdate(true);
    }

	public HttpPacket AcceptAllMails()
	{
		// The server takes only the highest mail id: for ids 5, 12 and 9, last_mail_id is 12.
		ulong lastMailId = 0;
		
		// 마지막 메일 아이디를 얻어 온다.
		foreach ( AttackOnMail.ServerMail mail in ServerMails )
		{
			if ( lastMailId < mail.mail_id )
			{
				lastMailId = mail.mail_id;
			}
		}

		// An empty list, or one with only id 0, sends nothing. OnAcceptAllMails then skips both
		// the flag change and the wait dialog.
		if ( lastMailId == 0 )
		{
			return null;
		}

		JSONObject requestJsonObject = new JSONObject();

		requestJsonObject.AddField("user_id", GameInfo.GetMyUserId());
		requestJsonObject.AddField("last_mail_id", lastMailId);

		HttpToGameServer.SendJsonPacketFromRoot( "/mails/all/accept", requestJsonObject, 
			this.post_mails_all_accept_result, this.gameObject, null );

		HttpPacket setActiveHttpPacket = HttpToGameServer.SendDelegatePacketFromRoot( this.SetActiveMailUpdate, null, null );
		return setActiveHttpPacket;
	}

	void post_mails_all_accept_result(HttpPacket httpPacket)
	{
		string text = httpPacket.Www.text;

		JSONObject jsonObject = new JSONObject( text );
        CDebug.Log(jsonObject.print(true));

        UserData userData = GameInfo.GetMyUserData();
		// Rewards in the reply are applied to the user data before any mail is removed.
		userData.UpdateOpenedProductResult( jsonObject );

		// result 에 해당 mail을 삭제한다.
		JSONObject resolvedJSONObject = jsonObject.GetField("resolved_mails");
		if ( null != resolvedJSONObject &&
			resolvedJSONObject.IsArray )
		{
            foreach (JSONObject resolvedMail in resolvedJSONObject.list)
			{
                // Each array entry is a mail id. Each match removes the mail locally, rebuilds the
                // rows, and removes it from AttackOnMail's received list.
                ulong mailId = resolvedMail.ToUlong();
				int findeMailIndex = this.ServerMails.FindIndex ( x => x.mail_id == mailId );
				if ( findeMailIndex != -1 )
				{
					RemoveMail( findeMailIndex );

					AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();
					if ( null != attackOnMail )
			    	{
			    		attackOnMail.RemoveMailInReceviedList( mailId );
			    	}
				}
			}
		}

		// 아이템 새로 고침.
		ShopMenu shopMenu = FindObjectOfType<ShopMenu>();
		if ( null != shopMenu )
		{
			shopMenu.ShopItemsAreChangedByExternal();
		}

		// 캐릭터 새로 고침.
		TroopMenu troopMenu = FindObjectOfType<TroopMenu>();
		if ( null != troopMenu )
		{
			troopMenu.CharactersAreChangedByExternal();
		}
	}


    void post_mails_accept_result(HttpPacket httpPacket)
    {
        WWW www = httpPacket.Www;
        
        // A reply text of exactly "unmatched mail" ends handling with no local change.
        if (www.text == "unmatched mail")
        {
            return;
        }
        
        // Returns if the menu object that sent the request no longer exists.
        if ( httpPacket.OwnerObject == null )
        {
            return;
        }

        string jsonData = www.text;

        JSONObject parsedJson = new JSONObject(jsonData);
        CDebug.Log(parsedJson.print(true));

        JSONObject resultJson = parsedJson;

        ProductFactory productFactory = ProductFactory.GetFactory();
        ItemFactory itemFactory = ItemFactory.GetFactory();

        AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();

        if (resultJson == null)
            return;

        string productId = string.Empty;
        resultJson.GetField(ref productId, "product_id", string.Empty);

        // Parse : opened_items
        JSONObject openedItemsObject;
        openedItemsObject = resultJson.GetField("opened_items");

        // "ServerProduct" replies skip the product lookup and go straight to the user-data update.
        if (productId == "ServerProduct")
        {
            CDebug.Log("server produced simple product");
        }
        else
        {
            Product findProduct = productFactory.FindProduct(productId);
            // An unknown product id returns before the user data is updated or the mail is
            // removed.
            if (findProduct == null)
                return;

            // Single item product
            if (!findProduct.HasRandomItem())
            {
                CDebug.Log("simple productL: " + findProduct.gameObject.name);
            }
            // Random item product
            else
            {
                ServerOpenedResult openedResult = ServerOpenedResult.CreateOpenedResult(resultJson);

                List<ServerOpenedResult.OpenedItem> openedItems = openedResult.OpenedItems;
                // An empty opened-items list likewise returns before the user data and mail list
                // are touched.
                if (openedItems.Count <= 0)
                    return;

                string openedItemsText = ShopMenu.MakeOpenedItemsText(openedItems);

                CDebug.Log("openedItemsText: " + openedItemsText);

                // 이전에는 아이템을 뽑으면 화면 전체 블록을 걸었다. 하지만 지금은 아이템을 뽑아도 스크롤 가능하게 해달라고 요청이 있어서, 스크롤 블럭커만 제어함.
                ShowScrollBlockers(false);

                // Its OkButton is handled in OnMessageDialogButton, which shows the scroll
                // blockers again.
                GameObject resultDialogObject = ShopMenu.SpawnItemPickResultDialog(
                    openedResult, openedItemsText, string.Empty, OnMessageDialogButton, this.gameObject);
            }
        }

        UserData userData = GameInfo.GetMyUserData();
        userData.UpdateOpenedProductResult(resultJson);

        // The cast unboxes the value AcceptMail stored, so ParamObject must hold a boxed ulong.
        ulong mailId = (ulong)(httpPacket.ParamObject);
        int findeMailIndex = this.ServerMails.FindIndex(x => x.mail_id == mailId);
        if (findeMailIndex != -1)
        {
            this.RemoveMail(findeMailIndex);
            attackOnMail.RemoveMailInReceviedList(mailId);
        }

        // 아이템 새로 고침.
        ShopMenu shopMenu = FindObjectOfType<ShopMenu>();
        if (null != shopMenu)
        {
            shopMenu.ShopItemsAreChangedByExternal();
        }

        // 캐릭터 새로 고침.
        TroopMenu troopMenu = FindObjectOfType<TroopMenu>();
        if (null != troopMenu)
        {
            troopMenu.CharactersAreChangedByExternal();
        }
    }

    private void OnTouchScrollerButton( TouchScroller touchScroller, GuiButton button, bool buttonDown, object paramObject )
	{
		// Scroller buttons act only on release, the same as the menu buttons.
		if ( true == buttonDown )
		{
			return;
		}

		OnButtonUp( button );
	}

	private void RemoveMail( int mailIndex )
	{
		// Assign preivous animation
		Vector3 oldPosition = Vector3.zero;
		if ( null != MailGroupObject )
		{
			// Saves the container's scrolled position so the rebuild does not jump the list back
			// to its start.
			oldPosition = MailGroupObject.transform.position;
		}

		ServerMails.RemoveAt ( mailIndex );
		SpawnDisplayMails();

		// Recover previous animation
		if ( Vector3.zero != oldPosition && null != MailGroupObject )
		{
			MailGroupObject.transform.position = oldPosition;
		}
	}

	public void OnMessageDialogButton( DialogBase messageDialog, GuiButton guiButton, bool buttonDown )
	{
		if ( true == buttonDown )
		{
			return;
		}

		// 모든 메일 받기
		if ( messageDialog.DialogId == "Dialog_AcceptAllMails" )
		{
			if ( guiButton.ButtonId == "OkButton" )
			{
				OnAcceptAllMails();
			}

			messageDialog.CloseDilaog();
		}
		// 캐릭터 뽑기 결과
		else if ( messageDialog.DialogId == "Dialog_CharacterChoosedResult" ||
                  messageDialog.DialogId == "Dialog_ItemChoosedResult")
        {
			// Result dialogs close only on OkButton; other buttons leave them open.
			if ( guiButton.ButtonId == "OkButton" )
			{
				// 이전에는 아이템을 뽑으면 화면 전체 블록을 걸었다. 하지만 지금은 아이템을 뽑아도 스크롤 가능하게 해달라고 요청이 있어서, 스크롤 블럭커만 제어함.
				ShowScrollBlockers( true );

				messageDialog.CloseDilaog();
			}
		}
		else
		{
			messageDialog.CloseDilaog();
		}
	}

	public override void SetActiveMenu( bool activeMenu )
	{
		// If top menu will be inactive, it makes each object and region of this menu to be inactive.
		if ( activeMenu == false )
		{
			// When deactivating, the mail container and the scroller's panel region are recorded
			// with the backup helpers before the base class switches the menu off.
			BackupActiveObject( MailGroupObject );

			if ( TouchScrollerComponent != null )
			{
				BackupRegion( TouchScrollerComponent.PanelRegion );
			}
		}

		base.SetActiveMenu( activeMenu );
	}

	// 입력 블럭이 걸릴 수 있는데, 이전에는 아이템을 뽑으면 화면 전체 블록을 걸었다. 하지만 지금은 아이템을 뽑아도 스크롤 가능하게 해달라고 요청이 있어서, 스크롤 블럭커만 제어함.
	private void ShowScrollBlockers( bool showBlockers )
	{
		// Toggles only the "Backboard/Blockers" child: hidden while a pick result dialog is open,
		// shown again on its OkButton.
		GameObjectActiveSetter.SetActive( transform, "Backboard/Blockers", showBlockers );
	}
}
