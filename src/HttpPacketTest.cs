/*
 * Exercises HttpPacket by sending small JSON bodies to the inspector-set Url and logging the
 * replies. Start creates a root packet and runs TestDelegatePacket, which sends Test1 and Test5
 * directly from the root and wraps Test2 to Test4 in delegate packets. TestSequentialPacket
 * instead calls Test1 to Test3 directly and wraps only Test4. Test3Result and Test4 send further
 * requests from the packet they are given rather than from the root.
 */
using UnityEngine;

public class HttpPacketTest : MonoBehaviour
{
	/// <summary>
	/// The target of every test send except Test5, which posts to a fixed address.
	/// </summary>
	public string Url;

	void Start ()
	{
		HttpPacket httpRootPacket = HttpPacket.CreateRootHttpPacket();

		TestDelegatePacket(httpRootPacket);
	}

	void TestSequentialPacket(HttpPacket parentPacket)
	{
		Test1(parentPacket);
		Test2(parentPacket);
		Test3(parentPacket);

		// Deletegate Packet
		parentPacket.SendDelegatePacket(Test4, null, null);

		Test5(parentPacket);
	}

	void TestDelegatePacket(HttpPacket parentPacket)
	{
		Test1(parentPacket);
		parentPacket.SendDelegatePacket(Test2, null, null);
		parentPacket.SendDelegatePacket(Test3, null, null);
		parentPacket.SendDelegatePacket(Test4, null, null);

		Test5(parentPacket);
	}

	void OnRecvPacket(HttpPacket httpPacket)
	{
		CDebug.Log(httpPacket.Www);
	}

	void Test1(HttpPacket httpRootPacket)
	{
		JSONObject jsonPacket;

		jsonPacket = new JSONObject();
		jsonPacket.AddField("t1", "1");
		httpRootPacket.SendJsonPacket(Url, jsonPacket, OnRecvPacket, this.gameObject, null);
	}

	void Test2(HttpPacket httpRootPacket)
	{
		JSONObject jsonPacket;

		jsonPacket = new JSONObject();
		jsonPacket.AddField("t2", "1");
		httpRootPacket.SendJsonPacket(Url, jsonPacket, OnRecvPacket, this.gameObject, null);

		jsonPacket = new JSONObject();
		jsonPacket.AddField("t2", "2");
		httpRootPacket.SendJsonPacket(Url, jsonPacket, OnRecvPacket, this.gameObject, null);
	}

	void Test3(HttpPacket httpRootPacket)
	{
		JSONObject jsonPacket;

		jsonPacket = new JSONObject();
		jsonPacket.AddField("t3", "1");
		httpRootPacket.SendJsonPacket(Url, jsonPacket, Test3Result, this.gameObject, null);
	}

	void Test3Result(HttpPacket httpPacket)
	{
		JSONObject jsonPacket;

		jsonPacket = new JSONObject();
		jsonPacket.AddField("t3", "2");
		// The second t3 request is sent from the reply packet, so it can only start after the
		// first t3 reply has arrived.
		httpPacket.SendJsonPacket(Url, jsonPacket, OnRecvPacket, this.gameObject, null);
	}

	void Test4(HttpPacket httpPacket)
	{
		// The waiting object carries DestroyAfterObject with a five-second minimum and is passed
		// to SendManualPacket as its manual handle. Test4Result logs the end marker.
		GameObject watingObject = new GameObject("WatingObject");
		DestroyAfterObject destroyAfter = watingObject.AddComponent<DestroyAfterObject>();
		destroyAfter.SetMinDestroyTime(5.0f);

		CDebug.Log("*** Manual Packet is start*** ");
		httpPacket.SendManualPacket(watingObject, Test4Result, null, null);

		JSONObject jsonPacket = new JSONObject();
		jsonPacket.AddField("t4", "1");
		httpPacket.SendJsonPacket(Url, jsonPacket, OnRecvPacket, this.gameObject, null);
	}

	void Test4Result(HttpPacket httpPacket)
	{
		CDebug.Log("*** Manual Packet is end*** ");
	}

	void Test5(HttpPacket httpRootPacket)
	{
		JSONObject jsonPacket = new JSONObject();
		jsonPacket.AddField("user_id", 19);
		httpRootPacket.SendJsonPacket("https://gameserver.example/users/user/get", jsonPacket, Test5Result, this.gameObject, null);
	}

	void Test5Result(HttpPacket httpPacket)
	{
		// Parses the raw response text as JSON and prints it.
		JSONObject recvJson = new JSONObject(httpPacket.Www.text);
		recvJson.print(true);
	}
}
