// Stand-in for the websocket-sharp client, written for this project: the package on the registry
// (WebSocketSharp-netstandard 1.0.1) raises its events and sends through Delegate.BeginInvoke,
// which .NET 10 does not support. Only the members AttackOnChatting calls, over .NET's ClientWebSocket.
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
	public class MessageEventArgs : EventArgs
	{
		public string Data { get; private set; }
		public MessageEventArgs(string data) { Data = data; }
	}

	public class ErrorEventArgs : EventArgs
	{
		public string Message { get; private set; }
		public ErrorEventArgs(string message) { Message = message; }
	}

	public class CloseEventArgs : EventArgs
	{
		public string Reason { get; private set; }
		public CloseEventArgs(string reason) { Reason = reason; }
	}

	public class WebSocket : IDisposable
	{
		readonly Uri Url;
		readonly ClientWebSocket Socket = new ClientWebSocket();
		readonly object SendLock = new object();
		Task Sending = Task.CompletedTask;
		readonly CancellationTokenSource Closing = new CancellationTokenSource();

		public event EventHandler OnOpen;
		public event EventHandler<MessageEventArgs> OnMessage;
		public event EventHandler<ErrorEventArgs> OnError;
		public event EventHandler<CloseEventArgs> OnClose;

		public WebSocket(string url, params string[] protocols)
		{
			Url = new Uri(url);
			foreach (string protocol in protocols)
			{
				Socket.Options.AddSubProtocol(protocol);
			}
		}

		/// <summary>
		/// This stub only reads the socket state, whereas websocket-sharp sends a ping and waits
		/// for the reply.
		/// </summary>
		public bool IsAlive { get { return Socket.State == WebSocketState.Open; } }

		/// <summary>Blocks until the handshake is done; raises OnOpen, then receives on a background task.</summary>
		public void Connect()
		{
			try
			{
				Socket.ConnectAsync(Url, Closing.Token).GetAwaiter().GetResult();
			}
			catch (Exception e)
			{
				OnError?.Invoke(this, new ErrorEventArgs(e.Message));
				OnClose?.Invoke(this, new CloseEventArgs(e.Message));
				return;
			}
			OnOpen?.Invoke(this, EventArgs.Empty);
			Task.Run(ReceiveLoop);
		}

		/// <summary>Sends in the background; texts go out in the order they were given.</summary>
		public void SendAsync(string data, Action<bool> completed)
		{
			lock (SendLock)
			{
				Sending = Sending.ContinueWith(_ => Send(data, completed)).Unwrap();
			}
		}

		async Task Send(string data, Action<bool> completed)
		{
			bool sent = false;
			try
			{
				await Socket.SendAsync(Encoding.UTF8.GetBytes(data), WebSocketMessageType.Text, true, Closing.Token);
				sent = true;
			}
			catch (Exception e)
			{
				OnError?.Invoke(this, new ErrorEventArgs(e.Message));
			}
			completed?.Invoke(sent);
		}

		async Task ReceiveLoop()
		{
			byte[] buffer = new byte[8192];
			StringBuilder text = new StringBuilder();
			string reason = string.Empty;
			try
			{
				while (Socket.State == WebSocketState.Open)
				{
					WebSocketReceiveResult result = await Socket.ReceiveAsync(buffer, Closing.Token);
					if (result.MessageType == WebSocketMessageType.Close)
					{
						reason = result.CloseStatusDescription ?? string.Empty;
						break;
					}
					text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
					if (result.EndOfMessage)
					{
						string data = text.ToString();
						text.Clear();
						OnMessage?.Invoke(this, new MessageEventArgs(data));
					}
				}
			}
			catch (Exception e)
			{
				if (!Closing.IsCancellationRequested)
				{
					OnError?.Invoke(this, new ErrorEventArgs(e.Message));
				}
				reason = e.Message;
			}
			OnClose?.Invoke(this, new CloseEventArgs(reason));
		}

		/// <summary>
		/// Disposing cancels pending sends and receives and aborts the socket without a close
		/// handshake, whereas websocket-sharp closes with status 1001. OnClose can still be raised
		/// by the receive loop once the abort ends its wait.
		/// </summary>
		void IDisposable.Dispose()
		{
			Closing.Cancel();
			Socket.Abort();
			Socket.Dispose();
		}
	}
}
