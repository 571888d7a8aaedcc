/*
 * Keeps the client's inbox of server mails in one lazily created component and decides when to
 * fetch more. A periodic check calls OnRecvLastMailId with the newest mail id the server holds. If
 * that id is above LastMailId, UserHasNewMail turns on, and the next PollingMails call posts
 * LastMailId to "/mails/get". The response handler converts each JSON mail, appends it to
 * ServerMails and advances LastMailId, which clears the flag so later polls send nothing until a
 * newer id is reported. Screens read or prune the shared list through the public accessors.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackOnMail : MonoBehaviour {
    private static AttackOnMail AttackOnMailInstance;

    /// <summary>
    /// Item name and count taken from a "ServerProduct" mail when its product data holds exactly
    /// one item.
    /// </summary>
    public class SimpleServerProductItem {
        public string item_name_id;
        public int item_count;

        public SimpleServerProductItem
        DeepCopy() {
            return (SimpleServerProductItem)MemberwiseClone();
        }
    }

    public class ServerMail {
        public ulong mail_id;
        public ulong from_id;
        public ulong to_id;
        public string created_time;
        public string product_id;
        public string from_name;
        public int mail_type;
        public string message;

        public JSONObject JsonProductItems;
        public SimpleServerProductItem SingleServerProductItem;

        /// <summary>
        /// MemberwiseClone copies every field, then the two object fields are replaced by their own
        /// copies so changing the copy's item data leaves the original alone.
        /// </summary>
        public ServerMail
        DeepCopy() {
            ServerMail copy = (ServerMail)MemberwiseClone();
            if (SingleServerProductItem != null) {
                copy.SingleServerProductItem = SingleServerProductItem.DeepCopy();
            } else {
                copy.SingleServerProductItem = null;
            }
            if (JsonProductItems != null) {
                copy.JsonProductItems = JsonProductItems.Copy();
            } else {
                copy.JsonProductItems = null;
            }
            return copy;
        }
    }

    /// <summary>
    /// Highest mail_id received so far, starting at 0; it is sent as client_mail_id and compared
    /// with ids the server reports.
    /// </summary>
    private ulong LastMailId;
    /// <summary>
    /// Turned on or off by OnRecvLastMailId and cleared when a received mail raises LastMailId;
    /// PollingMails sends only while it is true.
    /// </summary>
    private bool UserHasNewMail;

    /// <summary>
    /// Only grows by appending in post_mails_get_result and shrinks only through the two Remove
    /// methods.
    /// </summary>
    private List<ServerMail> ServerMails = new List<ServerMail>();

    private AttackOnMail() {
    }

    /// <summary>
    /// The first call builds a GameObject, adds this component and attaches it under the root
    /// singleton holder; later calls return that same instance.
    /// </summary>
    public static AttackOnMail GetAttackOnMail() {
        if (AttackOnMailInstance == null) {
            GameObject attackOnMailObject = new GameObject("AttackOnMail");
            AttackOnMailInstance = attackOnMailObject.AddComponent<AttackOnMail>();
            AttackOnRootSingletone.AttachSingletoneObject(attackOnMailObject);
        }
        return AttackOnMailInstance;
    }

    public List<ServerMail>
    GetServerMails() {
        // Returns the live list rather than a copy, so a caller's edits change the stored inbox.
        return ServerMails;
    }

    public HttpPacket
    PollingMails() {
        if (UserHasNewMail == false) {
            return null;
        }
        
        JSONObject requestObject = new JSONObject();
        requestObject.AddField("user_id", GameInfo.GetMyUserId().ToString());
        requestObject.AddField("client_mail_id", LastMailId);

        HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/mails/get", requestObject, post_mails_get_result, gameObject);
        return httpPacket;
    }

    private ServerMail
    ConvertMail(JSONObject jsonMail) {
        // Fields are preset before reading so each one has a known value if its key is absent;
        // mail_type starts at the int default of 0.
        ServerMail mail = new ServerMail();
        mail.mail_id = 0;
        mail.from_id = 0;
        mail.to_id = 0;
        mail.created_time = string.Empty;
        mail.product_id = string.Empty;
        mail.from_name = string.Empty;
        mail.message = string.Empty;
        jsonMail.GetField(ref mail.mail_id, "mail_id", 0);
        jsonMail.GetField(ref mail.from_id, "from_id", 0);
        jsonMail.GetField(ref mail.to_id, "to_id", 0);
        jsonMail.GetField(ref mail.created_time, "created_time", string.Empty);
        jsonMail.GetField(ref mail.product_id, "product_id", string.Empty);
        jsonMail.GetField(ref mail.from_name, "from_name", string.Empty);
        jsonMail.GetField(ref mail.mail_type, "mail_type", 0);
        jsonMail.GetField(ref mail.message, "message", string.Empty);

        // Only mails whose product_id is "ServerProduct" carry item data, read from the
        // extended_info string after StringUtil rewrites it into text the JSON parser accepts.
        if (mail.product_id == "ServerProduct") {
            string extended_info = string.Empty;
            jsonMail.GetField(ref extended_info, "extended_info", string.Empty);
            CDebug.Log(extended_info);

            extended_info = StringUtil.UglyJsonTextToJSONText(extended_info);

            JSONObject productObject = new JSONObject(extended_info);
            JSONObject productItems = productObject.GetField("product_items");
            mail.JsonProductItems = productItems;

            mail.SingleServerProductItem = null;

            // The single item is filled only for the nested shape of one outer entry that is
            // itself an array of one entry: [[{"item_name_id":..,"item_count":3}]] gives count 3,
            // while two items leave SingleServerProductItem null and only JsonProductItems set.
            if (productItems.IsArray && productItems.list.Count == 1 &&
                productItems[0].IsArray && productItems[0].list.Count == 1) {

                mail.SingleServerProductItem = new SimpleServerProductItem();

                productItems[0][0].GetField(ref mail.SingleServerProductItem.item_name_id, "item_name_id", string.Empty);
                productItems[0][0].GetField(ref mail.SingleServerProductItem.item_count, "item_count", 0);
            }
        }

        return mail;
    }

    private void
    post_mails_get_result(HttpPacket httpPacket) {
        WWW www = httpPacket.Www as WWW;
        string text = www.text;
        
        CDebug.Log(www.text);

        // These two plain replies are not JSON, so the method returns before parsing and leaves
        // the list and LastMailId unchanged.
        if (text == "param error" || text == "error") {
            return;
        }

        JSONObject jsonMails = new JSONObject(www.text);

        List<JSONObject> listMail = JsonQueryParser.SplitToArray(jsonMails);

        foreach (JSONObject jsonMail in listMail) {
            ServerMail mail = ConvertMail(jsonMail);
            ServerMails.Add(mail);

            // LastMailId only moves up: with LastMailId 10, mails 11 and 9 leave it at 11.
            // Reaching a newer id clears UserHasNewMail, which stops polling until a later report
            // exceeds it.
            if (LastMailId < mail.mail_id) {
                LastMailId = mail.mail_id;
                UserHasNewMail = false;
            }
        }
    }

    public void
    OnRecvLastMailId(JSONObject jsonMailIdObject) {
        // A null object means no mail info came back, so the new-mail flag is cleared.
        if (jsonMailIdObject == null) {
            UserHasNewMail = false;
            return;
        }

        ulong mailId = 0;
        jsonMailIdObject.GetField(ref mailId, "mail_id", 0);
        // An id of 0, whether read or defaulted, leaves the flag as it was.
        if (mailId == 0) {
            return;
        }
        // With LastMailId 10, a reported 12 sets the flag; a reported 10 or lower clears it.
        if (LastMailId < mailId) {
            UserHasNewMail = true;
        } else {
            UserHasNewMail = false;
        }
    }

    public void
    RemoveMailInReceviedList(ulong mailId) {
        // Removes only the first mail with the matching id; an unknown id does nothing.
        int findIndex = ServerMails.FindIndex(x => x.mail_id == mailId);
        if (findIndex == -1) {
            return;
        }
        ServerMails.RemoveAt(findIndex);
    }

    public void
    RemoveAllMails() {
        ServerMails.Clear();
    }

    public void
    RefreshMails() {
        // Resets the regular checker's timer so its next Update sends a check, whose reply reports
        // the latest mail id back to OnRecvLastMailId.
        AttackOnRegularChecker regularChecker = AttackOnRegularChecker.GetAttackOnRegularChecker();
        regularChecker.RefreshRegularChecker();
    }

    public bool
    HasNewMail() {
        return UserHasNewMail;
    }

    public ulong
    GetLastMailId() {
        return LastMailId;
    }
};
