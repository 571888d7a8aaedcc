/*
 * Lets the player pick a nickname with the touch screen keyboard and submit it to the game server.
 * Each update polls an open keyboard, filters its text to letters, decimal digits and dashes, cuts
 * it to 16 characters, fits it to the text mesh and writes it back, while the OK button stays
 * enabled only for lengths 3 to 16. Submitting checks the length, the rules' bad-name list and
 * whether the name is unchanged before posting. The server reply either updates local user data
 * and fires the owner's OK delegate, or opens a warning dialog that closes on release.
 */
using UnityEngine;
using System;

public class NicknameInputDialog : DialogBase
{
    string Nickname = string.Empty;
    /// <summary>
    /// Non-null only while a keyboard opened from NicknameInputButton is being polled.
    /// </summary>
    TouchScreenKeyboard NicknameScreenKeyboard;

    #region to override
    protected override void OnStart()
    {
        base.OnStart();

        RefreshNicknameText();
    }

    void RefreshNicknameText()
    {
        // An empty nickname shows the localized guide text instead.
        if (Nickname != string.Empty)
        {
            TextMeshSetter.SetText(transform, "NicknameText", Nickname);
        }
        else
        {
            TextMeshSetter.SetKeyToText(transform, "NicknameText", "GuideText");
        }

        bool isProperNicknameLength = IsProperNicknameLength(Nickname);
        GuiButtonSetter.SetButtonEnable(transform, "OkButton", isProperNicknameLength);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        UpdateKeyboardInput();
    }
    
    void UpdateKeyboardInput()
    {
        if (NicknameScreenKeyboard != null)
        {
            // Cancelling discards the typed name entirely.
            if (NicknameScreenKeyboard.wasCanceled == true)
            {
                NicknameScreenKeyboard = null;
                Nickname = string.Empty;
                RefreshNicknameText();
            }
            else
            {
                // Writing the filtered text back to the keyboard keeps dropped characters out of
                // the field itself, e.g. "ab cd!" becomes "abcd".
                NicknameScreenKeyboard.text = ComputeProperNickName(NicknameScreenKeyboard.text);
                Nickname = NicknameScreenKeyboard.text;
                RefreshNicknameText();

                // After done, the last filtered text stays in Nickname and polling stops.
                if (NicknameScreenKeyboard.done == true)
                {
                    NicknameScreenKeyboard = null;
                }
            }
        }
    }

    public override void OnSelfDialogButton(GuiButton guiButton, bool buttonDown)
    {
        base.OnSelfDialogButton(guiButton, buttonDown);

        if (buttonDown)
            return;

        if (guiButton.ButtonId == "NicknameInputButton")
        {
            NicknameScreenKeyboard = TouchScreenKeyboard.Open(Nickname);
        }
        else if (guiButton.ButtonId == "SendNicknameButton")
        {
            bool isProperNicknameLength = IsProperNicknameLength(Nickname);
            if (isProperNicknameLength == false)
                return;

            // Names rejected by the rules' bad-name check open a warning instead of being sent.
            bool isBadUserName = Rules.GetRules().user_names.IsBadUserName(Nickname);
            if (isBadUserName)
            {
                SpawnDialogFromHiddenPrefabs("BadNicknameDialogPrefab", "BadNicknameDialog");
            }
            else
            {
                UserData userData = GameInfo.GetMyUserData();
                // Submitting the current name again sends nothing.
                if (userData.DbLoginUserInfo.user_name == Nickname)
                    return;

                SendNicknameToServer(Nickname);
            }
        }
    }
    #endregion

    void SendNicknameToServer(string inputNickname)
    {
        GameInfo gameInfo = GameInfo.GetGameInfo();
        JSONObject jsonObject = new JSONObject();
        jsonObject.AddField("user_id", GameInfo.GetMyUserId());
        jsonObject.AddField("user_name", inputNickname);

        // The reply is handled in post_userdb_users_user_user_name_set_result, and the packet's
        // object is registered with an HttpEventDialog.
        HttpPacket httpPacket
            = HttpToGameServer.SendJsonPacketFromRoot("/userdb/users/user/user_name/set",
            jsonObject, post_userdb_users_user_user_name_set_result);
        HttpEventDialog httpDialog = HttpEventDialog.CreateHttpEventDialog();
        httpDialog.AddPostingObject(httpPacket.gameObject);
    }

    void post_userdb_users_user_user_name_set_result(HttpPacket httpPacket)
    {
        WWW www = httpPacket.Www;
        string httpResult = www.text;
        CDebug.Log(httpResult);
        // Plain-text failure replies are checked before JSON parsing and end handling without any
        // feedback.
        if (httpResult == "error" ||
            httpResult == "failed" ||
            httpResult == "param error")
        {
            // fail
            return;
        }

        GameInfo gameInfo = GameInfo.GetGameInfo();
        JSONObject jsonObject = new JSONObject(www.text);
        string result = string.Empty;
        string nickname = string.Empty;
        jsonObject.GetField(ref result, "result", string.Empty);
        jsonObject.GetField(ref nickname, "nickname", string.Empty);

        // On "ok" the server's nickname replaces the local user name, the editable count drops by
        // one, and the owner delegate is invoked with the OK button as a release.
        if (result == "ok")
        {
            UserData userData = GameInfo.GetMyUserData();
            userData.DbLoginUserInfo.user_name = nickname;
            userData.DbLoginUserInfo.user_name_editable_count--;

            GuiButton okButton = TransformUtil.GetComponent<GuiButton>(transform, "OkButton");
            OwnerButtonDelegate(this, okButton, false);
        }
        else if (result == "overlap")
        {
            // An "overlap" result opens the overlapped-name warning; "error" and any other result
            // do nothing.
            SpawnDialogFromHiddenPrefabs("OverlappedNicknameDialogPrefab", "OverlappedNicknameDialog");
        }
        else if (result == "error")
        {
        }
    }

    DialogBase SpawnDialogFromHiddenPrefabs(string prefabName, string newName)
    {
        // Warnings are cloned from hidden children under Prefabs and wired to OnDialogButton,
        // which closes them on release; the caller gets null when the prefab is missing.
        GameObject prefab = TransformUtil.GetGameObject(transform, "Prefabs/" + prefabName);
        if (prefab == null)
            return null;
        GameObject go = GameObject.Instantiate(prefab);
        DialogBase dialogBase = go.GetComponent<DialogBase>();
        dialogBase.SetCaller(gameObject);
        dialogBase.SetDialogButtonDelegate(OnDialogButton);

        return dialogBase;
    }

    void OnDialogButton(DialogBase dialog, GuiButton guiButton, bool buttonDown)
    {
        if (buttonDown)
            return;
        if (dialog.DialogId == "OverlappedNicknameDialog" ||
            dialog.DialogId == "BadNicknameDialog")
        {
            dialog.CloseDilaog();
        }
    }

    public string GetNickname()
    {
        return Nickname;
    }

    void OnGUI()
    {
    }

    string TrimNicknameWhiteSpaceAndLength(string text)
    {
        string removedSpesialText = RemoveSpecialCharacters(text);
        // Length is cut after filtering, so "abc def ghi jkl mnop" (20 characters with spaces)
        // becomes "abcdefghijklmnop" and needs no trimming.
        if (16 < removedSpesialText.Length)
        {
            removedSpesialText = removedSpesialText.Remove(16);
        }
        return removedSpesialText;
    }

    string ComputeProperNickName(string inputNicknameText)
    {
        inputNicknameText = TrimNicknameWhiteSpaceAndLength(inputNicknameText);
        GameObject textMeshObject = TransformUtil.GetGameObject(transform, "NicknameText");
        inputNicknameText = TextMeshSetter.ComputeFittingText(textMeshObject, inputNicknameText);
        return inputNicknameText;
    }

    string RemoveSpecialCharacters(string text)
    {
        // x: All
        // p: Unicode Property
        // L: Unicode Property Letter
        // d: Unicode decimals
        // -: dash
        // http://www.regular-expressions.info/unicode.html#prop
        string removedSpesialText = System.Text.RegularExpressions.Regex.Replace(text,
            @"[^\p{L}\d-]", "");
        return removedSpesialText;
    }

    public static bool IsProperNicknameLength(string nickname)
    {
        // Bounds are inclusive: 3 and 16 characters pass, 2 and 17 fail; 16 matches the cut in
        // TrimNicknameWhiteSpaceAndLength.
        if (3 <= nickname.Length
             && nickname.Length <= 16)
            return true;
        return false;
    }
}
