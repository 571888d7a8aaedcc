/*
 * Asks the server to remove a range of users, with the bounds and the remove_userdb flag taken
 * from the component's public fields.
 */
using UnityEngine;

public class RemoveUserRangeDb : MonoBehaviour {
    /// <summary>
    /// Both bounds default to 0 and are sent as set, nested under removing_users_range; nothing
    /// here checks that base is not above end.
    /// </summary>
    public int RemovingUserRangeBase = 0;
    public int RemovingUserRangeEnd = 0;

    /// <summary>
    /// Sent as remove_userdb; defaults to true.
    /// </summary>
    public bool RemoveUserDb = true;

    public void CommitToDbServer(string dbUserId, string dbUserPassword) {
        var jsonObject = new JSONObject();

        var rangeJsonObject = new JSONObject();
        rangeJsonObject.AddField("base", RemovingUserRangeBase);
        rangeJsonObject.AddField("end", RemovingUserRangeEnd);

        jsonObject.AddField("db_user_id", dbUserId);
        jsonObject.AddField("db_user_password", dbUserPassword);
        jsonObject.AddField("removing_users_range", rangeJsonObject);
        jsonObject.AddField("remove_userdb", RemoveUserDb);

        HttpPacket requestingPacket = HttpToGameServer.SendJsonPacketFromRoot("/userdb/users/remove_range", jsonObject,
            null, null, null);
    }
}
