/*
 * Builds one removal request from a list of emails and a list of numeric user ids, and posts it
 * with the database credentials. Each email and each id becomes its own entry in removing_users,
 * with emails first. A single bad id stops the method before anything is sent.
 */
using UnityEngine;
using System.Collections.Generic;

public class RemoverUserDb : MonoBehaviour {
    public List<string> EmailsToRemove;
    public List<string> UserNumberIdToRemove;

    /// <summary>
    /// Sent unchanged as remove_userdb; defaults to true.
    /// </summary>
    public bool RemoveUserDb = true;

    public void CommitToDbServer(string dbUserId, string dbUserPassword) {
        List<JSONObject> removingUsersList = new List<JSONObject>();

        for (int i = 0; i < EmailsToRemove.Count; ++i) {
            var json = new JSONObject();
            json.AddField("email_id", EmailsToRemove[i]);
            removingUsersList.Add(json);
        }

        for (int i = 0; i < UserNumberIdToRemove.Count; ++i) {
            var json = new JSONObject();

            ulong userId = 0;
            // Parsing happens before the request is built, so one non-numeric id aborts
            // everything; for example 12a at position 2 logs it's 2th. and returns without
            // sending.
            if (ulong.TryParse(UserNumberIdToRemove[i], out userId) == false) {
                CDebug.Log("UserNumberIdToRemove has wrong user id. it's " + i + "th.");
                return;
            }
            
            json.AddField("user_id", userId);
            removingUsersList.Add(json);
        }

        var jsonObject = new JSONObject();
        jsonObject.AddField("db_user_id", dbUserId);
        jsonObject.AddField("db_user_password", dbUserPassword);
        // The list of single-field objects becomes one JSON array.
        jsonObject.AddField("removing_users", new JSONObject(removingUsersList.ToArray()));
        jsonObject.AddField("remove_userdb", RemoveUserDb);

        CDebug.Log("--- removing users list ---");
        // The mask is applied to the copy, not to jsonObject, which is the object that gets sent.
        JSONObject logObject = jsonObject.Copy();
        logObject.SetField("db_user_password", "***");
        string text = logObject.print(true);
        CDebug.Log(text);

        // No callback is passed, so the server's reply is not read here.
        HttpPacket requestingPacket = HttpToGameServer.SendJsonPacketFromRoot("/userdb/users/remove", jsonObject,
            null, null, null);
    }
}
