/*
 * Checks two client paths: a battle-user reply that StoredUser.BattleUser builds from a seeded
 * rival, parsed by GameLogIn.ReceiveBattleUser into a UserData, and runtime localisation through
 * MultiLangText, MultiLangTextSource, MultiLanguage.ToText and the dictionaries. The reply is a
 * System.Text.Json object, printed and reparsed as the game's JSONObject, so fields can be removed
 * from it to show that the parsers return null on an incomplete reply.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Local data: server replies parsed into the local user data, and texts localised at
/// runtime. The rule tables and level look-ups are in RuleTableTests and DataLookupTests.
/// </summary>
public class LocalDataTests
{
	/// <summary>Another player as the battle replies carry them becomes a user whose troop lineup, weapon, sockets, stones and record the menus read.</summary>
	[Fact]
	public void BattleUserReplyBecomesAFullUserData()
	{
		using StandInClient client = new StandInClient();
		UserStore store = client.Servers.Store;
		StoredUser rival = store.CreateUser("android", "rival@localhost", string.Empty, "rival");
		// A two-star sword with a Pw 7 option holds a two-star Hp 25 soulstone in socket 1, and
		// the rival's third character equips it.
		StoredWeapon sword = new StoredWeapon { WeaponId = store.NewRowId(), ItemNameId = "Item_Sword", StarLevel = 2 };
		StoredSoulstone stone = new StoredSoulstone { SoulstoneId = store.NewRowId(), StarLevel = 2 };
		stone.Options.Add(new StoredOption { Type = (int)WEAPON_STATE_TYPE.Hp, Value = 25 });
		sword.Options.Add(new StoredOption { Type = (int)WEAPON_STATE_TYPE.Pw, Value = 7 });
		sword.Sockets[1] = stone.SoulstoneId;
		rival.Weapons.Add(sword);
		rival.Soulstones.Add(stone);
		rival.Characters[2].WeaponId = sword.WeaponId;
		rival.Lineups["troop_battle"].Characters = new[] { rival.Characters[2].CharacterId, 0UL, rival.Characters[0].CharacterId };
		rival.TroopBattlePoint = 40;
		rival.TroopBattleWin = 3;
		System.Text.Json.Nodes.JsonObject reply = rival.BattleUser();

		UserData user = GameLogIn.ReceiveBattleUser(new JSONObject(Json.Print(reply)));

		Assert.Equal("rival", user.DbLoginUserInfo.user_name);
		Assert.Equal(new[] { rival.Characters[2].CharacterId, rival.Characters[0].CharacterId }, user.FindBattleInCharacters("troop_battle").Where(x => x != null).Select(x => x.character_id));
		DbWeapon weapon = user.DbWeaponList.FindWeapon(sword.WeaponId);
		Assert.Equal((2, WEAPON_STATE_TYPE.Pw, 7f, stone.SoulstoneId), (weapon.star_level, weapon.WeaponParams.Single().Type, weapon.WeaponParams.Single().Value, weapon.sockets[1]));
		Assert.Equal(sword.WeaponId, user.FindCharacter(rival.Characters[2].CharacterId).weapon_id);
		Assert.Equal((WEAPON_STATE_TYPE.Hp, 25f), (user.DbSoulstoneList.FindSoulstone(stone.SoulstoneId).SoulstoneParams.Single().Type, user.DbSoulstoneList.FindSoulstone(stone.SoulstoneId).SoulstoneParams.Single().Value));
		Assert.Equal((40, 3), (user.DbTroopBattleInfo.battle_point, user.DbTroopBattleInfo.battle_win));

		reply.Remove("equipments");
		Assert.Null(GameLogIn.ReceiveBattleUser(new JSONObject(Json.Print(reply))));
		reply.Remove("characters");
		Assert.Null(TroopBattleMatchingMenu.ReceiveVisitUserData(new JSONObject(Json.Print(reply))));
	}

	/// <summary>
	/// The arguments alternate code and text, so an odd count would index past the end and throw.
	/// </summary>
	static MultiLanguage.TargetMultiText Texts(string key, params string[] codeAndText)
	{
		MultiLanguage.TargetMultiText texts = new MultiLanguage.TargetMultiText { Key = key };
		for (int i = 0; i < codeAndText.Length; i += 2)
			texts.MultiCountyText.Add(new MultiLanguage.CountryText { Code = codeAndText[i], Text = codeAndText[i + 1] });
		return texts;
	}

	/// <summary>A text shows the user's language, else Korean; switching the language redraws every text; keyed UI texts and the dictionaries resolve.</summary>
	[Fact]
	public void TextsShowTheUsersLanguageElseKorean()
	{
		using (new StandInClient())
		{
			// English is selected before the label is activated.
			GameInfo.GetGameInfo().Language = "eng";
			GameObject label = new GameObject("Label");
			TextMesh text = label.AddComponent<TextMesh>();
			label.SetActive(false);
			MultiLangText multiLangText = label.AddComponent<MultiLangText>();
			// The "TextMesh" key drives the TextMesh component's text, while "title" has only a
			// Korean text.
			multiLangText.TextList.Add(Texts("TextMesh", "kor", "k-hello", "eng", "hello"));
			multiLangText.TextList.Add(Texts("title", "kor", "k-title"));
			GameObject source = new GameObject("Source");
			MultiLangTextSource multiLangTextSource = source.AddComponent<MultiLangTextSource>();
			multiLangTextSource.TargetObjects = new List<GameObject> { new GameObject("Target").AddComponent<TextMesh>().gameObject };
			multiLangTextSource.MultiCountyText = Texts("x", "kor", "k-source", "eng", "source").MultiCountyText;

			label.SetActive(true);
			Engine.RunFrame(0.02f);
			Assert.Equal("hello", text.text);
			Assert.Equal("source", multiLangTextSource.TargetObjects[0].GetComponent<TextMesh>().text);
			// "m$(title)" is looked up on the label; "title" has only Korean, so the Korean text
			// is returned even with English selected, and "plain" has no marker and is returned as
			// it is.
			Assert.Equal("k-title", MultiLanguage.ToText(label, "m$(title)").Text);
			Assert.Equal("plain", MultiLanguage.ToText(label, "plain").Text);
			Assert.Equal("Raid", MultiLangDictionary.FindText("BattleId_raid_battle"));
			Assert.Equal("ff6040", StringDictionary.FindText("weapon_state_option_color_attack"));

			// No Japanese texts exist, so every redrawn text falls back to Korean.
			MultiLanguage.SwitchTextMeshText("jpn");
			Assert.Equal("k-hello", text.text);
			Assert.Equal("k-source", multiLangTextSource.TargetObjects[0].GetComponent<TextMesh>().text);
		}
	}
}
