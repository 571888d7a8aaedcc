/*
 * Decides whether an HTTP packet should be traced by matching its PartialUrl against a fixed list
 * of server paths. Trace hands the decision entirely to TracePathMatch, which returns true for any
 * listed path and false for everything else. To trace a new endpoint, add its exact path as a
 * case.
 */
using System.Collections.Generic;

/// <summary>
/// HTTP 패킷 추적기
/// </summary>
public class HttpPacketTracer
{
	private const bool DebugPathMatch = true;

	static Dictionary<string, int> packetMatchingCounter;

	/// <summary>
	/// 패킷이 예년과 서버에 들어갈 항목이면 true 리턴
	/// </summary>
	/// <returns><c>true</c>, if trace was packetd, <c>false</c> otherwise.</returns>
	public static bool Trace(HttpPacket httpPacket)
	{
		// PATH 가 매칭되는 HTTP 패킷은 true 리턴
		return TracePathMatch(httpPacket);
	}

	/// <summary>
	/// 요청 패킷의 PATH 가 매칭되는지 찾는다
	/// </summary>
	/// <returns><c>true</c>, if path match was tracen, <c>false</c> otherwise.</returns>
	/// <param name="httpPacket">Http packet.</param>
	private static bool TracePathMatch(HttpPacket httpPacket)
	{
		// Matching uses the exact PartialUrl string, so a trailing slash, a query string or a
		// difference in letter case falls through to false.
		string partialUrl = httpPacket.GetHttpSendingData().PartialUrl;
		bool tracen = false;


		// Every listed case sets true. The groups only sort the paths by area, such as rules,
		// userdb, users, items and mails, so adding a path to any group has the same effect. A
		// path absent from every case, including a null PartialUrl, leaves tracen false.
		switch (partialUrl)
		{
		case "/rules/character_reinforcements/set":
		case "/rules/default_characters/set":
		case "/rules/products/set":
		case "/rules/items/set":
		case "/rules/battles/set":
			tracen = true;
			break;
		case "/userdb/users/get":
		case "/userdb/users/user/get":
		case "/userdb/users/user/get/by/email_id":
		case "/userdb/users/user/user_name/set":
		case "/userdb/login/custom":
		case "/userdb/login/custom_new":
		case "/userdb/login/android/auto":
		case "/userdb/login/ios/auto":
			tracen = true;
			break;
		case "/users/get":
		case "/users/user/get":
		case "/users/user/login":
		case "/users/user/lang/set":
			tracen = true;
			break;
		case "/characters/reinforcement/roll":
			tracen = true;
			break;
		case "/friends/get":
		case "/friends/register":
			tracen = true;
			break;
		case "/products/buy":
		case "/items/get":
		case "/items/sword/pay":
		case "/items/equipped/pay":
		case "/items/reward/roll":
		case "/friends/regen_honor/send":
		case "/equipments/get":
		case "/equipments/set":
			tracen = true;
			break;
		case "/mails/get":
		case "/mails/mail/accept":
		case "/mails/all/accept":
			tracen = true;
			break;
		case "/facebook/users/get":
		case "/facebook/users/user/get":
		case "/facebook/register":
			tracen = true;
			break;
		case "/users/troop_level/set":
		case "/troop_battle/random_matching/get":
			tracen = true;
			break;
		case "/characters/default/new":
		case "/characters/get":
		case "/characters/level_exp/set":
			tracen = true;
			break;
		case "/ranking/get":
			tracen = true;
			break;
		case "/users/ultimate_skill_character_id/set":
			tracen = true;
			break;
		case "/extended/basic_fields/set":
			tracen = true;
			break;
		case "/fake_users/set":
			tracen = true;
			break;
		case "/userdb/users/remove":
			tracen = true;
			break;
		case "/google/receipts/receipt/consume":
		case "/google/receipts/unconsumed/consume":
			tracen = true;
			break;
		case "/characters/reinforcement/set":
			tracen = true;
			break;
		}

		return tracen;
	}
}
