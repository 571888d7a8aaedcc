using StandInPlayer;
using UnityEngine;
using Xunit;

/// <summary>What the view tests share: the shipped scenes and views, reached as the player reaches them.</summary>
internal static class Views
{
	/// <summary>Logs in, then loads the shipped MainMenu scene (the player's scene table) and runs its first frames.</summary>
	public static MainMenu EnterLobby(StandInClient client, string email = "player@localhost")
	{
		client.LogIn(email);
		Program.RegisterScenes();
		Engine.LoadScene("MainMenu");
		Engine.RunFrame(0.02f);
		SettleAll();
		return Object.FindObjectOfType<MainMenu>();
	}

	/// <summary>A finger on the button as the player's `tap &lt;ButtonId&gt; [&lt;UserExtendId&gt;]` puts it, the two frames it takes, then the requests it sends (and those of a menu it opens) answered.</summary>
	public static void Tap(string buttonId, string userExtendId = null)
	{
		Assert.True(Phone.Tap(buttonId, userExtendId), "no button " + buttonId + " on the screen:\n" + Phone.Screen());
		Engine.RunFrame(0.02f);
		Engine.RunFrame(0.02f);
		SettleAll();
	}

	/// <summary>The player's `drag &lt;RegionId&gt; &lt;dx&gt; &lt;dy&gt;`: the frames the finger takes, then the requests answered.</summary>
	public static void Drag(string regionId, float dx, float dy)
	{
		int frames = Phone.Drag(regionId, dx, dy);
		Assert.True(frames > 0, "no region " + regionId + " on the screen");
		for (int i = 0; i < frames; i++)
			Engine.RunFrame(0.02f);
		SettleAll();
	}

	/// <summary>The player's `type &lt;text&gt;`, then the requests it leads to answered.</summary>
	public static void Type(string text)
	{
		Assert.True(Phone.Type(text), "no keyboard is open");
		Engine.RunFrame(0.02f);
		SettleAll();
	}

	/// <summary>Settles the requests until a settled frame sends no new ones (a menu opened once the requests cleared asks for its own data in its first frames), then lets the waiting dialog close.</summary>
	static void SettleAll()
	{
		do
			Menus.Settle();
		while (HttpToGameServer.GetRootHttpPacket().GetLastChildPacket() != null);
		// The waiting dialog closes a frame after the last answer (WaitingServer.Update) and holds the taps until then.
		StandInClient.RunUntil(() => Object.FindObjectOfType<WaitingServerDialog>() == null, 1);
	}

	/// <summary>The player's `screen`.</summary>
	public static string Screen()
	{
		return Phone.Screen();
	}
}
