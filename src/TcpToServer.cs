/*
 * MonoBehaviour front end for TcpClient. It forwards connect, close, state and raw send calls, and
 * turns the received byte stream into whole packets. HandlePacketBuffer drains TcpClient into a
 * local buffer that persists between calls, so a frame split across reads is completed on a later
 * call.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;

public class TcpToServer : MonoBehaviour
{
	public delegate void HandlePacketDelegate(TcpPacket.RecvPacket recvPacket);

	TcpClient TcpClientObject = new TcpClient();
	private List<byte> ReceivedBuffer = new List<byte>();
	/// <summary>
	/// An array copy of ReceivedBuffer, rebuilt after every change because TcpPacket.GetRecvPacket
	/// takes a byte array.
	/// </summary>
	private byte[] ReceivedBufferArray = new byte[0];

	public void ConnectToServer(string serverIp, int serverPort)
	{
		TcpClientObject.ConnectToServer(serverIp, serverPort);
	}

	public TcpClient.SOCKET_STATE GetSocketState()
	{
		return TcpClientObject.GetSocketState();
	}

	public void InitSocketState()
	{
		TcpClientObject.SetSocketState(TcpClient.SOCKET_STATE.NONE);
	}

	public void CloseConnection()
	{
		TcpClientObject.CloseConnection();
	}

	public void SendData(byte[] byteData)
	{
		TcpClientObject.Send(byteData);
	}

	public byte[] PopReceivedData()
	{
		return TcpClientObject.PopReceivedData();
	}

	public void SendString(string data)
	{
		byte[] byteData = Encoding.UTF8.GetBytes(data);
		
		TcpClientObject.Send(byteData);
	}

	public string PopReceivedString()
	{
		byte[] buffer = TcpClientObject.PopReceivedData();
		
		return Encoding.UTF8.GetString(buffer);
	}

	/// <summary>
	/// Caps the number of packets handled per call. Leftovers stay buffered and are handled on the
	/// next call, even if no new data arrives.
	/// </summary>
	private const int MAX_PACKET_HANDLE_COUNT = 100;

	// packetHandler를 차례대로 호출한다
	public bool HandlePacketBuffer(HandlePacketDelegate packetHandler)
	{
		// 수신 데이터 - 변화 있음
		byte[] receivedData = PopReceivedData();
		// When there are no new bytes but buffered data is left, parsing is still attempted.
		if(receivedData.Length != 0)
		{
			ReceivedBuffer.AddRange(receivedData);
			ReceivedBufferArray = ReceivedBuffer.ToArray();
		}
		// 수신데이터 - 변화 없음, 처리해야할 버퍼 없음
		else if(0 >= ReceivedBufferArray.Length)
		{
			return false;
		}

		for (int t = 0; t < MAX_PACKET_HANDLE_COUNT; ++t)
		{
			TcpPacket.RecvPacket recvPacket = TcpPacket.GetRecvPacket(ReceivedBufferArray);
			// Stops at the first incomplete frame. The result is true only if at least one packet
			// was handled during this call.
			if(null == recvPacket)
				return 0 < t;
			
			// 패킷 처리
			{
				// The frame is removed before the handler runs. With two whole frames and 3 extra
				// bytes buffered, the handler runs twice, the call returns true, and the 3 bytes
				// wait for more data.
				ReceivedBuffer.RemoveRange(0, recvPacket.PacketSize);
				ReceivedBufferArray = ReceivedBuffer.ToArray();
				
				packetHandler(recvPacket);
			}
		}

		return true;
	}
}
