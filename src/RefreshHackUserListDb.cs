/*
 * Asks the server to load its hack-user list, sending only the database credentials and logging
 * the request with the password masked.
 */
using UnityEngine;

public class RefreshHackUserListDb : MonoBehaviour {
    public void CommitToDbServer(string dbUserId, string dbUserPassword) {
        var jsonObject = new JSONObject();
        jsonObject.AddField("db_user_id", dbUserId);
        jsonObject.AddField("db_user_password", dbUserPassword);

        CDebug.Log("--- RefreshHackUserListDb ---");
        JSONObject logObject = jsonObject.Copy();
        logObject.SetField("db_user_password", "***");
        string text = logObject.print(true);
        CDebug.Log(text);

        // No callback is passed, so the reply is ignored.
        HttpToGameServer.SendJsonPacketFromRoot("/hack_users/load", jsonObject, null, null, null);
    }
}
