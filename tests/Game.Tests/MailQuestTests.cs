using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Mail, quests and achievements (jobs.md §10), against the in-process stand-in servers.</summary>
public class MailQuestTests
{
	/// <summary>Mails put in the store for the logged-in user, announced as the regular check does, then the mail menu opened.</summary>
	static MailMenu OpenMailbox(StandInClient client, params int[] golds)
	{
		StoredUser me = Menus.Me(client);
		ulong last = 0;
		lock (client.Servers.Store.Sync)
		{
			foreach (int gold in golds)
				last = client.Servers.Store.SendMail(me, 0, "admin", "ServerProduct", new List<Grant> { Grant.Item("Item_Gold", gold) }, "gift").MailId;
		}
		JSONObject lastMail = new JSONObject();
		lastMail.AddField("mail_id", last);
		AttackOnMail.GetAttackOnMail().OnRecvLastMailId(lastMail);

		GameObject menuObject = new GameObject("MailMenu");
		menuObject.AddComponent<TouchScroller>();
		MailMenu menu = menuObject.AddComponent<MailMenu>();
		Menus.Settle();
		return menu;
	}

	[Fact]
	public void MailboxPollsTheNewMailsWithTheirItems()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			OpenMailbox(client, 10, 20);

			List<AttackOnMail.ServerMail> mails = AttackOnMail.GetAttackOnMail().GetServerMails();
			Assert.Equal(2, mails.Count);
			Assert.Equal("Item_Gold", mails[1].SingleServerProductItem.item_name_id);
			Assert.Equal(20, mails[1].SingleServerProductItem.item_count);
			Assert.False(AttackOnMail.GetAttackOnMail().HasNewMail());
		}
	}

	[Fact]
	public void AcceptingOneMailGrantsItsItemAndDropsIt()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			int gold = GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold");
			MailMenu menu = OpenMailbox(client, 10, 20);
			ulong first = AttackOnMail.GetAttackOnMail().GetServerMails()[0].mail_id;

			menu.OnButtonUp(Menus.Button("AcceptButton", first.ToString()));
			Menus.Settle();

			Assert.Equal(gold + 10, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold"));
			Assert.DoesNotContain(AttackOnMail.GetAttackOnMail().GetServerMails(), x => x.mail_id == first);
			lock (client.Servers.Store.Sync)
				Assert.Single(Menus.Me(client).Mails);
		}
	}

	[Fact]
	public void AcceptingAllMailsGrantsEveryItem()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			int gold = GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold");
			MailMenu menu = OpenMailbox(client, 10, 20);

			menu.AcceptAllMailsPrefab = Menus.DialogPrefab("Dialog_AcceptAllMails");
			menu.OnButtonUp(Menus.Button("AcceptAllButton"));
			Menus.PressOk("Dialog_AcceptAllMails");
			Menus.Settle();

			Assert.Equal(gold + 30, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold"));
			Assert.Empty(AttackOnMail.GetAttackOnMail().GetServerMails());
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

	/// <summary>The quest menu with its tabs (Daily, Normal) and its line prefabs.</summary>
	static QuestMenu OpenQuests()
	{
		GameObject prefabs = new GameObject("QuestMenuPrefabs");
		Menus.Child(prefabs, "QuestGroup");
		Menus.Child(prefabs, "QuestCompleted/AcceptButton").AddComponent<GuiButton>().ButtonId = "AcceptButton";
		Menus.Child(prefabs, "QuestUncompleted/QuestProgress/ProgressText").AddComponent<TextMesh>();
		GameObject menuObject = new GameObject("QuestMenu");
		menuObject.AddComponent<TouchScroller>();
		foreach (string category in new[] { "Daily", "Normal" })
			Menus.Child(menuObject, "TabMenu/TabButtons/" + category).AddComponent<GuiButton>().UserExtendId = category;
		QuestMenu menu = menuObject.AddComponent<QuestMenu>();
		menu.QuestMenuPrefabs = prefabs;
		Menus.Settle();
		return menu;
	}

	/// <summary>The lines the quest menu shows now.</summary>
	static Transform[] QuestLines()
	{
		return GameObject.Find("QuestGroup(Clone)").transform.Cast<Transform>().ToArray();
	}

	[Fact]
	public void QuestTabsShowTheirCategorysQuests()
	{
		using (StandInClient client = new StandInClient())
		{
			UseBossQuest(client);
			client.LogIn();
			AttackOnQuestManager.GetQuestManager().OnQuest_MonsterKillNoname(false);
			QuestMenu menu = OpenQuests();
			Assert.Equal("0/2", QuestLines().Single().Find("QuestProgress/ProgressText").GetComponent<TextMesh>().text);

			menu.OnButtonUp(Menus.Button("TabButton.Normal", "Normal"));

			Assert.Equal("1/3", QuestLines().Single().Find("QuestProgress/ProgressText").GetComponent<TextMesh>().text);
			Assert.True(GameObject.Find("QuestMenu/TabMenu/TabButtons/Normal").GetComponent<GuiButton>().ButtonIsSwitched);
		}
	}

	[Fact]
	public void ClaimingACompletedQuestGrantsTheRewardAndMovesToTheNextStep()
	{
		using (StandInClient client = new StandInClient())
		{
			UseBossQuest(client);
			client.LogIn();
			int gold = GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold");
			AttackOnQuestManager.GetQuestManager().OnQuest_MonsterKillNoname(true);
			AttackOnQuestManager.GetQuestManager().OnQuest_MonsterKillNoname(true);
			AttackOnQuestManager.GetAttackOnQuestManager().SendToReportingQuest();
			Menus.Settle();
			QuestMenu menu = OpenQuests();
			Transform line = QuestLines().Single();
			Assert.Equal("QuestCompleted", line.name);

			Menus.TouchScrollerButton(menu.GetComponent<TouchScroller>(), line.Find("AcceptButton").GetComponent<GuiButton>());
			Menus.Settle();

			Assert.Equal(gold + 50, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold"));
			Assert.Equal(1UL, BossQuest("status").ToUlong());
			Assert.Equal("0/1", QuestLines().Single().Find("QuestProgress/ProgressText").GetComponent<TextMesh>().text);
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
}
