using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Mail, quests and achievements, against the in-process stand-in servers.</summary>
public class MailQuestTests
{
	/// <summary>The lobby, gold mails put in the store for the user, the regular check (every two minutes) that announces them, then the lobby's mail button.</summary>
	static void OpenMailbox(StandInClient client, params int[] golds)
	{
		Views.EnterLobby(client);
		lock (client.Servers.Store.Sync)
			foreach (int gold in golds)
				client.Servers.Store.SendMail(Menus.Me(client), 0, "admin", "ServerProduct", new List<Grant> { Grant.Item("Item_Gold", gold) }, string.Empty);
		Engine.RunFrame(120f);
		Menus.Settle();
		Views.Tap("MailButton");
	}

	static int Gold()
	{
		return GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold");
	}

	[Fact]
	public void MailboxListsTheMailsAndAcceptsOne()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenMailbox(client, 10, 20);
			int gold = Gold();
			Assert.Contains("\"10 Gold from admin\"", Views.Screen());
			Assert.Contains("\"20 Gold from admin\"", Views.Screen());
			string first;
			lock (client.Servers.Store.Sync)
				first = Menus.Me(client).Mails.First(x => x.FromName == "admin").MailId.ToString();

			Views.Tap("AcceptButton", first);

			Assert.Equal(gold + 10, Gold());
			Assert.DoesNotContain("10 Gold from admin", Views.Screen());
			lock (client.Servers.Store.Sync)
				Assert.DoesNotContain(Menus.Me(client).Mails, x => x.MailId.ToString() == first);
		}
	}

	[Fact]
	public void AcceptingAllMailsGrantsEveryItem()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenMailbox(client, 10, 20);
			int gold = Gold();

			Views.Tap("AcceptAllButton");
			Assert.Contains("모든 우편을 받으시겠습니까?", Views.Screen());
			Views.Tap("OkButton");

			Assert.Equal(gold + 100 + 30, Gold()); // the day's attendance reward and the two mails
			Assert.NotNull(GameObject.Find("MailMenu(Clone)/NoMailText"));
			lock (client.Servers.Store.Sync)
				Assert.Empty(Menus.Me(client).Mails);
		}
	}

	/// <summary>
	/// A quest schema: Daily, kill two bosses (then one more); Normal, kill three other monsters. The
	/// client holds it as the QuestManager prefab, the server as the schema the admin tool would commit
	/// (QuestManager.ExportQuestSchema).
	/// </summary>
	static void UseBossQuest(StandInClient client)
	{
		GameObject root = new GameObject("QuestManager");
		QuestManager manager = root.AddComponent<QuestManager>();
		AddQuest(root, "Daily", true, 2, 1);
		AddQuest(root, "Normal", false, 3);
		ManualFactory.GetFactory().AddObject(root);
		lock (client.Servers.Store.Sync)
			client.Servers.Store.QuestSchema = (JsonObject)JsonNode.Parse(manager.ExportQuestSchema().print());
	}

	/// <summary>A MonsterKillNoname quest in the category, one step for each target, rewarded with 50 gold a step.</summary>
	static void AddQuest(GameObject root, string category, bool isBoss, params int[] targets)
	{
		Menus.Child(root, "Categories/" + category).AddComponent<QuestCategory>();
		QuestTypeGroup_MonsterKillNoname.QuestMonsterKillNoname quest = new QuestTypeGroup_MonsterKillNoname.QuestMonsterKillNoname();
		foreach (int target in targets)
			quest.QuestSteps.Add(new QuestTypeGroup_MonsterKillNoname.QuestMonsterKillNonameStep { IsBoss = isBoss, TargetCount = target, RewardItem = "Item_Gold", RewardItemCount = 50 });
		Menus.Child(root, "Categories/" + category + "/MonsterKillNoname").AddComponent<QuestTypeGroup_MonsterKillNoname>().QuestList.Add(quest);
	}

	/// <summary>A new user's quests (the stand-in server starts with the shipped quest schema) show by tab, their texts filled in.</summary>
	[Fact]
	public void QuestsShowByTab()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			GameInfo.GetGameInfo().Language = "eng"; // the player's device language, the one the quests are written in

			Views.Tap("QuestButton");
			Assert.Contains("\"0/10\"", Views.Screen());
			Views.Tap("TabButton.Normal");
			Assert.DoesNotContain("\"0/10\"", Views.Screen());
			Assert.Contains("\"Own 1 hero of 2 stars\"", Views.Screen());
			Assert.DoesNotContain("{0}", Views.Screen());
		}
	}

	[Fact]
	public void CompletedQuestsRewardIsClaimed()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			for (int i = 0; i < 10; i++)
				AttackOnQuestManager.GetQuestManager().OnQuest_MonsterKillNoname(false);
			AttackOnQuestManager.GetAttackOnQuestManager().SendToReportingQuest();
			Menus.Settle();
			int gold = Gold();
			Views.Tap("QuestButton");

			Views.Tap("AcceptButton", "Daily.MonsterKillNoname.0");

			Assert.Equal(gold + 100, Gold());
			Assert.DoesNotContain("AcceptButton Daily.MonsterKillNoname.0", Views.Screen());
		}
	}

	static JSONObject BossQuest(string field)
	{
		return GameInfo.GetGameInfo().Quests.GetField("Daily").GetField("MonsterKillNoname").GetField(field)[0];
	}

	[Fact]
	public void BossKillsCountUpToTheTargetAndAreReported()
	{
		using (StandInClient client = new StandInClient())
		{
			UseBossQuest(client);
			client.LogIn();
			QuestManager quests = AttackOnQuestManager.GetQuestManager();

			quests.OnQuest_MonsterKillNoname(false);
			Assert.Equal(0UL, BossQuest("client_counts").ToUlong());
			for (int i = 0; i < 3; i++)
				quests.OnQuest_MonsterKillNoname(true);
			Assert.Equal(2UL, BossQuest("client_counts").ToUlong());

			Assert.NotNull(AttackOnQuestManager.GetAttackOnQuestManager().SendToReportingQuest());
			Menus.Settle();

			Assert.Equal(2UL, BossQuest("counts").ToUlong());
			Assert.Null(AttackOnQuestManager.GetAttackOnQuestManager().SendToReportingQuest());
		}
	}

	[Fact]
	public void AchievementIsUnlockedOnceOnItsMonstersKill()
	{
		using (StandInClient client = new StandInClient())
		{
			GameObject root = new GameObject("ArchivementsManager");
			root.AddComponent<ArchivementsManager>();
			QuestTypeGroup_MonsterKill.QuestMonsterKill quest = new QuestTypeGroup_MonsterKill.QuestMonsterKill();
			quest.QuestSteps.Add(new QuestTypeGroup_MonsterKill.QuestMonsterKillStep { BattleId = "adventure_battle", ChapterId = "Chapter1", MonsterName = "Slime", UserExtendId = "achievement_slime" });
			Menus.Child(root, "Categories/Archivements/MonsterKill").AddComponent<QuestTypeGroup_MonsterKill>().QuestList.Add(quest);
			ManualFactory.GetFactory().AddObject(root);
			List<string> unlocked = new List<string>();
			System.Func<string, object[], object> activity = AndroidJavaObject.ActivityHandler;
			AndroidJavaObject.ActivityHandler = (method, args) => { unlocked.Add(method + " " + args[0]); return null; };
			try
			{
				GameInfo.GameId gameId = new GameInfo.GameId { BattleId = "adventure_battle", ChapterId = "Chapter1" };
				ArchivementsManager achievements = ArchivementsManager.GetArchivementsManager();
				achievements.OnQuest_MonsterKill(gameId, "Bat");
				achievements.OnQuest_MonsterKill(gameId, "Slime");
				achievements.OnQuest_MonsterKill(gameId, "Slime");
			}
			finally
			{
				AndroidJavaObject.ActivityHandler = activity;
			}
			Assert.Equal(new[] { "unlockArchivement achievement_slime" }, unlocked);
		}
	}

	/// <summary>A box mail accepted in the first lobby of a session (after its attendance and notice dialogs): the item-pick result closes on its OK.</summary>
	[Fact]
	public void BoxMailsResultClosesInTheFirstLobby()
	{
		using (StandInClient client = new StandInClient())
		{
			LobbyTests.FirstLobbyOfSession(true);
			Views.EnterLobby(client);
			Views.Tap("OkButton");
			Views.Tap("OkButton");
			string mail;
			lock (client.Servers.Store.Sync)
				mail = client.Servers.Store.SendMail(Menus.Me(client), 0, "admin", "Product_Sword", null, string.Empty).MailId.ToString();
			Engine.RunFrame(120f);
			Menus.Settle();
			Views.Tap("MailButton");

			Views.Tap("AcceptButton", mail);
			Assert.NotNull(GameObject.Find("Dialog_ItemChoosedResult(Clone)"));
			Views.Tap("OkButton");

			Assert.Null(GameObject.Find("Dialog_ItemChoosedResult(Clone)"));
		}
	}

	/// <summary>A product the shop sends to the mail (from_id 1) reads as bought in the shop; the day's attendance reward names the game as its sender.</summary>
	[Fact]
	public void ShopMailReadsAsBoughtAndTheGamesMailNamesItsSender()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			GameInfo.GetGameInfo().Language = "eng";
			ShopTests.Buy("Product_PotionHp");
			Views.Tap("OkButton");
			Views.Tap("BackArrowButton");

			Views.Tap("MailButton");

			Assert.Contains("\"5 HP potions bought in the shop\"", Views.Screen());
			Assert.Contains("\"100 Gold from the game\"", Views.Screen());
		}
	}
}
