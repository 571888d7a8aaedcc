using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The raid relay's wire format as the client writes and reads it: the 6-byte header framing
/// (TcpPacket), the control and keep-alive packets (TcpToRelayServer) and the BinaryFormatter relay
/// packets (TcpParser with the Unity surrogates), and MultiplayGame taking them off a loopback socket.
/// </summary>
public class RelayPacketTests
{
	public RelayPacketTests()
	{
		Engine.Reset();
		ResourceFactories.RemoveOldResources();
		GameInfo.RebootGameInfo();
	}

	private static RelayPackets.CharacterTransform MakeCharacterTransform(ulong characterId)
	{
		RelayPackets.CharacterTransform packet = new RelayPackets.CharacterTransform();
		packet.character_id = characterId;
		packet.transform_data.t = new Vector3(120.5f, -3f, 42f);
		packet.transform_data.r = Quaternion.Euler(0f, 180f, 0f);
		packet.transform_data.s = new Vector3(-1f, 1f, 1f);
		return packet;
	}

	[Fact]
	public void ControlAndAlivePacketsCarryTheirIdsAndBodies()
	{
		JSONObject body = new JSONObject();
		body.AddField("control_id", "accepted");
		body.AddField("user_id", 12);
		byte[] control = TcpToRelayServer.MakeControlPacket(body);
		byte[] alive = TcpToRelayServer.MakeAlivePacket();

		TcpPacket.RecvPacket controlPacket = TcpPacket.GetRecvPacket(control.Concat(alive).ToArray());
		Assert.Equal(control.Length, controlPacket.PacketSize);
		Assert.Equal((ushort)RelayPacketIds.CONTROL_PACKET, controlPacket.PacketId);
		Assert.Equal((ushort)TcpPacket.SERIALIZE_TYPE.VALUE_ONLY, controlPacket.PacketSerializeType);
		Assert.Equal(body.print(false), TcpToRelayServer.ParseControlPacketBodyToText(controlPacket));
		Assert.Equal("accepted", TcpToRelayServer.ParseControlPacket(controlPacket).GetField("control_id").str);

		TcpPacket.RecvPacket alivePacket = TcpPacket.GetRecvPacket(alive);
		Assert.Equal(new byte[] { 6, 0, 1, 0, 0, 0 }, alive);
		Assert.Equal((ushort)RelayPacketIds.ALIVE, alivePacket.PacketId);
		Assert.Null(TcpToRelayServer.ParseControlPacket(alivePacket));

		// A packet not yet whole is left for the next read.
		Assert.Null(TcpPacket.GetRecvPacket(control.Take(control.Length - 1).ToArray()));
		Assert.Null(TcpPacket.GetRecvPacket(control.Take(5).ToArray()));
	}

	[Fact]
	public void RelayPacketReadsBackWithItsVectorAndQuaternion()
	{
		RelayPackets.CharacterTransform sent = MakeCharacterTransform(77);
		byte[] data = TcpParser.Serialize((ushort)RelayPacketIds.CharacterTransform, sent);

		Assert.Equal((ushort)RelayPacketIds.CharacterTransform, TcpPacket.GetPacketId(data));
		Assert.Equal((ushort)TcpPacket.SERIALIZE_TYPE.CSHAP, TcpPacket.GetPacketSerializeType(data));
		RelayPackets.CharacterTransform read = TcpParser.Deserialize<RelayPackets.CharacterTransform>(data);
		Assert.Equal(77UL, read.character_id);
		Assert.Equal(sent.transform_data.t, read.transform_data.t);
		Assert.Equal(sent.transform_data.r, read.transform_data.r);
		Assert.Equal(sent.transform_data.s, read.transform_data.s);

		// A body of any type that is not the game's own is not made.
		byte[] list = TcpParser.Serialize((ushort)RelayPacketIds.CharacterTransform, new System.Collections.Generic.List<string> { "x" });
		Assert.Null(TcpParser.Deserialize<object>(list));
	}

	/// <summary>
	/// The relay's bytes arrive in pieces that cut a packet in two: MultiplayGame handles each packet
	/// once it is whole (the accepted control packet, then a character's transform), and once accepted
	/// it sends its keep-alive.
	/// </summary>
	[Fact]
	public void MultiplayGameHandlesPacketsSplitAcrossReadsAndSendsItsKeepAlive()
	{
		Character character = new GameObject("Character").AddComponent<Character>();
		character.CharacterGameData.character_id = 77;
		SpawnedCharacters.GetSpawnedCharacters().AddCharacter(character);

		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		try
		{
			MultiplayGame game = MultiplayGame.CreateMultiplayGame();
			game.GetRelayServer().Url = "127.0.0.1";
			game.GetRelayServer().Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			game.ConnectToServer();
			using (Socket server = listener.AcceptSocket())
			{
				server.ReceiveTimeout = 5000;
				Assert.True(RunUntil(() => game.GetRelayServer().GetSocketState() == TcpClient.SOCKET_STATE.CONNECTED));

				JSONObject accepted = new JSONObject();
				accepted.AddField("control_id", "accepted");
				byte[] stream = TcpToRelayServer.MakeControlPacket(accepted)
					.Concat(TcpParser.Serialize((ushort)RelayPacketIds.CharacterTransform, MakeCharacterTransform(77))).ToArray();
				int cut = stream.Length - 10;
				server.Send(stream, 0, cut, SocketFlags.None);
				RunUntil(() => false, 0.3);
				Assert.Equal(Vector3.zero, character.transform.position);

				server.Send(stream, cut, stream.Length - cut, SocketFlags.None);
				Assert.True(RunUntil(() => character.transform.position != Vector3.zero));
				Assert.Equal(new Vector3(120.5f, -3f, 42f), character.transform.position);
				Assert.Equal(Quaternion.Euler(0f, 180f, 0f), character.transform.rotation);

				byte[] keepAlive = new byte[6];
				int received = 0;
				while (received < keepAlive.Length)
					received += server.Receive(keepAlive, received, keepAlive.Length - received, SocketFlags.None);
				Assert.Equal(TcpToRelayServer.MakeAlivePacket(), keepAlive);
			}
		}
		finally
		{
			MultiplayGame.DestoryMultiplayGame();
			listener.Stop();
		}
	}

	private static bool RunUntil(Func<bool> done, double seconds = 5)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done())
		{
			if (watch.Elapsed.TotalSeconds > seconds)
				return false;
			Engine.RunFrame(0.02f);
			Thread.Sleep(2);
		}
		return true;
	}
}
