/*
 * Asks the server to export every user's stored quests, then rebuilds each user's quests into a
 * flat object keyed by quest id using the ranking quest schema. ConvertAllDbQuests only sends the
 * request; post_extended_export_all_quests does the conversion when the reply arrives. The
 * converted array is only printed to the log and not sent anywhere.
 */
using UnityEngine;

public class QuestConverterDb : MonoBehaviour {
    public void ConvertAllDbQuests(string dbUserId, string dbUserPassword) {
        var jsonObject = new JSONObject();
        jsonObject.AddField("db_user_id", dbUserId);
        jsonObject.AddField("db_user_password", dbUserPassword);

        HttpPacket requestingPacket = HttpToGameServer.SendJsonPacketFromRoot("/extended/export_all_quests", jsonObject,
            post_extended_export_all_quests, null, null);
    }

    void post_extended_export_all_quests(HttpPacket httpPacket) {
        var www = httpPacket.Www;
        string responseText = www.text;

        // The server signals failure with these two plain-text replies; any other text is parsed
        // as a JSON array of user entries.
        if (responseText == "error" || responseText == "param error") {
            return;
        }

        // 랭킹용 퀘스트 스키마 파일
        QuestSchema rankingQuestSchema = ManualFactory.GetFactory().FindPrefabComponent<QuestSchema>("OldQuestSchema");

        // Each array element is expected to carry a user_id and a quests field holding JSON as a
        // string.
        JSONObject jsonObject = new JSONObject(responseText);
        JSONObject resultUserQuests = new JSONObject(JSONObject.Type.ARRAY);

        for (int i = 0; i < jsonObject.list.Count; ++i) {
            var jsonUserQuest = jsonObject[i];

            var resultUserQuest = new JSONObject();
            
            ulong userId = 0;
            string serializedQuests = string.Empty;

            jsonUserQuest.GetField(ref userId, "user_id", 0);
            jsonUserQuest.GetField(ref serializedQuests, "quests", string.Empty);

            // The quests JSON arrives escaped inside a string, so single quotes are dropped and
            // escaped quotes turned into plain quotes before it is parsed.
            serializedQuests = serializedQuests.Replace("'", string.Empty);
            serializedQuests = serializedQuests.Replace("\\\"", "\"");

            var questsJson = new JSONObject(serializedQuests);

            var resultQuestJson = new JSONObject();

            resultUserQuest.AddField("user_id", userId);
            // resultQuestJson is attached here, before the loops below fill it.
            resultUserQuest.AddField("quests", resultQuestJson);

            resultUserQuests.Add(resultUserQuest);

            // questsJson is an object keyed by category; each category is an object keyed by
            // sub-name, and each quest holds parallel status and counts arrays.
            for (int j = 0; j < questsJson.list.Count; ++j) {
                string questCategory = questsJson.keys[j];
                var quests = questsJson.list[j];

                for (int k = 0; k < quests.list.Count; ++k) {
                    string questSubName = quests.keys[k];
                    var quest = quests.list[k];

                    var status = quest.GetField("status");
                    var counts = quest.GetField("counts");

                    int index = 0;
                    // One output quest per position in counts; for example counts [3,5] and status
                    // [1,0] under category daily, sub-name kill give FindQuest(daily, kill, 0)
                    // with state 1, count 3, then index 1 with state 0, count 5.
                    while (index < counts.list.Count) {
                        var resultQuest = new JSONObject();

                        resultQuest.AddField("state", status.list[index].ToInt());
                        resultQuest.AddField("count", counts.list[index].ToInt());

                        var questBase = rankingQuestSchema.FindQuest(questCategory, questSubName, index);

                        // The output keeps no category or sub-name; only the schema's QuestId
                        // identifies each quest.
                        resultQuestJson.AddField(questBase.QuestId, resultQuest);

                        ++index;
                    }
                }
            }
        }

        Debug.Log(resultUserQuests.print(true));
    }
}
