/*
 * Static entry point for game-server requests. Every send goes through one shared root HttpPacket,
 * which is created on first use with its BaseUrl taken from GameServerUrl. The FromRoot helpers
 * fetch that root, forward their arguments unchanged and return whatever packet the root's send
 * method returns. ClearPackets clears the root's child packets.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// HTTP 패킷 인터페이스
/// </summary>
public class HttpToGameServer : MonoBehaviour
{
	public class DebugPacketLog
	{
		public string PacketName = string.Empty;
		public HttpPacket.HttpSendingData SendingData;
	}
	public static List<DebugPacketLog> DebugPacketLogList = new List<DebugPacketLog>();

	/// <summary>
	/// Shared by all callers. GetRootHttpPacket creates it when it is null, so setting it back to
	/// null makes the next call build a fresh root.
	/// </summary>
	public static HttpPacket RootHttpPacket = null;

	public static void AddPacketLog(HttpPacket httpPaket)
	{
	}

	public static void PrintDebugPacketLog()
	{
	}

	public static HttpPacket GetRootHttpPacket()
	{
		if (RootHttpPacket == null)
		{
			RootHttpPacket = HttpPacket.CreateRootHttpPacket();
			// This method sets BaseUrl only at the moment it creates the root.
			RootHttpPacket.BaseUrl = GameServerUrl.GetGameServerUrl();
			RootHttpPacket.gameObject.name = "GameServerRootHttpPacket";
		}

		return RootHttpPacket;
	}

	public static HttpPacket SendJsonPacketFromRoot(string url, JSONObject jsonObject, HttpPacketDelegate recvDelegate,
	                                                GameObject ownerObject = null, object paramObject = null)
	{
		HttpPacket rootPacket = GetRootHttpPacket();

		return rootPacket.SendJsonPacket(url, jsonObject, recvDelegate, ownerObject, paramObject);
	}

	public static HttpPacket SendDelegatePacketFromRoot(HttpPacketDelegate recvDelegate, GameObject ownerObject = null, object paramObject = null)
	{
		HttpPacket rootPacket = GetRootHttpPacket();

		return rootPacket.SendDelegatePacket(recvDelegate, ownerObject, paramObject);
	}

	public static HttpPacket SendManualPacketFromRoot(GameObject manualHandle, HttpPacketDelegate recvDelegate,
	                                                  GameObject ownerObject = null, object paramObject = null)
	{
		HttpPacket rootPacket = GetRootHttpPacket();

		return rootPacket.SendManualPacket(manualHandle, recvDelegate, ownerObject, paramObject);
	}

	public static void ClearPackets()
	{
		// Goes through GetRootHttpPacket, so calling this before any send creates the root.
		HttpPacket rootPacket = GetRootHttpPacket();
		rootPacket.ClearChildPackets();
	}

	public static void LogToConsole(string text)
	{
	}
}
