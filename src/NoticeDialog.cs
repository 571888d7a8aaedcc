/*
 * Steps through notice banners, showing one child of Banners at a time and filling the first
 * banner with the server notice text matched to the current language. Both the text and the active
 * banner are refreshed on every update, and once the last banner is reached the Next button is
 * swapped for OK. The back key acts like Next on the first banner and like OK on the second.
 */
using UnityEngine;

public class NoticeDialog : DialogBase
{
	/// <summary>
	/// Index of the banner shown; only the Next button raises it.
	/// </summary>
	private int BannerIndex = 0;
    public string NaverCafeUrl = string.Empty;

	#region to override
	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		UpdateNoticeDialog();
	}

	void UpdateNoticeDialog()
	{
		UpdateNoticeText();
		UpdateBanner();
	}

	void UpdateBanner()
	{
		GameObjectActiveSetter.SetActiveOneChildren(transform, "Banners/Banner" + BannerIndex, true);
		int bannerCount = TransformUtil.GetChildCount(transform, "Banners");
		// With three banners the swap happens at index 2; nothing here swaps the buttons back.
		if (BannerIndex + 1 == bannerCount)
		{
			GameObjectActiveSetter.SetActive(transform, "OkButton", true);
			GameObjectActiveSetter.SetActive(transform, "NextButton", false);
		}
	}

	public override void OnSelfDialogButton(GuiButton guiButton, bool buttonDown)
	{
		if (buttonDown)
			return;

		if (guiButton.ButtonId == "NextButton")
		{
			++BannerIndex;
			UpdateBanner();
		}
		else if (guiButton.ButtonId == "NaverCafeButton")
		{
			// Opens the URL held in the public NaverCafeUrl field.
			Application.OpenURL(NaverCafeUrl);
		}
	}
	#endregion

	void UpdateNoticeText()
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();
		JSONObject jsonObject = gameInfo.DbNotices;
		if (jsonObject == null)
			return;
		// Picks the entry for gameInfo.Language from the notices JSON, passing "kor" as the extra
		// language argument.
		string matchedText = MultiMessage.FindMatchedText(jsonObject, gameInfo.Language, "kor");
		TextMeshSetter.SetText(transform, "Banners/Banner0/NoticeText", matchedText);
	}

	public void OnCallByAppExiter(string message)
	{
		if (message == "SetTopGui")
		{
		}
		else if (message == "OnBackKey")
		{
			OnBackKey();
		}
	}

	GuiButton GetOkButton()
	{
		return TransformUtil.GetComponent<GuiButton>(transform, "OkButton");
	}
	
	GuiButton GetNextButton()
	{
		return TransformUtil.GetComponent<GuiButton>(transform, "NextButton");
	}
	
	public override void OnBackKey()
	{
		// Any index past 1 makes the back key do nothing.
		if (BannerIndex == 0)
		{
			OnButton(GetNextButton(), false, null);
		}
		else if (BannerIndex == 1)
		{
			OnButton(GetOkButton(), false, null);
		}
	}
}
