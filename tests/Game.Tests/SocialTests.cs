using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Social: friends, Facebook, ranking and chat (jobs.md §11), against the in-process stand-in servers.</summary>
public class SocialTests
{
	/// <summary>Another player in the stand-in's store.</summary>
	static StoredUser Player(StandInClient client, string name)
	{
		lock (client.Servers.Store.Sync)
			return client.Servers.Store.CreateUser("android", name + "@localhost", string.Empty, name);
	}

	static void Befriend(StandInClient client, StoredUser other)
	{
		lock (client.Servers.Store.Sync)
			client.Servers.Store.MakeFriends(Menus.Me(client), other);
	}

	static void Ask(StandInClient client, StoredUser from, StoredUser to)
	{
		lock (client.Servers.Store.Sync)
			client.Servers.Store.AddFriendshipRequest(from.UserId, to.UserId);
	}

	static List<FriendshipRequest> Requests(StandInClient client)
	{
		lock (client.Servers.Store.Sync)
			return client.Servers.Store.FriendshipRequests.ToList();
	}

	/// <summary>The friends menu with its tab scrollers and dialogs, started (it polls the friend list).</summary>
	static FriendsMenu OpenFriends()
	{
		GameObject menuObject = new GameObject("FriendsMenu");
		foreach (string path in new[] { "FriendListTab", "FriendFacebookTab", "FriendRequestTab/TouchScroller_FriendRequestCancel", "FriendRequestTab/TouchScroller_FriendRequestSend", "FriendAcceptTab" })
			Menus.Child(menuObject, "TabMenuBodies/" + path).AddComponent<TouchScroller>();
		FriendsMenu menu = menuObject.AddComponent<FriendsMenu>();
		menu.Dialog_ConfirmRemoveFriendPrefab = Menus.DialogPrefab("Dialog_ConfirmRemoveFriend");
		menu.Dialog_CannotRemoveFriendInTimePrefab = Menus.DialogPrefab("Dialog_CannotRemoveFriendInTime");
		menu.Dialog_AlertUserFriendsAreFullPrefab = Menus.DialogPrefab("Dialog_AlertUserFriendsAreFull");
		menu.Dialog_AlertFriendFriendsAreFullPrefab = Menus.DialogPrefab("Dialog_AlertFriendFriendsAreFull");
		Menus.Settle();
		return menu;
	}

	static void Press(FriendsMenu menu, string buttonId, StoredUser other = null)
	{
		menu.OnButtonUp(Menus.Button(buttonId, other == null ? null : other.UserId.ToString()));
		Menus.Settle();
	}

	static AttackOnFriends Friends
	{
		get { return AttackOnFriends.GetAttackOnFriends(); }
	}

	[Fact]
	public void FriendListIsPolledOnOpeningAndThenThrottled()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser ally = Player(client, "ally");
			Befriend(client, ally);

			FriendsMenu menu = OpenFriends();
			AttackOnFriends.FriendInfo friend = Friends.GetFriendsInfos().Single();
			Assert.Equal(ally.UserId, friend.user_id);
			Assert.Equal("ally", friend.user_name);
			Assert.Equal(ally.UserId, friend.represent_character.user_id);

			Befriend(client, Player(client, "later"));
			Press(menu, "FriendListTabButton");
			Assert.Single(Friends.GetFriendsInfos());
		}
	}

	[Fact]
	public void HonorSentToAFriendWaitsForThem()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser ally = Player(client, "ally");
			Befriend(client, ally);
			FriendsMenu menu = OpenFriends();

			Press(menu, "HonorSendButton", ally);

			Assert.NotEqual(0UL, Friends.GetFriendsInfos().Single().honor_sent_time);
			lock (client.Servers.Store.Sync)
				Assert.True(ally.Friends[GameInfo.GetMyUserId()].HonorReceived);
		}
	}

	[Fact]
	public void HonorFromAFriendIsReceivedOnce()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser ally = Player(client, "ally");
			Befriend(client, ally);
			lock (client.Servers.Store.Sync)
				Menus.Me(client).Friends[ally.UserId].HonorReceived = true;
			FriendsMenu menu = OpenFriends();
			Assert.True(Friends.GetFriendsInfos().Single().honor_received);
			int honor = GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Honor");

			Press(menu, "HonorReceiveButton", ally);
			Press(menu, "HonorReceiveButton", ally);

			Assert.Equal(honor + client.Servers.Settings.HonorPerFriend, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Honor"));
			Assert.False(Friends.GetFriendsInfos().Single().honor_received);
		}
	}

	[Fact]
	public void FriendIsRemovedAfterConfirming()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser ally = Player(client, "ally");
			Befriend(client, ally);
			FriendsMenu menu = OpenFriends();

			menu.OnButtonUp(Menus.Button("FriendRemoveButton", ally.UserId.ToString()));
			Menus.PressOk("Dialog_ConfirmRemoveFriend");
			Menus.Settle();

			Assert.Empty(Friends.GetFriendsInfos());
			lock (client.Servers.Store.Sync)
				Assert.Empty(ally.Friends);
		}
	}

	[Fact]
	public void PlayerFoundByNameCanBeAskedToBeAFriend()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser rival = Player(client, "rival");
			FriendsMenu menu = OpenFriends();

			Press(menu, "FriendSearchButton");
			TouchScreenKeyboard.Current.text = "rival";
			TouchScreenKeyboard.Current.done = true;
			Menus.Settle();
			Press(menu, "FriendRequestSendButton", rival);

			FriendshipRequest request = Requests(client).Single();
			Assert.Equal(GameInfo.GetMyUserId(), request.FromId);
			Assert.Equal(rival.UserId, request.ToId);
			Assert.Equal(request.FriendshipId, Friends.GetFriendshipsInfoList().Single().Friendship.friendship_id);
		}
	}

	[Fact]
	public void RequestTabListsRequestsAndRecommendsOthers()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser asking = Player(client, "asking");
			StoredUser stranger = Player(client, "stranger");
			Ask(client, asking, Menus.Me(client));
			FriendsMenu menu = OpenFriends();

			Press(menu, "FriendRequestTabButton");

			Assert.Equal(asking.UserId, Friends.GetFriendshipsInfoList().Single().Friend.user_id);
			Assert.Equal(stranger.UserId, Friends.GetRecommendedFriendsInfoList().Single().user_id);
			Assert.Equal(1, Friends.GetRequestedFriendsCount());

			Press(menu, "FriendRequestSendButton", stranger);
			Assert.Contains(Requests(client), x => x.ToId == stranger.UserId);
		}
	}

	[Fact]
	public void SentRequestIsCancelled()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser wanted = Player(client, "wanted");
			Ask(client, Menus.Me(client), wanted);
			FriendsMenu menu = OpenFriends();
			Press(menu, "FriendRequestTabButton");

			Press(menu, "FriendRequestCancelButton", wanted);

			Assert.Empty(Requests(client));
			Assert.Empty(Friends.GetFriendshipsInfoList());
		}
	}

	[Fact]
	public void AcceptedRequestMakesAFriend()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser asking = Player(client, "asking");
			Ask(client, asking, Menus.Me(client));
			FriendsMenu menu = OpenFriends();
			Press(menu, "FriendAcceptTabButton");

			Press(menu, "FriendAcceptButton", asking);

			Assert.Equal(asking.UserId, Friends.GetFriendsInfos().Single().user_id);
			Assert.Empty(Friends.GetFriendshipsInfoList());
			Assert.Equal(0, Friends.GetRequestedFriendsCount());
			lock (client.Servers.Store.Sync)
				Assert.True(asking.Friends.ContainsKey(GameInfo.GetMyUserId()));
		}
	}

	[Fact]
	public void RequestAcceptedWithAFullFriendListStaysAndTellsWhy()
	{
		using (StandInClient client = new StandInClient())
		{
			client.Servers.Settings.MaxFriends = 0;
			client.LogIn();
			StoredUser asking = Player(client, "asking");
			Ask(client, asking, Menus.Me(client));
			FriendsMenu menu = OpenFriends();
			Press(menu, "FriendAcceptTabButton");

			Press(menu, "FriendAcceptButton", asking);

			Assert.Single(Friends.GetFriendshipsInfoList());
			Assert.Empty(Friends.GetFriendsInfos());
			Assert.True(Menus.Spawned("Dialog_AlertUserFriendsAreFull"));
		}
	}

	[Fact]
	public void RejectedRequestIsDropped()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser asking = Player(client, "asking");
			Ask(client, asking, Menus.Me(client));
			FriendsMenu menu = OpenFriends();
			Press(menu, "FriendAcceptTabButton");

			Press(menu, "FriendRejectButton", asking);

			Assert.Empty(Requests(client));
			Assert.Empty(Friends.GetFriendshipsInfoList());
			Assert.Empty(Friends.GetFriendsInfos());
		}
	}

	/// <summary>The ranking menu with its tabs, reward info and line prefabs; started (it polls the overall ranking).</summary>
	static RankingMenu OpenRanking()
	{
		GameObject prefabs = new GameObject("RankingMenuPrefabs");
		Menus.Child(prefabs, "RankingGroup");
		Menus.Child(prefabs, "RankingLine/UserNameText").AddComponent<TextMesh>();
		Menus.Child(prefabs, "RankingLine/UserRankingText").AddComponent<TextMesh>();
		GameObject menuObject = new GameObject("RankingMenu");
		menuObject.AddComponent<TouchScroller>();
		foreach (string tab in new[] { "FriendsRankingButton", "TotalRankingButton", "RewardInfoButton" })
			Menus.Child(menuObject, "TabMenu/TabButtons/" + tab).AddComponent<GuiButton>().ButtonId = tab;
		Menus.Child(menuObject, "RewardInfo").SetActive(false);
		RankingMenu menu = menuObject.AddComponent<RankingMenu>();
		menu.RankingMenuPrefabs = prefabs;
		Menus.Settle();
		return menu;
	}

	/// <summary>The shown ranking lines as "rank name".</summary>
	static string[] RankingLines()
	{
		return GameObject.Find("RankingGroup(Clone)").transform.Cast<Transform>()
			.Select(x => x.Find("UserRankingText").GetComponent<TextMesh>().text + " " + x.Find("UserNameText").GetComponent<TextMesh>().text).ToArray();
	}

	static void Points(StandInClient client, StoredUser user, int points)
	{
		lock (client.Servers.Store.Sync)
		{
			user.TroopBattlePoint = points;
			user.TroopBattleRevision = UserStore.WeekRevision();
		}
	}

	static void PressTab(RankingMenu menu, string tab)
	{
		menu.OnButtonUp(GameObject.Find("RankingMenu/TabMenu/TabButtons/" + tab).GetComponent<GuiButton>());
		Menus.Settle();
	}

	[Fact]
	public void FriendsRankingRanksMeAmongMyFriends()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser ally = Player(client, "ally"), rival = Player(client, "rival");
			Befriend(client, ally);
			Befriend(client, rival);
			Points(client, ally, 30);
			Points(client, rival, 30);
			Player(client, "stranger");
			RankingMenu menu = OpenRanking();

			PressTab(menu, "FriendsRankingButton");

			Assert.Equal(new[] { "1 ally", "1 rival", "3 player" }, RankingLines());
		}
	}

	[Fact]
	public void OverallRankingListsEveryPlayerByPoints()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			Points(client, Player(client, "champion"), 50);
			Points(client, Menus.Me(client), 10);
			RankingMenu menu = OpenRanking();
			PressTab(menu, "FriendsRankingButton");

			PressTab(menu, "TotalRankingButton");

			Assert.Equal(new[] { "1 champion", "2 player" }, RankingLines());
		}
	}

	[Fact]
	public void RewardInfoTabShowsTheRewardsInsteadOfARanking()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			RankingMenu menu = OpenRanking();

			PressTab(menu, "RewardInfoButton");

			Assert.True(GameObject.Find("RankingMenu/RewardInfo").activeSelf);
			Assert.Null(GameObject.Find("RankingGroup(Clone)"));
		}
	}

	[Fact]
	public void FacebookLoginLinksTheAccount()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			FriendsMenu menu = OpenFriends();

			Press(menu, "FacebookLoginButton");

			Assert.True(FB.IsLoggedIn);
			Assert.Equal(FacebookAccount.Local.Id, GameInfo.GetMyUserData().DbFacebook.facebook_id);
			lock (client.Servers.Store.Sync)
				Assert.Equal(FacebookAccount.Local.Id, Menus.Me(client).FacebookId);
		}
	}

	[Fact]
	public void FacebookFriendsWhoPlayAreListedAndCanBeAsked()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser fbFriend = Player(client, "fbfriend");
			lock (client.Servers.Store.Sync)
				fbFriend.FacebookId = FacebookAccount.Local.FriendIds[0];
			FriendsMenu menu = OpenFriends();

			Press(menu, "FacebookLoginButton");

			Assert.Equal(fbFriend.UserId, Friends.GetFacebookFrinedsInfoList().Single().user_id);
			Assert.True(StandInClient.RunUntil(() => Friends.GetFacebookPicture(fbFriend.FacebookId) != null));
			Press(menu, "FacebookFriendRequestSendButton", fbFriend);
			Assert.Equal(fbFriend.UserId, Requests(client).Single().ToId);
			Press(menu, "FacebookFriendRequestCancelButton", fbFriend);
			Assert.Empty(Requests(client));
		}
	}

	[Fact]
	public void SharedNewsFeedEarnsTheShareReward()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			lock (client.Servers.Store.Sync)
				Menus.Me(client).FacebookId = FacebookAccount.Local.Id;
			client.LogIn();
			FriendsMenu menu = OpenFriends();
			menu.FeedLink = "https://localhost/game";
			menu.FeedPicture = "https://localhost/game.png";

			Press(menu, "FacebookNewsFeedButton");
			Menus.Settle();

			lock (client.Servers.Store.Sync)
				Assert.Equal("ServerProduct", Menus.Me(client).Mails.Single().ProductId);
		}
	}

	/// <summary>The chat menu with its line prefabs and channel dialog, once the chat service has joined its first room.</summary>
	static ChattingMenu OpenChat()
	{
		GameObject menuObject = new GameObject("ChattingMenu");
		menuObject.AddComponent<TouchScroller>();
		Menus.Child(menuObject, "Prefabs/ChatGroupPrefab").AddComponent<TouchScrollingPanel>();
		Menus.Child(menuObject, "Prefabs/ChatLinePrefab").AddComponent<TextMesh>();
		Menus.Child(menuObject, "Prefabs/Dialog_InputChattingChannelPrefab").AddComponent<Dialog_InputChattingChannel>().DialogId = "Dialog_InputChattingChannel";
		ChattingMenu menu = menuObject.AddComponent<ChattingMenu>();
		menu.ChatTextFormat = "{0}: {1}";
		menu.UserJoinedRoomTextFormat = "{0} joined channel {1}";
		Assert.True(StandInClient.RunUntil(() => AttackOnChatting.GetAttackOnChatting().GetJoinedRoom() != 0));
		return menu;
	}

	static bool ChatShows(string line)
	{
		return StandInClient.RunUntil(() => Object.FindObjectsOfType<TextMesh>().Any(x => x.name.StartsWith("ChatLine") && x.text == line));
	}

	static void Type(string text)
	{
		TouchScreenKeyboard.Current.text = text;
		TouchScreenKeyboard.Current.done = true;
		Engine.RunFrame(0.02f);
	}

	[Fact]
	public void ChatTextReachesTheRoom()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			ChattingMenu menu = OpenChat();
			int room = AttackOnChatting.GetAttackOnChatting().GetJoinedRoom();
			Assert.True(ChatShows("player joined channel " + room));

			menu.OnButtonUp(Menus.Button("ChattingInputButton"));
			Type("hello, 世界");

			Assert.True(ChatShows("player: hello, 世界"));
		}
	}

	[Fact]
	public void ChannelNumberTypedInTheDialogIsJoined()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			ChattingMenu menu = OpenChat();

			menu.OnButtonUp(Menus.Button("ChannelButton"));
			Object.FindObjectsOfType<Dialog_InputChattingChannel>().Last().OnButton(Menus.Button("ChannelInputButton"), false, null);
			Type("12a345");
			Menus.PressOk("Dialog_InputChattingChannel");

			Assert.True(StandInClient.RunUntil(() => AttackOnChatting.GetAttackOnChatting().GetJoinedRoom() == 1234));
			Assert.Equal(1234, menu.JoinedRoom);
		}
	}
}
