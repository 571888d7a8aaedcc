using System.Collections.Generic;
using GameServer;
using GooglePlay;
using UnityEngine;
using Xunit;

/// <summary>Background services, the singletons the lobby scene starts.</summary>
public class BackgroundServiceTests
{
	/// <summary>
	/// Writes only the server's copy of the ticket count, so the client sees the new value only
	/// after a poll fetches it.
	/// </summary>
	static void SetServerTickets(StandInClient client, int count)
	{
		StoredUser me = Menus.Me(client);
		lock (client.Servers.Store.Sync)
			me.Items["Item_Ticket_Meat"] = count;
	}

	static int Tickets()
	{
		// Reads the client's copy from the regen item list, which is the value a poll overwrites.
		return GameInfo.GetMyUserData().DbRegenItems.FindRegenItem("Item_Ticket_Meat").item_count;
	}

	[Fact]
	public void TicketsAreRefreshedEveryTenMinutesUnlessPaused()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			int atLogin = Tickets();
			// Pausing before the server count drops lets the test show that a poll is held back,
			// not merely that nothing changed.
			AttackOnRegenItems.PauseUpdating(true);
			SetServerTickets(client, atLogin - 2);

			// 601 seconds is just past ten minutes, so an unpaused poll would be due by now; the
			// count staying at its login value proves the pause held.
			Engine.RunFrame(601f);
			Menus.Settle();
			Assert.Equal(atLogin, Tickets());

			AttackOnRegenItems.PauseUpdating(false);
			// A single short frame after unpausing is enough, because the poll is already overdue;
			// the server's value, two below the login count, then arrives.
			Engine.RunFrame(0.02f);
			Menus.Settle();
			Assert.Equal(atLogin - 2, Tickets());
		}
	}

	[Fact]
	public void RegularCheckAtStartAndEveryTwoMinutesBringsMailAndFriendRequests()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser me = Menus.Me(client);
			lock (client.Servers.Store.Sync)
			{
				client.Servers.Store.SendMail(me, 0, "admin", "ServerProduct", new List<Grant> { Grant.Item("Item_Gold", 1) }, "hi");
				client.Servers.Store.AddFriendshipRequest(client.Servers.Store.CreateFakeUser().UserId, me.UserId);
			}
			// The checker is only fetched here, after the mail and request are stored, so its
			// first check must find both.
			AttackOnRegularChecker.GetAttackOnRegularChecker();
			Engine.RunFrame(0.02f);
			Menus.Settle();
			Assert.True(AttackOnMail.GetAttackOnMail().HasNewMail());
			Assert.Equal(1, AttackOnFriends.GetAttackOnFriends().GetRequestedFriendsCount());

			lock (client.Servers.Store.Sync)
				client.Servers.Store.AddFriendshipRequest(client.Servers.Store.CreateFakeUser().UserId, me.UserId);
			// 110 seconds is under two minutes, so the second request is not fetched yet; another
			// 10 seconds reaches 120 and brings it, making the count 2.
			Engine.RunFrame(110f);
			Menus.Settle();
			Assert.Equal(1, AttackOnFriends.GetAttackOnFriends().GetRequestedFriendsCount());
			Engine.RunFrame(10f);
			Menus.Settle();
			Assert.Equal(2, AttackOnFriends.GetAttackOnFriends().GetRequestedFriendsCount());
		}
	}

	[Fact]
	public void DayTimersAreFetchedAgainOnceTheDayHasPassed()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			AttackOnServerEventTimeChecker checker = AttackOnServerEventTimeChecker.GetAttackOnServerEventTimeChecker();
			Assert.True(checker.GetDayEventRestTime() > 0f);

			// A full day plus 11 seconds passes the day timer: the rest time reads negative until
			// Settle lets the refetch answer, then positive again.
			Engine.RunFrame(24 * 3600 + 11);
			Assert.True(checker.GetDayEventRestTime() < 0f);
			Menus.Settle();
			Assert.True(checker.GetDayEventRestTime() > 0f);
		}
	}

	[Fact]
	public void PushTokenIsSentEveryTenSecondsOnlyWhenItChanged()
	{
		using (StandInClient client = new StandInClient())
		{
			GooglePlayActivity activity = GooglePlayActivity.Install();
			client.LogIn();
			AttackOnAndroidChecker.GetAttackOnAndroidChecker();
			Engine.RunFrame(0.02f);
			// The first frame starts the checker and the 11-second frame passes its ten-second
			// period, so the token is sent once.
			Engine.RunFrame(11f);
			Menus.Settle();
			StoredUser me = Menus.Me(client);
			lock (client.Servers.Store.Sync)
			{
				Assert.Equal(activity.GcmToken, me.GcmToken);
				// Blanking the server copy while the device token stays the same shows that the
				// next period sends nothing, as only a changed token is sent.
				me.GcmToken = string.Empty;
			}

			Engine.RunFrame(11f);
			Menus.Settle();
			lock (client.Servers.Store.Sync)
				Assert.Equal(string.Empty, me.GcmToken);

			activity.GcmToken = "gcm-token-2";
			Engine.RunFrame(11f);
			Menus.Settle();
			lock (client.Servers.Store.Sync)
				Assert.Equal("gcm-token-2", me.GcmToken);
		}
	}

	/// <summary>
	/// Sets a break starting 600000 ms (ten minutes) from the server's now, lasting 30 minutes,
	/// then runs one regular check so the client learns of it.
	/// </summary>
	static void AnnounceServerBreakInTenMinutes(StandInClient client)
	{
		lock (client.Servers.Store.Sync)
		{
			client.Servers.Settings.ServerBreak = true;
			client.Servers.Settings.ServerBreakStartMs = UserStore.NowMs() + 600000;
			client.Servers.Settings.ServerBreakDurationMin = 30;
		}
		AttackOnRegularChecker.GetAttackOnRegularChecker();
		Engine.RunFrame(0.02f);
		Menus.Settle();
	}

	[Fact]
	public void AnnouncedServerBreakShowsNoticeAndQuitsWhenDue()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			AnnounceServerBreakInTenMinutes(client);
			Assert.NotNull(GameObject.Find("ServerBreakGuideDialog(Clone)"));

			// 590 seconds leaves ten seconds before the break, so no quit may be requested yet.
			Engine.RunFrame(590f);
			Assert.False(Engine.QuitRequested);
			// The server's clock moves with the game's, so a regular check answered now counts down from the same break.
			lock (client.Servers.Store.Sync)
				client.Servers.Settings.ServerBreakStartMs -= 590000;
			// 15 seconds crosses the break start; the extra short frame lets the quit be requested
			// after the check's answer is handled.
			Engine.RunFrame(15f);
			Engine.RunFrame(0.02f);
			Assert.True(Engine.QuitRequested);
		}
	}

	[Fact]
	public void AllowedUserIgnoresTheServerBreak()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			// Allowing the user before the break is announced means even 700 seconds, past the
			// ten-minute start, brings neither the notice dialog nor a quit.
			AttackOnServerBreak.GetAttackOnServerBreak().AllowThisUser();
			AnnounceServerBreakInTenMinutes(client);

			Engine.RunFrame(700f);
			Engine.RunFrame(0.02f);
			Assert.False(Engine.QuitRequested);
			Assert.Null(GameObject.Find("ServerBreakGuideDialog(Clone)"));
		}
	}

	/// <summary>One waiting dialog while the requests run; the next work starts only after the queued requests were handled.</summary>
	[Fact]
	public void WaitingDialogStaysUntilQueuedRequestsAreDone()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			SetServerTickets(client, 1);
			AttackOnRegenItems.GetAttackOnRegenItems().ForcePollingRegenItems();
			// -1 is a sentinel: it stays unless the clearing callback runs.
			int ticketsSeenAfterClearing = -1;
			// The callback is queued behind the forced ticket poll, so it runs only once that
			// request has been handled.
			NetworkClearingWaiter.WaitNetworkClearing(HttpToGameServer.GetRootHttpPacket(), packet => ticketsSeenAfterClearing = Tickets());
			Engine.RunFrame(0.02f);
			Assert.NotNull(GameObject.Find("WaitingServerDialog(Clone)"));

			Menus.Settle();
			Engine.RunFrame(0.02f);
			// The callback saw the server's 1, so the poll's answer was applied before the waiter
			// continued, and both dialogs are gone afterwards.
			Assert.Equal(1, ticketsSeenAfterClearing);
			Assert.Null(GameObject.Find("WaitingServerDialog(Clone)"));
			Assert.Null(GameObject.Find("HttpEventDialog"));
		}
	}
}
