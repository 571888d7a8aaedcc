/*
 * Per-read state for an asynchronous socket receive: the socket being read and the 256-byte buffer
 * it fills.
 */
using System.Net.Sockets;

public class StateObject
{
	// Client  socket.
	public Socket workSocket = null;

	// Size of receive buffer.
	public const int BufferSize = 256;

	// Receive buffer.
	public byte[] buffer = new byte[BufferSize];
}
