/*
 * Shows the notice text for a chosen language, and posts the whole notice set together with the
 * database credentials to the server.
 */
using UnityEngine;

public class NoticeTextDb : MultiMessage {
    public void ChangeLanguageText(string languageCode) {
        // An unknown language code leaves the current text untouched instead of failing.
        int index = Languages.FindIndex(x => x.Code == languageCode);
        if (index == -1) {
            return;
        }

        // A missing child at this path, or no TextMesh on it, also makes the call a silent no-op.
        Transform textFileTransform = transform.Find("NoticeDialog/ScrollingBackboard/NoticeText");
        if (textFileTransform != null) {
            TextMesh textMesh = textFileTransform.GetComponent<TextMesh>();
            if (textMesh != null) {
                textMesh.text = Languages[index].Text;
            }
        }
    }

    public void CommitToDbServer(string dbUserId, string dbUserPassword) {
        var jsonObject = new JSONObject();
        jsonObject.AddField("db_user_id", dbUserId);
        jsonObject.AddField("db_user_password", dbUserPassword);
        // The notices payload is whatever ToJsonMessage builds at the moment of the call.
        jsonObject.AddField("notices", ToJsonMessage());

        CDebug.Log("--- json notices ---");
        // The mask is set on the copy, not on jsonObject, which is the object that gets sent.
        JSONObject logObject = jsonObject.Copy();
        logObject.SetField("db_user_password", "***");
        string text = logObject.print(true);
        CDebug.Log(text);

        // No callback is passed, so the server's reply is never read.
        HttpToGameServer.SendJsonPacketFromRoot("/rules/notices/set", jsonObject, null, null, null);
    }
}
