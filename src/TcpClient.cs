/*
 * Wraps an asynchronous TCP socket whose callbacks may run on other threads, so the socket state
 * and the received bytes are each guarded by a lock. ConnectToServer starts BeginConnect, and
 * ConnectCallback marks the state CONNECTED and starts Receive. Each ReceiveCallback then appends
 * the bytes it got to ReceivedBuffer and issues the next read. Callers poll GetSocketState and
 * drain bytes with PopReceivedData, while Send queues writes with BeginSend. Any caught exception
 * sets the state to FAILED, and a zero-byte read sets DISCONNECTED_BY_SERVER.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

public class TcpClient
{
	public enum SOCKET_STATE
	{
		NONE = 0,
		CONNECTING,
		CONNECTED,
		FAILED,
		DISCONNECTED_BY_SERVER,
	}

	/// <summary>
	/// Written from socket callbacks and read by callers, so access goes through SetSocketState and
	/// GetSocketState under SocketStateLock.
	/// </summary>
	SOCKET_STATE SocketState = SOCKET_STATE.NONE;
	Socket ClientSocket = null;

	object ReceivedBufferLock = new object();
	/// <summary>
	/// Appended to by ReceiveCallback and drained by PopReceivedData, both under
	/// ReceivedBufferLock.
	/// </summary>
	public List<byte> ReceivedBuffer = new List<byte>();
	object SocketStateLock = new object();

	public void SetSocketState(SOCKET_STATE socketState)
	{
		lock(SocketStateLock)
		{
			SocketState = socketState;
		}
	}

	public SOCKET_STATE GetSocketState()
	{
		SOCKET_STATE socketState = SOCKET_STATE.NONE;
		lock(SocketStateLock)
		{
			socketState = SocketState;
		}

		return socketState;
	}

	public void ConnectToServer(string serverIp, int serverPort)
	{
		// The state is CONNECTING before the attempt starts. It becomes CONNECTED or FAILED only
		// from the callback or from the catch below.
		SetSocketState(SOCKET_STATE.CONNECTING);

		try
		{
			IPHostEntry ipHostInfo = Dns.Resolve(serverIp);
			// Only the first resolved address is tried, using an IPv4 stream socket.
			IPAddress serverIpAddress = ipHostInfo.AddressList[0];
			IPEndPoint remoteEndPoint = new IPEndPoint(serverIpAddress, serverPort);

			ClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			if (ClientSocket == null)
			{
				SetSocketState(SOCKET_STATE.FAILED);
				return;
			}

			ClientSocket.BeginConnect(remoteEndPoint, new AsyncCallback(ConnectCallback), ClientSocket);
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			SetSocketState(SOCKET_STATE.FAILED);
		}
	}
	
	private void ConnectCallback(IAsyncResult ar)
	{
		try
		{
			Socket client = (Socket)ar.AsyncState;
			
			client.EndConnect(ar);

			CDebug.Log("Socket connected to " + client.RemoteEndPoint.ToString());
			
			SetSocketState(SOCKET_STATE.CONNECTED);

			// Reading starts only after a successful connect. From then on, each completed read
			// schedules the next one.
			Receive(client);
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			SetSocketState(SOCKET_STATE.FAILED);
		}
	}

	public void CloseConnection()
	{
		if (ClientSocket == null)
		{
			Debug.Log("CloseConnection(). But ClientSocket is null");
			return;
		}

		try
		{
			ClientSocket.Shutdown(SocketShutdown.Both);
			ClientSocket.Close();
			
			// A closed socket is also marked FAILED, whether the shutdown succeeded or threw.
			SetSocketState(SOCKET_STATE.FAILED);
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			SetSocketState(SOCKET_STATE.FAILED);
		}
	}

	private void Receive(Socket client)
	{
		try
		{
			StateObject state = new StateObject();
			state.workSocket = client;

			client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, 
			                                        new AsyncCallback(ReceiveCallback), state);
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			SetSocketState(SOCKET_STATE.FAILED);
		}
	}

	private void ReceiveCallback(IAsyncResult ar)
	{
		try
		{
			StateObject state = (StateObject)ar.AsyncState;
			Socket client = state.workSocket;

			int bytesRead = client.EndReceive(ar);

			// Only bytesRead bytes are copied out, because the rest of the 256-byte buffer may
			// still hold bytes from an earlier read. The same StateObject and buffer are reused
			// for the next read.
			if (bytesRead > 0) 
			{
				byte[] receivedData = new byte[bytesRead];
				Array.Copy(state.buffer, 0, receivedData, 0, bytesRead);

				lock(ReceivedBufferLock)
				{
					ReceivedBuffer.AddRange(receivedData);
				}

				client.BeginReceive(state.buffer, 0,StateObject.BufferSize, 0,
				                                                         new AsyncCallback(ReceiveCallback), state);
			}
			else
			{
				// A zero-byte read means the server closed its side, and no further read is
				// scheduled.
				SetSocketState(SOCKET_STATE.DISCONNECTED_BY_SERVER);
			}
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			SetSocketState(SOCKET_STATE.FAILED);
		}
	}

	private void SendCallback(IAsyncResult ar)
	{
		try
		{
			Socket client = (Socket) ar.AsyncState;
			int bytesSent = client.EndSend(ar);

			CDebug.Log("Sent " + bytesSent + " bytes to server.");
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			SetSocketState(SOCKET_STATE.FAILED);
		}
	}

	public void Send(byte[] byteData)
	{
		if (ClientSocket == null)
		{
			CDebug.Log("Send(). data length is " + byteData.Length + ". But ClientSocket is null");
			return;
		}

		// A send on a socket that is not connected is dropped without logging and without changing
		// the state.
		if (!ClientSocket.Connected)
		{
			return;
		}

		try
		{
			ClientSocket.BeginSend(byteData, 0, byteData.Length, 0, 
			                       new AsyncCallback(SendCallback), ClientSocket);
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			SetSocketState(SOCKET_STATE.FAILED);
		}
	}

	public byte[] PopReceivedData()
	{
		byte[] receivedData;

		lock(ReceivedBufferLock)
		{
			// The copy and the clear happen under one lock, so bytes that arrive during the pop go
			// into the next pop rather than being lost. With nothing received, the result is an
			// empty array, not null.
			receivedData = ReceivedBuffer.ToArray();

			ReceivedBuffer.Clear();

			return receivedData;
		}
	}
}
