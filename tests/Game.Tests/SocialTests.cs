/*
 * Drives the friends, Facebook, ranking and chat menus by tapping and typing through Views, then
 * checks both what is shown and the server-side store. Each test builds its own StandInClient in a
 * using block and enters the lobby. It seeds players, friendships, requests and points directly
 * into client.Servers.Store under its Sync lock, and only then opens a menu, so the menu loads
 * that seeded state. Store assertions take the same lock. Screen assertions read Views.Screen(),
 * where shown text appears in quotes and a button appears as its id followed by the user id it
 * acts on.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Social: friends, Facebook, ranking and chat, through the shipped views against the in-process stand-in servers.</summary>
public class SocialTests
{
	/// <summary>Another player in the stand-in's store.</summary>
	static StoredUser Player(StandInClient client, string name)
	{
		// Every store access in this class takes Store.Sync. The name also becomes the display
		// name that later assertions look for in quotes; for example, "ally" is checked as
		// \"ally\".
		lock (client.Servers.Store.Sync)
			return client.Servers.Store.CreateUser("android", name + "@localhost", string.Empty, name);
	}

	/// <summary>
	/// Links the client's own stored user (Menus.Me) with other directly in the store, with no
	/// request involved. The friendship has to exist before the friends menu is opened for it to be
	/// listed.
	/// </summary>
	static void Befriend(StandInClient client, StoredUser other)
	{
		lock (client.Servers.Store.Sync)
			client.Servers.Store.MakeFriends(Menus.Me(client), other);
	}

	/// <summary>
	/// Direction matters. A request from Me to another user shows as cancellable on the request
	/// tab. A request from another user to Me shows on the accept tab.
	/// </summary>
	static void Ask(StandInClient client, StoredUser from, StoredUser to)
	{
		lock (client.Servers.Store.Sync)
			client.Servers.Store.AddFriendshipRequest(from.UserId, to.UserId);
	}

	/// <summary>
	/// ToList copies the collection while the lock is held, so callers can count or query the
	/// result after the lock is released.
	/// </summary>
	static List<FriendshipRequest> Requests(StandInClient client)
	{
		lock (client.Servers.Store.Sync)
			return client.Servers.Store.FriendshipRequests.ToList();
	}

	/// <summary>A phone whose Facebook app has nobody logged in (the stand-in SDK keeps its log-in for the process).</summary>
	static void LoggedOutOfFacebook()
	{
		// The target is null because IsLoggedIn is a static property. Setting it false makes the
		// next FacebookLoginButton tap go through logging in rather than reuse an earlier test's
		// session.
		typeof(FB).GetProperty("IsLoggedIn").SetValue(null, false);
	}

	/// <summary>
	/// Tap arguments and the screen dump name users by the decimal text of their UserId, so this is
	/// the form both expect.
	/// </summary>
	static string Id(StoredUser user)
	{
		return user.UserId.ToString();
	}

	[Fact]
	public void FriendsAreListed()
	{
		using (StandInClient client = new StandInClient())
		{
			// The lobby comes first because Befriend finds the client's own user through Menus.Me.
			Views.EnterLobby(client);
			StoredUser ally = Player(client, "ally");
			Befriend(client, ally);

			Views.Tap("FriendsButton");

			Assert.Contains("\"ally\"", Views.Screen());
			Assert.Contains("\"1/30\"", Views.Screen());
			// The remove button carries the friend's user id, so each row's button acts on that
			// friend only.
			Assert.Contains("FriendRemoveButton " + Id(ally), Views.Screen());
		}
	}

	[Fact]
	public void FriendListIsNotPolledAgainSoonAfterOpening()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			Befriend(client, Player(client, "ally"));
			Views.Tap("FriendsButton");
			// This friend is added after the menu opened. Tapping the list tab again must reuse
			// the list fetched on opening, so "later" must not appear.
			Befriend(client, Player(client, "later"));

			Views.Tap("FriendListTabButton");

			Assert.Contains("\"ally\"", Views.Screen());
			Assert.DoesNotContain("\"later\"", Views.Screen());
		}
	}

	/// <summary>A friend's honor waits to be received until ours is sent (the send button comes first while it is due).</summary>
	[Fact]
	public void HonorIsSentToAFriendAndTheirsReceived()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			StoredUser ally = Player(client, "ally");
			Befriend(client, ally);
			// Marking our entry for ally as HonorReceived, before the menu loads, makes ally's
			// honor pending on our side.
			lock (client.Servers.Store.Sync)
				Menus.Me(client).Friends[ally.UserId].HonorReceived = true;
			Views.Tap("FriendsButton");
			// The honor count is read before any tap, so the final check measures exactly one
			// receive.
			int honor = GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Honor");

			Views.Tap("HonorSendButton", Id(ally));
			// Sending is checked on ally's side: ally's entry for our id is the one that gets
			// HonorReceived.
			lock (client.Servers.Store.Sync)
				Assert.True(ally.Friends[GameInfo.GetMyUserId()].HonorReceived);
			Views.Tap("HonorReceiveButton", Id(ally));

			// The expected count is the earlier count plus Settings.HonorPerFriend; for example, 5
			// held and 10 per friend must give 15.
			Assert.Equal(honor + client.Servers.Settings.HonorPerFriend, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Honor"));
			// Once both directions are done, the row shows the completed button in place of the
			// receive button.
			Assert.Contains("HonorCompletedButton", Views.Screen());
			Assert.DoesNotContain("HonorReceiveButton", Views.Screen());
		}
	}

	[Fact]
	public void FriendIsRemovedAfterConfirming()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			StoredUser ally = Player(client, "ally");
			Befriend(client, ally);
			Views.Tap("FriendsButton");

			Views.Tap("FriendRemoveButton", Id(ally));
			// Removal is confirmed with the dialog's OkButton before the store is checked.
			Views.Tap("OkButton");

			// Ally's only friend was us, so an empty map shows the friendship is gone on ally's
			// side as well.
			lock (client.Servers.Store.Sync)
				Assert.Empty(ally.Friends);
			Assert.DoesNotContain("\"ally\"", Views.Screen());
		}
	}

	[Fact]
	public void PlayerSearchedByTypedNameIsAskedToBeAFriend()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			StoredUser rival = Player(client, "rival");
			// "other" shows that the request tab already lists players before any search. The
			// search must then narrow the list to the typed name.
			Player(client, "other");
			Views.Tap("FriendsButton");
			Views.Tap("FriendRequestTabButton");
			Assert.Contains("\"other\"", Views.Screen());

			Views.Tap("FriendSearchButton");
			Views.Type("rival");
			Assert.Contains("\"rival\"", Views.Screen());
			Assert.DoesNotContain("\"other\"", Views.Screen());
			// A name that matches no one shows no line, not the last search's.
			Views.Tap("FriendSearchButton");
			Views.Type("nobody");
			Assert.DoesNotContain("\"rival\"", Views.Screen());
			// Searching "rival" again brings its row back so that its send button can be tapped.
			Views.Tap("FriendSearchButton");
			Views.Type("rival");
			Views.Tap("FriendRequestSendButton", Id(rival));

			// Single fails unless exactly one request exists, so a duplicate request from the
			// repeated searches would fail here.
			FriendshipRequest request = Requests(client).Single();
			Assert.Equal(GameInfo.GetMyUserId(), request.FromId);
			Assert.Equal(rival.UserId, request.ToId);
			// After sending, the row offers cancel instead of send.
			Assert.Contains("FriendRequestCancelButton " + Id(rival), Views.Screen());
		}
	}

	[Fact]
	public void RecommendedPlayerIsAskedToBeAFriend()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			StoredUser stranger = Player(client, "stranger");
			Views.Tap("FriendsButton");

			Views.Tap("FriendRequestTabButton");
			// No search is typed; "stranger" is listed because it is the only other player.
			Views.Tap("FriendRequestSendButton", Id(stranger));

			Assert.Equal(stranger.UserId, Requests(client).Single().ToId);
			Assert.Contains("FriendRequestCancelButton " + Id(stranger), Views.Screen());
		}
	}

	[Fact]
	public void SentRequestIsCancelled()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			StoredUser wanted = Player(client, "wanted");
			// An outgoing request from Me to wanted is seeded so that the request tab opens with a
			// cancel button.
			Ask(client, Menus.Me(client), wanted);
			Views.Tap("FriendsButton");
			Views.Tap("FriendRequestTabButton");

			Views.Tap("FriendRequestCancelButton", Id(wanted));

			Assert.Empty(Requests(client));
			Assert.DoesNotContain("FriendRequestCancelButton", Views.Screen());
		}
	}

	[Fact]
	public void AcceptedRequestMakesAFriend()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			StoredUser asking = Player(client, "asking");
			// The request goes from asking to Me, so it appears on the accept tab.
			Ask(client, asking, Menus.Me(client));
			Views.Tap("FriendsButton");
			Views.Tap("FriendAcceptTabButton");

			Views.Tap("FriendAcceptButton", Id(asking));

			// Acceptance is checked from asking's side of the friendship, and the request must be
			// consumed.
			lock (client.Servers.Store.Sync)
				Assert.True(asking.Friends.ContainsKey(GameInfo.GetMyUserId()));
			Assert.Empty(Requests(client));
			Assert.DoesNotContain("FriendAcceptButton", Views.Screen());
		}
	}

	[Fact]
	public void RequestAcceptedWithAFullFriendListStaysAndTellsWhy()
	{
		using (StandInClient client = new StandInClient())
		{
			// A MaxFriends of 0 makes our friend list full from the start, so any accept must be
			// refused.
			client.Servers.Settings.MaxFriends = 0;
			Views.EnterLobby(client);
			StoredUser asking = Player(client, "asking");
			Ask(client, asking, Menus.Me(client));
			Views.Tap("FriendsButton");
			Views.Tap("FriendAcceptTabButton");

			Views.Tap("FriendAcceptButton", Id(asking));

			// The refusal shows an alert and keeps the request. The alert's OkButton then closes
			// the alert.
			Assert.True(Menus.Spawned("Dialog_AlertUserFriendsAreFull"));
			Assert.Single(Requests(client));
			Views.Tap("OkButton");
			Assert.False(Menus.Spawned("Dialog_AlertUserFriendsAreFull"));
		}
	}

	[Fact]
	public void RejectedRequestIsDropped()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			StoredUser asking = Player(client, "asking");
			Ask(client, asking, Menus.Me(client));
			Views.Tap("FriendsButton");
			Views.Tap("FriendAcceptTabButton");

			Views.Tap("FriendRejectButton", Id(asking));

			// Rejecting removes the request without creating a friendship on either side.
			Assert.Empty(Requests(client));
			lock (client.Servers.Store.Sync)
				Assert.Empty(asking.Friends);
			Assert.DoesNotContain("FriendRejectButton", Views.Screen());
		}
	}

	[Fact]
	public void FacebookIsLinkedAndItsFriendsWhoPlayAreListedAndAsked()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			StoredUser fbFriend = Player(client, "fbfriend");
			lock (client.Servers.Store.Sync)
				fbFriend.FacebookId = FacebookAccount.Local.FriendIds[0];
			// Logging out before the tab opens makes the tab show FacebookLoginButton.
			LoggedOutOfFacebook();
			Views.Tap("FriendsButton");
			Views.Tap("FriendFacebookTabButton");

			Views.Tap("FacebookLoginButton");

			// Logging in also stores FacebookAccount.Local.Id on our user in the server store.
			Assert.True(FB.IsLoggedIn);
			lock (client.Servers.Store.Sync)
				Assert.Equal(FacebookAccount.Local.Id, Menus.Me(client).FacebookId);
			Assert.Contains("\"fbfriend\"", Views.Screen());
			// The Facebook tab has its own send and cancel buttons, and they act on the same
			// request store as the other tabs.
			Views.Tap("FacebookFriendRequestSendButton", Id(fbFriend));
			Assert.Equal(fbFriend.UserId, Requests(client).Single().ToId);
			Views.Tap("FacebookFriendRequestCancelButton", Id(fbFriend));
			Assert.Empty(Requests(client));
		}
	}

	[Fact]
	public void SharedNewsFeedEarnsTheShareReward()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			LoggedOutOfFacebook();
			Views.Tap("FriendsButton");
			Views.Tap("FriendFacebookTabButton");
			Views.Tap("FacebookLoginButton");

			Views.Tap("FacebookNewsFeedButton");

			// The share reward is checked in the store as a mail with ProductId "ServerProduct"
			// that holds Item_Diamond, not on the screen.
			lock (client.Servers.Store.Sync)
				Assert.Contains(Menus.Me(client).Mails, x => x.ProductId == "ServerProduct" && x.Items.Any(i => i.ItemNameId == "Item_Diamond"));
		}
	}

	static void Points(StandInClient client, StoredUser user, int points)
	{
		lock (client.Servers.Store.Sync)
		{
			// Points and revision are set together, so the points carry the current week's
			// revision from UserStore.WeekRevision().
			user.TroopBattlePoint = points;
			user.TroopBattleRevision = UserStore.WeekRevision();
		}
	}

	/// <summary>The shown ranking lines as "rank name", top down.</summary>
	static string[] RankingLines()
	{
		// Ordering by descending position.y reads the lines top-down as displayed, whatever the
		// child order; each line is rank text, a space, then name text.
		return GameObject.Find("RankingGroup(Clone)").transform.Cast<Transform>().OrderByDescending(x => x.position.y)
			.Select(x => x.Find("UserRankingText").GetComponent<TextMesh>().text + " " + x.Find("UserNameText").GetComponent<TextMesh>().text).ToArray();
	}

	[Fact]
	public void OverallRankingListsEveryPlayerByPoints()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			Points(client, Player(client, "champion"), 50);
			// The client's own user is named "player", so it appears as "player" in the ranking.
			Points(client, Menus.Me(client), 10);

			Views.Tap("RankingButton");

			// 50 points rank above 10, giving champion 1 and player 2.
			Assert.Equal(new[] { "1 champion", "2 player" }, RankingLines());
			// Our own summary line repeats our rank, name and 10 points.
			Assert.Contains("\"2\", \"player\", \"10\", \"2\"", Views.Screen());
		}
	}

	[Fact]
	public void FriendsRankingRanksMeAmongMyFriends()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			StoredUser ally = Player(client, "ally"), rival = Player(client, "rival");
			Befriend(client, ally);
			Befriend(client, rival);
			Points(client, ally, 30);
			Points(client, rival, 30);
			Player(client, "stranger");
			Views.Tap("RankingButton");

			Views.Tap("FriendsRankingButton");

			// Ally and rival tie on 30, so both rank 1, and player with no points ranks 3 (30, 30,
			// 0 gives 1, 1, 3). Stranger is left out because it is not a friend. The lines are
			// sorted alphabetically because the order among tied lines is not fixed.
			Assert.Equal(new[] { "1 ally", "1 rival", "3 player" }, RankingLines().OrderBy(x => x).ToArray());
		}
	}

	[Fact]
	public void RewardInfoTabShowsTheWeeklyRewardsInsteadOfARanking()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			Views.Tap("RankingButton");
			// The ranking tab shows visit buttons, which the reward info tab must replace.
			Assert.Contains("VisitButton", Views.Screen());

			Views.Tap("RewardInfoButton");

			Assert.NotNull(GameObject.Find("RankingMenu(Clone)/RewardInfo"));
			Assert.DoesNotContain("VisitButton", Views.Screen());
		}
	}

	[Fact]
	public void RankersTroopIsVisited()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			StoredUser champion = Player(client, "champion");
			Points(client, champion, 50);
			Views.Tap("RankingButton");

			// The visit button carries the ranker's user id.
			Views.Tap("VisitButton", Id(champion));

			Assert.DoesNotContain("VisitButton", Views.Screen());
			// The visited troop's first character must be shown, read from the store under the
			// lock.
			lock (client.Servers.Store.Sync)
				Assert.Contains("CharacterButton " + champion.Characters[0].CharacterId, Views.Screen());
		}
	}

	/// <summary>The chat menu from the lobby, once the chat service has joined its first room.</summary>
	static void OpenChat()
	{
		// RunUntil reports whether the condition came true while running frames. A joined room of
		// 0 means no room has been joined yet.
		Assert.True(StandInClient.RunUntil(() => AttackOnChatting.GetAttackOnChatting().GetJoinedRoom() != 0));
		Views.Tap("ChattingButton");
	}

	static bool ChatShows(string line)
	{
		// Polls frames until the quoted line appears, because chat lines arrive over several
		// frames.
		return StandInClient.RunUntil(() => Views.Screen().Contains("\"" + line + "\""));
	}

	[Fact]
	public void ChatLineTypedIsSentAndShown()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			OpenChat();
			// The join notice names the room number the service reports.
			Assert.True(ChatShows("player joined channel " + AttackOnChatting.GetAttackOnChatting().GetJoinedRoom()));

			Views.Tap("ChattingInputButton");
			// Non-ASCII text checks that the typed line reaches the chat unchanged.
			Views.Type("hello, 世界");

			Assert.True(ChatShows("player: hello, 世界"));
		}
	}

	[Fact]
	public void ChannelNumberTypedInTheDialogIsJoined()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			OpenChat();

			Views.Tap("ChannelButton");
			Views.Tap("ChannelInputButton");
			Views.Type("12a345");
			// The assertion expects the letter to be dropped and only the first four digits kept:
			// "12a345" becomes "1234".
			Assert.Contains("\"1234\"", Views.Screen());
			Views.Tap("OkButton");

			// Tapping Ok must both join room 1234 and relabel the channel as "Ch.1234".
			Assert.True(StandInClient.RunUntil(() => AttackOnChatting.GetAttackOnChatting().GetJoinedRoom() == 1234));
			Assert.True(StandInClient.RunUntil(() => Views.Screen().Contains("\"Ch.1234\"")));
		}
	}

	/// <summary>Two honors received move the list up a line each (their events); the list comes back, so a friend's remove button still removes that friend.</summary>
	[Fact]
	public void FriendIsRemovedAfterTwoHonorsReceived()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			StoredUser[] friends = { Player(client, "a"), Player(client, "b"), Player(client, "c") };
			foreach (StoredUser friend in friends)
			{
				Befriend(client, friend);
				lock (client.Servers.Store.Sync)
				{
					Menus.Me(client).Friends[friend.UserId].HonorReceived = true;
					// Setting HonorSentMs to now, together with HonorReceived, makes our send
					// count as done, so each row offers the receive button directly.
					Menus.Me(client).Friends[friend.UserId].HonorSentMs = UserStore.NowMs();
				}
			}
			Views.Tap("FriendsButton");
			Views.Tap("HonorReceiveButton", Id(friends[0]));
			Views.Tap("HonorReceiveButton", Id(friends[1]));

			// The remove button is looked up by user id after two receives have changed the list,
			// so it must still reach friends[0].
			Views.Tap("FriendRemoveButton", Id(friends[0]));
			Views.Tap("OkButton");

			lock (client.Servers.Store.Sync)
				Assert.Empty(friends[0].Friends);
		}
	}

	/// <summary>With more friends than the list shows, a drag brings a later line into reach and its honor is sent.</summary>
	[Fact]
	public void DraggedListBringsALaterFriendInReach()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			for (int i = 0; i < 6; i++)
				Befriend(client, Player(client, "f" + i));
			Views.Tap("FriendsButton");
			// The sixth child of the list group is named "Friend" followed by a user id. Stripping
			// the prefix leaves the id text that Tap takes.
			string last = GameObject.Find("FriendListGroup(Clone)").transform.GetChild(5).name.Substring("Friend".Length);

			Views.Drag("FriendButton", 0, 6);
			Views.Tap("HonorSendButton", last);

			lock (client.Servers.Store.Sync)
				Assert.True(client.Servers.Store.Find(ulong.Parse(last)).Friends[GameInfo.GetMyUserId()].HonorReceived);
		}
	}
}
