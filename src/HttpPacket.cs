/*
 * Runs HTTP requests and callbacks one at a time as a tree of packets under a root packet, where
 * each packet is its own hidden, persistent GameObject. A packet made by a Send method becomes a
 * child of the packet it was called on, and the root records the single active packet. Only the
 * active packet's GameObject is enabled, so only its Update runs. The active packet sends its
 * request, fires its delegate or waits for a manual handle to be destroyed, then passes activation
 * to its first child, back to its parent, or to the root's next child, and destroys itself.
 * Children created inside a callback therefore run before the next sibling, and connect failures
 * are retried after a pause.
 */
using UnityEngine;
using System.Collections.Generic;

public class HttpPacket : MonoBehaviour {
    /// <summary>
    /// PacketId stays 0 until the first send assigns a number, and a nonzero id later marks a
    /// resend that must reuse it.
    /// </summary>
    public class HttpSendingData
    {
        public string FullUrl;
        public string PartialUrl;
        public HttpSendData HttpData;
        public string TimeStamp;
        public int PacketId = 0;
    }

    /// <summary>
    /// HTTP packets send ToSendData, DELEGATE packets only call RecvDelegate, and MANUAL_HANDLE
    /// packets wait until their handle object has been destroyed.
    /// </summary>
    enum PACKET_TYPE
    {
        PACKET_HTTP,
        PACKET_DELEGATE,
        PACKET_MANUAL_HANDLE,
    }

	/// <summary>
	/// RootPacket is shared by the whole tree, and ActivePacket is read and written only on that
	/// root; ParentPacket is where activation returns when this packet's subtree finishes.
	/// </summary>
	private HttpPacket ParentPacket = null;
	private HttpPacket RootPacket = null;
	private HttpPacket ActivePacket = null;



	/// <summary>
	/// Index 0 is always the next child to run, since finished children remove themselves from the
	/// front.
	/// </summary>
	List<HttpPacket>	ChildPackets = new List<HttpPacket>();	
    PACKET_TYPE PacketType = PACKET_TYPE.PACKET_HTTP;

    HttpSendingData ToSendData = null;
    GameObject ToSendHandlManualHandle = null;
    public string BaseUrl;
    public GameObject OwnerObject = null;
    public object ParamObject;
    HttpPacketDelegate RecvDelegate = null;

    /// <summary>
    /// bSent means the request was issued, bAck means the response or callback has been handled,
    /// and bWait means a retry pause is running; together they gate every step in Update.
    /// </summary>
    bool bSent = false;
    bool bAck = false;
    bool bWait = false;

    /// <summary>
    /// Used only to give each packet GameObject a distinct name.
    /// </summary>
    static int GlobalPacketNumber = 0;

    public WWW Www = null;

    /// <summary>
    /// The count rises on each retryable failure and a retry happens only while it stays below 3,
    /// so a packet gets at most two retries, three attempts in all, spaced 2 seconds apart in
    /// unscaled time.
    /// </summary>
    const int MaxExceptionalRetrySendCount = 3;
    int ExceptionalRetrySendCount = 0;
    const float ExceptionalRetrySendWaitingTime = 2.0f;
    float ExceptionalRetrySendTime = 0;
    /// <summary>
    /// When set, the next first-time send skips the network and is treated as a retryable failure;
    /// the flag clears itself, so only one failure is simulated.
    /// </summary>
    bool debug_test_exp_network_error = false;



    /// <summary>
    /// The Dictionary, JSON and WWWForm variants differ only in the HttpSendData constructor. The
    /// URL is plain concatenation of BaseUrl and url, so any separator must already be in one of
    /// them.
    /// </summary>
    public HttpPacket SendDictionaryPacket(string url, Dictionary<string, string> toSendData, HttpPacketDelegate recvDelegate, GameObject ownerObject, object paramObject)
    {
        string fullUrl = BaseUrl + url;
        HttpSendingData sendingData = new HttpSendingData();
        sendingData.FullUrl = fullUrl;
        sendingData.PartialUrl = url;
        sendingData.HttpData = new HttpSendData(toSendData);
        sendingData.TimeStamp = System.DateTime.Now.ToLongTimeString();
        sendingData.PacketId = 0;
        return this.SendPacket(sendingData, recvDelegate, ownerObject, paramObject);
    }

    public HttpPacket SendJsonPacket(string url, JSONObject toSendData, HttpPacketDelegate recvDelegate = null, GameObject ownerObject = null, object paramObject = null)
    {
        string fullUrl = BaseUrl + url;
        HttpSendingData sendingData = new HttpSendingData();
        sendingData.FullUrl = fullUrl;
        sendingData.PartialUrl = url;
        sendingData.HttpData = new HttpSendData(toSendData);               
        sendingData.TimeStamp = System.DateTime.Now.ToLongTimeString();
        sendingData.PacketId = 0;        
        return this.SendPacket(sendingData, recvDelegate, ownerObject, paramObject);
    }

    public HttpPacket SendWwwFormPacket(string url, WWWForm toSendData, HttpPacketDelegate recvDelegate, GameObject ownerObject, object paramObject)
    {
        string fullUrl = BaseUrl + url;
        HttpSendingData sendingData = new HttpSendingData();
        sendingData.FullUrl = fullUrl;
        sendingData.PartialUrl = url;
        sendingData.HttpData = new HttpSendData(toSendData);
        sendingData.TimeStamp = System.DateTime.Now.ToLongTimeString();
        sendingData.PacketId = 0;
        return this.SendPacket(sendingData, recvDelegate, ownerObject, paramObject);
    }

    /// <summary>
    /// The new packet inherits BaseUrl and RootPacket from this packet. It becomes active at once
    /// only if the tree is idle; otherwise it waits until the sequence reaches it.
    /// </summary>
    HttpPacket SendPacket(HttpSendingData httpSendingData, HttpPacketDelegate recvDelegate, GameObject ownerObject, object paramObject)
    {
        HttpPacket makePacket = CreateHttpPacket();
        makePacket.BaseUrl = this.BaseUrl;
        makePacket.RootPacket = this.RootPacket;
        makePacket.PacketType = PACKET_TYPE.PACKET_HTTP;
        makePacket.ToSendData = httpSendingData;
        makePacket.ParentPacket = this;
        makePacket.Www = null;
        makePacket.RecvDelegate = recvDelegate;
        makePacket.OwnerObject = ownerObject;
        makePacket.ParamObject = paramObject;
        makePacket.bSent = false;
        makePacket.bAck = false;
        makePacket.bWait = false;

        AddChildPacket(makePacket);

        makePacket.InitActivation();

        return makePacket;
    }

    /// <summary>
    /// Carries no request, so its callback runs on its first active frame. Packets sent on the
    /// returned packet from inside that callback run before this packet's next sibling.
    /// </summary>
    public HttpPacket SendDelegatePacket(HttpPacketDelegate recvDelegate, GameObject ownerObject = null, object paramObject = null)
    {
        HttpPacket makePacket = CreateHttpPacket();
        makePacket.BaseUrl = this.BaseUrl;
        makePacket.RootPacket = this.RootPacket;
        makePacket.PacketType = PACKET_TYPE.PACKET_DELEGATE;
        makePacket.Www = null;
        makePacket.RecvDelegate = recvDelegate;
        makePacket.OwnerObject = ownerObject;
        makePacket.ParamObject = paramObject;
        makePacket.bSent = false;
        makePacket.bAck = false;
        makePacket.bWait = false;

        AddChildPacket(makePacket);

        makePacket.InitActivation();

        return makePacket;
    }

    /// <summary>
    /// Must be called on a delegate packet before it has children, so the manual packet becomes
    /// child 0 and runs right after the delegate; otherwise it logs and returns null.
    /// </summary>
    public HttpPacket SendManualPacket(GameObject manualHandle, HttpPacketDelegate recvDelegate, GameObject ownerObject, object paramObject)
    {
        if(PacketType != PACKET_TYPE.PACKET_DELEGATE)
        {
            Debug.LogError("Wrong usage SendManualPacket. only delegate packet use this method.");
            return null;
        }
        if( 0 < ChildPackets.Count )
        {
            Debug.LogError("Wrong usage SendManualPacket. this should be first element of delegate packet.");
            return null;
        }

        HttpPacket makePacket = CreateHttpPacket();
        makePacket.BaseUrl = this.BaseUrl;
        makePacket.RootPacket = this.RootPacket;
        makePacket.PacketType = PACKET_TYPE.PACKET_MANUAL_HANDLE;
        makePacket.ToSendHandlManualHandle = manualHandle;
        makePacket.Www = null;
        makePacket.RecvDelegate = recvDelegate;
        makePacket.OwnerObject = ownerObject;
        makePacket.ParamObject = paramObject;
        makePacket.bSent = false;
        makePacket.bAck = false;
        makePacket.bWait = false;

        AddChildPacket(makePacket);

        makePacket.InitActivation();
        return makePacket;
    }


    void AddChildPacket(HttpPacket httpPacket)
    {
        httpPacket.ParentPacket = this;
        ChildPackets.Add(httpPacket);
    }

    /// <summary>
    /// Packets are created disabled, and this enables one only when the root has nothing active,
    /// such as the first packet sent into an idle tree.
    /// </summary>
    void InitActivation()
    {
        if (RootPacket != null && RootPacket.ActivePacket == null)
        {
            ChangeActivationPacket(null, this);
        }
    }

    /// <summary>
    /// The root is taken from the new packet, or from the old one when new is null. It records the
    /// new packet as active, and the method enables the new packet before disabling the old. A null
    /// newPacket leaves the root idle, so the next InitActivation starts at once.
    /// </summary>
    static void ChangeActivationPacket(HttpPacket oldPacket, HttpPacket newPacket)
    {
        HttpPacket newRootPacket = null;
        if(newPacket != null)
        {
            newRootPacket = newPacket.RootPacket;
        }
        else if(oldPacket != null)
        {
            newRootPacket = oldPacket.RootPacket;
        }
        if (newRootPacket != null)
        {
            newRootPacket.ActivePacket = newPacket;
        }

        if(newPacket != null)
        {
            newPacket.gameObject.SetActive(true);
        }
        if(oldPacket != null)
        {
            oldPacket.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Created disabled so its Update stays off until activation, and kept across scene loads so
    /// queued packets survive them.
    /// </summary>
    static HttpPacket CreateHttpPacket()
    {
        GameObject gameObject = new GameObject("HttpPacket" + GlobalPacketNumber);
        GlobalPacketNumber++;
        HttpPacket httpPacket = gameObject.AddComponent<HttpPacket>();

        gameObject.SetActive(false);
        DontDestroyOnLoad(gameObject);

        return httpPacket;
    }

    /// <summary>
    /// The root points to itself, and activation is never handed to the root, so its own Update
    /// does not run.
    /// </summary>
    public static HttpPacket CreateRootHttpPacket()
    {
        HttpPacket HttpPacket = CreateHttpPacket();

        HttpPacket.gameObject.name = "RootHttpPacket";
        HttpPacket.RootPacket = HttpPacket;
        return HttpPacket;
    }

    /// <summary>
    /// Returns without creating Www when no GameInfo exists.
    /// </summary>
    void SendWwwData()
    {
		GameInfo gameInfo = GameInfo.GetGameInfo();
		if (gameInfo == null)
			return;

		ulong userId = 0;
		int loginId = 0;
		int packetId = 0;

		// On the first send the packet takes the shared counter only when user id, login id and
		// counter are all nonzero. For example, with gameInfo.PacketId 7 this packet keeps 7 and
		// the counter becomes 8, so a retry sends 7 again. Otherwise it is sent with zeros.
		if (ToSendData.PacketId == 0)
		{
			if (GameInfo.GetMyUserId() != 0 && gameInfo.LoginId != 0 && gameInfo.PacketId != 0)
			{
				userId = GameInfo.GetMyUserId();
				loginId = gameInfo.LoginId;
				packetId = gameInfo.PacketId;

				ToSendData.PacketId = gameInfo.PacketId;
				//다음번 패킷번호를 지정합니다.
				gameInfo.PacketId++;
			}

			if (debug_test_exp_network_error)
			{
				debug_test_exp_network_error = false;
				bAck = true;
				ExceptionalRetrySendCount++;
				if (ExceptionalRetrySendCount < MaxExceptionalRetrySendCount)
				{
					bWait = true;
					ExceptionalRetrySendTime = ExceptionalRetrySendWaitingTime;
				}

				return;
			}

			Www = ToSendData.HttpData.ConvertToWWW(ToSendData.FullUrl , userId, loginId, packetId);
		}
		else
		{
			//재전송 패킷입니다.
			userId = GameInfo.GetMyUserId();
			// The stored id is reused while user and login ids are read again, so the server sees
			// the same packet number on a resend.
			loginId = gameInfo.LoginId;
			packetId = ToSendData.PacketId;

			Www = ToSendData.HttpData.ConvertToWWW(ToSendData.FullUrl, userId, loginId, packetId);
		}
    }




    /// <summary>
    /// bSent is set before sending so UpdateSend does not issue the request again on later frames
    /// while Www is still running.
    /// </summary>
    void SendPacketData()
    {
        bSent = true;

		HttpPacketTracer.Trace(this);

		SendWwwData();
		HttpToGameServer.AddPacketLog(this);
    }


    /// <summary>
    /// Only the active packet with a request sends; delegate and manual packets have no ToSendData
    /// and skip this.
    /// </summary>
    void UpdateSend()
    {
        if (true == bWait)
            return;
        if (bSent == true)
            return;
        if (RootPacket.ActivePacket != this)
            return;

        if (ToSendData != null)
        {
            SendPacketData();
            return;
        }
    }

    /// <summary>
    /// bAck is set as soon as Www finishes so the response is handled exactly once.
    /// </summary>
    void UpdateWwwState()
    {
        if (bWait == true)
            return;
        if (bAck == true)
            return;
        if (Www == null)
            return;
        if (Www.isDone == false)
            return;

        bAck = true;

        bool bExceptionNetworkError = !string.IsNullOrEmpty(Www.error);

        // Only a connect failure is retried, with a pause that UpdateExceptionalRetry counts down
        // while bWait holds UpdateSequence back.
        if (bExceptionNetworkError)
        {
            if (true == IsExceptionnalError(Www.error))
            {
                ExceptionalRetrySendCount++;
                if( ExceptionalRetrySendCount < MaxExceptionalRetrySendCount )
                {
                    bWait = true;
                    ExceptionalRetrySendTime = ExceptionalRetrySendWaitingTime;
                    return;
                }
            }

            // A failure that cannot be retried, or a third connect failure, triggers a relogin;
            // bAck stays true, so RecvDelegate is skipped but UpdateSequence still moves on.
            HttpToGameServer.PrintDebugPacketLog();
            Debug.Log(Www.error);
            NetworkReLogin.ReLogin("network_error");
            return;
        }

        string responseData = Www.text;
        if(null != responseData )
        {
            CDebug.Log(responseData);

            // These two server replies trigger a relogin instead of the callback.
            if (responseData == "pk_error" || responseData == "hack_user")
            {
                HttpToGameServer.PrintDebugPacketLog();
                NetworkReLogin.ReLogin(responseData);
                return;
            }
        }
        if (RecvDelegate !=null )
        {
            RecvDelegate(this);
        }
    }

    void UpdateDelegate()
    {
        if (bWait == true)
            return;
        if (bAck == true)
            return;

        // A delegate packet acknowledges and fires on its first active frame, and UpdateSequence
        // in the same Update can pass activation on at once.
        bAck = true;

        if (RecvDelegate != null)
        {
            RecvDelegate(this);
        }
    }

    void UpdateManualHandle()
    {
        if (bWait == true)
            return;
        if (bAck == true)
            return;
        // Uses Unity's destroyed-object equality, so the packet waits until something destroys the
        // handle GameObject.
        if( ToSendHandlManualHandle != null )
            return;

        bAck = true;

        if (RecvDelegate != null)
        {
            RecvDelegate(this);
        }
    }

    /// <summary>
    /// Runs last in Update and counts down with unscaledDeltaTime, so a zero timeScale does not
    /// stall it; on expiry it clears all three flags and resends immediately.
    /// </summary>
    void UpdateExceptionalRetry()
    {
        if (bWait == false)
            return;

        ExceptionalRetrySendTime -= Time.unscaledDeltaTime;
        if (0 < ExceptionalRetrySendTime)
            return;

        bWait = false;
        bSent = false;
        bAck = false;
        SendPacketData();
    }
    void UpdateSequence()
    {
        if (bWait == true)
            return;

        if (bAck == false)
            return;

        // Acts only on the active packet once it has been acknowledged and is not waiting.
        if (RootPacket.ActivePacket != this)
            return;

        //여기까지오면 완료된 패킷이다.
        // child 있으면 child로 Active를 넘겨줌.
        if (ChildPackets.Count > 0)
        {
            // This packet is disabled; its children run in order and then hand activation back,
            // and this method is reached again.
            ChangeActivationPacket(this, ChildPackets[0]);
            return;
        }

        if (ParentPacket == null)
            return;

        // 현재 패킷을 지워줍니다. 부모의 list에서 제거.
        int indexOfChilds = ParentPacket.ChildPackets.FindIndex(x => x == this);
        // If the packet is missing from its parent's list, it logs and stays active without being
        // destroyed.
        if (indexOfChilds != -1)
        {
            if (ToSendData != null && ToSendData.HttpData != null && ToSendData.HttpData.JsonData != null)
            {
                CDebug.Log("Destroy: " + ToSendData.HttpData.JsonData.print(true));
            }

            ParentPacket.ChildPackets.RemoveAt(indexOfChilds);

            // A non-root parent gets control back so it can start its next child, now at index 0,
            // or finish itself; the root's children are handed on directly instead.
            if (ParentPacket != RootPacket)
            {
                ChangeActivationPacket(this, ParentPacket);
            }
            else
            {
                //root의 child패킷들에 대한 배려
                if (0 < ParentPacket.ChildPackets.Count)
                {
                    ChangeActivationPacket(this, ParentPacket.ChildPackets[0]);
                }
                else
                {
                    // No work remains, so the tree goes idle.
                    ChangeActivationPacket(this, null);
                }
            }

            // Activation has already moved on, so this packet is removed at the end of the frame.
            Destroy(gameObject);
        }
        else
        {
            CDebug.Log("network bug");
        }
    }




    /// <summary>
    /// Send runs before the type step so a delegate can fire in its first active frame, and
    /// UpdateSequence runs before the retry countdown, which keeps the packet held while bWait is
    /// set.
    /// </summary>
    void Update()
    {
        UpdateSend();

        switch (PacketType )
        {
            case PACKET_TYPE.PACKET_HTTP:
                UpdateWwwState();
                break;
            case PACKET_TYPE.PACKET_DELEGATE:
                UpdateDelegate();
                break;
            case PACKET_TYPE.PACKET_MANUAL_HANDLE:
                UpdateManualHandle();
                break;
        }

        UpdateSequence();
        UpdateExceptionalRetry();
    }

    /// <summary>
    /// Destroys direct children only, skipping entries already destroyed.
    /// </summary>
    public void DestroyAllChildPackets()
    {
        foreach( HttpPacket childPacket in ChildPackets )
        {
            if (childPacket == null)
                continue;

            Destroy(childPacket.gameObject);
        }
        ChildPackets.Clear();
    }

	public HttpPacket.HttpSendingData GetHttpSendingData()
	{
		return ToSendData;
	}

	/// <summary>
	/// Recurses so every descendant's GameObject is destroyed, deepest first.
	/// </summary>
	public void ClearChildPackets()
    {
        foreach( HttpPacket childPacket in ChildPackets )
        {
            childPacket.ClearChildPackets();
            Destroy(childPacket.gameObject);
        }
        ChildPackets.Clear();
    }

    /// <summary>
    /// Returns the most recently added child, or null when there is none.
    /// </summary>
    public HttpPacket GetLastChildPacket()
    {
        if (ChildPackets.Count <= 0)
            return null;

        return ChildPackets[ChildPackets.Count - 1];
    }

    /// <summary>
    /// Only an exact match of this error text counts as retryable.
    /// </summary>
    private bool IsExceptionnalError(string error)
    {
        if (error == null)
            return false;

        if (error == "couldn't connect to host")
        {
            Debug.Log("couldn't connect to host");
            return true;
        }

        return false;
    }

    public HttpSendData GetHttpSendData()
    {
        if (ToSendData == null)
            return null;

        return ToSendData.HttpData;
    }
}
