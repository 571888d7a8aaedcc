/*
 * Posts the database credentials to the basic-fields set endpoint and logs whatever text the
 * server returns.
 */
using UnityEngine;

public class ExtendedDb : MonoBehaviour {
    public void CommitToDbServer(string dbUserId, string dbUserPassword) {
        var jsonObject = new JSONObject();
        jsonObject.AddField("db_user_id", dbUserId);
        jsonObject.AddField("db_user_password", dbUserPassword);

        HttpPacket requestingPacket = HttpToGameServer.SendJsonPacketFromRoot("/extended/basic_fields/set", jsonObject, 
            on_recv_extended_basic_fields_set, null, null);
    }

    void on_recv_extended_basic_fields_set(HttpPacket httpPacket) {
        // Logs through Debug.Log rather than CDebug.Log.
        Debug.Log(httpPacket.Www.text);
    }
}
