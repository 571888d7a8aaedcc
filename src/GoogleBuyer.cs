/*
 * Runs a Google in-app purchase as a chain of game-server requests and AndroidGpgs calls.
 * BuyProduct asks the server for a payload id, and that reply starts the store purchase for the
 * product id carried on the packet. When a purchase succeeds, the first purchase from
 * AndroidGpgs.GetAllPurchases becomes a Receipt and is posted to the consume endpoint. The
 * server's result text then chooses the next step: consume on the client and post again, refresh
 * mail, re-login, or consume the next remaining purchase. ConsumePurchasedRemainedServerProduct
 * separately asks the server to consume unconsumed receipts it still holds.
 */
using UnityEngine;

public class GoogleBuyer:MonoBehaviour
{
	private static GameObject 	GoogleBuyerGameObject;
	private string				ProductPayload = "terra";

	static public GoogleBuyer	GetGoogleBuyer()
	{
		// The first call creates the object and marks it DontDestroyOnLoad. Later calls look the
		// component up on that same object.
		if( null == GoogleBuyerGameObject )
		{
			GoogleBuyerGameObject = new GameObject("GoogleBuyer");
			GoogleBuyer googleBuyer = GoogleBuyerGameObject.AddComponent<GoogleBuyer>();
			GameObject.DontDestroyOnLoad(GoogleBuyerGameObject);
			return googleBuyer;
		}
		return GoogleBuyerGameObject.GetComponent<GoogleBuyer>();
	}

	public void	BuyProduct( string productId )
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();

		JSONObject jsonParam = new JSONObject();
		
		jsonParam.AddField("user_id", GameInfo.GetMyUserId());

		// productId travels as the packet's ParamObject, and
		// post_google_receipts_receipt_gen_payload reads it back as a string.
		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot(	"/google/receipts/receipt/gen_payload"
																, jsonParam
																, post_google_receipts_receipt_gen_payload
																, this.gameObject
																, productId );
		// The dialog is given the request's GameObject to track while the request is posted.
		HttpEventDialog httpDialog = HttpEventDialog.CreateHttpEventDialog();
		httpDialog.AddPostingObject(httpPacket.gameObject);
	}
	
	private void post_google_receipts_receipt_gen_payload( HttpPacket httpPacket )
	{
		WWW www = httpPacket.Www;
		string www_text = www.text;

		// The server reports failure with these literal texts. Both end the purchase without
		// notifying the shop menu.
		if (www_text == "error" || www_text == "param error")
		{
			return;
		}

		JSONObject jsonResult = new JSONObject(www_text);
		if( null == jsonResult ) return;
		
		string payloadId = string.Empty;
		jsonResult.GetField( ref payloadId, "payload_id", string.Empty );	
		
		// A reply without "payload_id" leaves the default empty string, so no store purchase
		// starts.
		if( payloadId == string.Empty ) return;

		//구글에서 구매하면 이 아래 코드가 처리 완료될때까지 다른 메시지를 보내는 것은 기대하지 말것.
		
		string paramObject = (string)httpPacket.ParamObject;
		int buyingCount = 1;
		// Exactly one unit of the product is bought, tagged with the server-issued payload id.
		AndroidGpgs.BuyProduct( paramObject, buyingCount, payloadId );
	}

	/// <summary>
	/// Field names match the keys read from the store's purchase JSON. OriginalJsonPurchase keeps
	/// the raw text the receipt was parsed from.
	/// </summary>
	[System.Serializable] public class Receipt
	{
		public string OriginalJsonPurchase = null;
		public string orderId = string.Empty;
		public string packageName = string.Empty;
		public string productId = string.Empty;
		public string purchaseTime = string.Empty;
		public string purchaseState = string.Empty;
		public string developerPayload = string.Empty;
		public string purchaseToken = string.Empty;
	}

	/// <summary>
	/// packageName and OriginalJsonPurchase are not sent. The request is chained from the given
	/// packet, and the receipt rides along as ParamObject for the reply handler.
	/// </summary>
	private HttpPacket GameServerConsumeReceipt( GoogleBuyer.Receipt receipt, HttpPacket httpPacket )
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();

		JSONObject jsonReceipt = new JSONObject();
		jsonReceipt.AddField("orderId", receipt.orderId);
		jsonReceipt.AddField("productId", receipt.productId);
		jsonReceipt.AddField("purchaseTime", receipt.purchaseTime);
		jsonReceipt.AddField("purchaseState", receipt.purchaseState);
		jsonReceipt.AddField("purchaseToken", receipt.purchaseToken);
		jsonReceipt.AddField("developerPayload", receipt.developerPayload);

		JSONObject jsonParam = new JSONObject();
		jsonParam.AddField("user_id", GameInfo.GetMyUserId());
		jsonParam.AddField("receipt", jsonReceipt);

		HttpPacket sendPacket = httpPacket.SendJsonPacket(	"/google/receipts/receipt/consume"
														, jsonParam
														, post_google_receipts_receipt_consume
														, this.gameObject
														, receipt );
		return sendPacket;
	}
	
	private void post_google_receipts_receipt_consume( HttpPacket httpPacket )
	{
		WWW www = httpPacket.Www;
		string www_text = www.text;

		if (www_text == "error" || www_text == "param error")
		{
			return;
		}

		JSONObject jsonResult = new JSONObject(www_text);
		string resultText = string.Empty;
		// A reply without "result" yields an empty string, which falls through to the final else
		// branch.
		jsonResult.GetField( ref resultText, "result", string.Empty );


		// "failed" returns before ParamObject is read, so nothing further happens for that
		// receipt.
		if( resultText == "failed")
		{
			return;
		}

		Receipt receipt = (Receipt)httpPacket.ParamObject;
		if( null == receipt ) return;

		// "client_consume" hands the product to AndroidGpgs for consumption. Its result comes back
		// through OnConsumeInAppPurchse, which posts to the consume endpoint again.
		if( resultText == "client_consume")
		{
			ClientConsumeReceipt( receipt );
			return;
		}
		else if( resultText == "update_items" )
		{
			AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();
			attackOnMail.RefreshMails();
			return;
		}
		else if( resultText == "happening" )
		{
			return;
		}
		else if( resultText == "re-login" )
		{
			NetworkReLogin.ReLogin("purchasing_error");
		}
		else
		{
			// Any other text, including an empty result, consumes the next purchase still listed
			// by AndroidGpgs, chained from this packet.
			ConsumePurchasedRemainedClientProduct(httpPacket);
		}
	}

	private void ClientConsumeReceipt( GoogleBuyer.Receipt receipt )
	{
		CDebug.Log("ClientConsumeReceipt:" + receipt);
		AndroidGpgs.ConsumeInAppPurchase( receipt.productId );
	}
	
	private void OnConsumeInAppPurchse( string jsonPurchaseText )
	{
		CDebug.Log("OnConsumeInAppPurchse:" + jsonPurchaseText );
		// Only the exact text "error" triggers a re-login. Otherwise the text is parsed as a
		// purchase and sent to the server from the root packet.
		if( "error" == jsonPurchaseText )
		{
			NetworkReLogin.ReLogin("inapp_error");
			return;
		}
		
		Receipt receipt = MakeReceiptFromJsonOriginalPurchase( jsonPurchaseText );
		GameServerConsumeReceipt( receipt, HttpToGameServer.GetRootHttpPacket() );
	}
	
	/// <summary>
	/// Returns the first array element re-serialised as text. A null input, a non-array or an empty
	/// array gives string.Empty.
	/// </summary>
	public string	GetFirstPurchase( JSONObject jsonAllPurchases )
	{
		if( jsonAllPurchases == null ) return string.Empty;
		if( false == jsonAllPurchases.IsArray ) return string.Empty;
		if( jsonAllPurchases.list.Count <= 0 ) return string.Empty;
		
		return jsonAllPurchases.list[0].print(false);
	}

	/// <summary>
	/// Returns null when AndroidGpgs reports no purchases text or an empty array. For example, "[]"
	/// leads to an empty first purchase and then null. Otherwise it returns the consume request for
	/// the first purchase only.
	/// </summary>
	public HttpPacket	ConsumePurchasedRemainedClientProduct( HttpPacket httpPacket )
	{
		string allPurchasesTxt = AndroidGpgs.GetAllPurchases();
		
		if( string.Empty == allPurchasesTxt ) return null;
		
		JSONObject jsonAllPurchases = new JSONObject(allPurchasesTxt);

		string firstPurchaseText = GetFirstPurchase(jsonAllPurchases);
		if( firstPurchaseText != string.Empty )
		{
			Receipt receipt = MakeReceiptFromJsonOriginalPurchase( firstPurchaseText );
			HttpPacket sendPacket = GameServerConsumeReceipt( receipt, httpPacket );
			return sendPacket;
		}
		
		return null;
	}

	void UpdatePurchasedItems()
	{
		AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();
		attackOnMail.RefreshMails();

		ShopMenu shopMenu = FindObjectOfType<ShopMenu>();
		if( null != shopMenu )
		{
			shopMenu.OnSucceededToBuyInAppProduct();
		}
	}

	/// <summary>
	/// Only the exact text "succeeded" counts as success. Any other text tells the open ShopMenu,
	/// if one exists, that buying failed.
	/// </summary>
	private void	OnPurchaseGoogleProduct( string purchasingResult )
	{
		CDebug.Log("OnPurchaseGoogleProduct:" + purchasingResult);
		if( purchasingResult == "succeeded" )
		{
			HttpPacket httpPacket = ConsumePurchasedRemainedClientProduct( HttpToGameServer.GetRootHttpPacket() );
			if( httpPacket != null )
			{
				// Mail refresh and the shop's success callback run as soon as the consume request
				// is sent, before its reply arrives, and only when a purchase was found.
				UpdatePurchasedItems();
				HttpEventDialog httpDialog = HttpEventDialog.CreateHttpEventDialog();
				httpDialog.AddPostingObject(httpPacket.gameObject);
			}
		}
		else
		{
			ShopMenu shopMenu = FindObjectOfType<ShopMenu>();
			if( null != shopMenu )
			{
				shopMenu.OnFaileToBuyInAppProduct();
			}
		}
	}
	
	/// <summary>
	/// Any key missing from the purchase JSON leaves that receipt field as string.Empty.
	/// </summary>
	private Receipt MakeReceiptFromJsonOriginalPurchase( string jsonPurchaseText )
	{
		JSONObject jsonPurchase = new JSONObject(jsonPurchaseText);

		Receipt receipt = new Receipt();
		receipt.OriginalJsonPurchase = jsonPurchaseText;
		jsonPurchase.GetField( ref receipt.orderId, "orderId", string.Empty );
		jsonPurchase.GetField( ref receipt.packageName, "packageName", string.Empty );
		jsonPurchase.GetField( ref receipt.productId, "productId", string.Empty );
		jsonPurchase.GetField( ref receipt.purchaseTime, "purchaseTime", string.Empty );
		jsonPurchase.GetField( ref receipt.purchaseState, "purchaseState", string.Empty );
		jsonPurchase.GetField( ref receipt.developerPayload, "developerPayload", string.Empty );
		jsonPurchase.GetField( ref receipt.purchaseToken, "purchaseToken", string.Empty );
		return receipt;
	}
	
	// Server에서 DB에 남아 있는 미 소비 상품을 소비하도록한다.
	public HttpPacket ConsumePurchasedRemainedServerProduct( HttpPacket httpPacket )
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();
		
		JSONObject jsonParam = new JSONObject();
		jsonParam.AddField("user_id", GameInfo.GetMyUserId());

		HttpPacket sendPacket = HttpToGameServer.SendJsonPacketFromRoot(	"/google/receipts/unconsumed/consume"
														, jsonParam
														, post_google_receipts_unconsumed_consume_result
														, this.gameObject
														, null );
		return sendPacket;
	}

	private void post_google_receipts_unconsumed_consume_result( HttpPacket httpPacket )
	{
		WWW www = httpPacket.Www;
		string www_text = www.text;

		if (www_text == "error" || www_text == "param error")
		{
			return;
		}
		
		if( www_text == "none" )
		{
			return;
		}
		
		// Only "update_mail" triggers a mail refresh. "none", the error texts and any other reply
		// end without action.
		if( www_text == "update_mail" )
		{
			AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();
			attackOnMail.RefreshMails();
		}
		else
		{
			return;
		}
	}
}
