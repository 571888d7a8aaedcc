/*
 * Sends two separate admin requests to the game server, each carrying the same database
 * credentials; each has its own callback that only logs the raw response text.
 */
using UnityEngine;

public class ChangeToStarLevelDb : MonoBehaviour {
    /// <summary>
    /// Only starts the request; the result arrives later in on_recv_extended_to_star_Level_change,
    /// and nothing here waits for it or checks the outcome.
    /// </summary>
    public void ChangeLevelAndExperience(string dbUserId, string dbUserPassword) {
        JSONObject jsonObject = new JSONObject();
        jsonObject.AddField("db_user_id", dbUserId);
        jsonObject.AddField("db_user_password", dbUserPassword);

        HttpToGameServer.SendJsonPacketFromRoot("/extended/to_star_level/change", jsonObject, 
            new HttpPacketDelegate(on_recv_extended_to_star_Level_change), null, null);
    }

    void on_recv_extended_to_star_Level_change(HttpPacket httpPacket) {
        CDebug.Log(httpPacket.Www.text);
    }

    /// <summary>
    /// Independent of ChangeLevelAndExperience: same credential body, different path, so calling
    /// both sends two requests and nothing here orders their replies.
    /// </summary>
    public void ChangeReinforcementLevels(string dbUserId, string dbUserPassword) {
        JSONObject jsonObject = new JSONObject();
        jsonObject.AddField("db_user_id", dbUserId);
        jsonObject.AddField("db_user_password", dbUserPassword);

        HttpToGameServer.SendJsonPacketFromRoot("/extended/reinforcement_levels/change", jsonObject,
            new HttpPacketDelegate(on_recv_extended_reinforcement_levels_change), null, null);
    }

    void on_recv_extended_reinforcement_levels_change(HttpPacket httpPacket) {
        CDebug.Log(httpPacket.Www.text);
    }
}
