/*
 * Accepts incoming TCP connections on the local host's first resolved address and turns each into
 * a TcpChannel on the program's own thread. Listen checks its arguments and starts ListenChore,
 * which resolves the host, starts the TcpListener and dispatches Listening. The accept callback
 * then runs off the main thread and queues clients under lockObj. Update swaps that queue out,
 * names a channel for each client and dispatches Connected under ListenerName. The module must be
 * registered before Listen, and OnUnregistering stops it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace Melvezo {
	public class TcpChannelListener : Module {
		public class Listening : MessageBase {
			public bool			Success;
		}
		public class Connected : MessageBase {
			public string		ListenerName;
			public TcpChannel	Channel;
		}
		public class Closed : MessageBase {
			public string		ListenerName;
		}
		public class KickCall : MessageBase {
			public string		ChannelId;
		}

		object				lockObj = new object();
		Cord				curCord;
		Chore				listenChore;

		TcpListener			tcpListener;
		List<TcpClient>		clients = new List<TcpClient>();
		List<TcpClient>		clientsBuffer = new List<TcpClient>();
		/// <summary>
		/// Set by the accept callback when a client is queued, so Update can skip the lock when
		/// nothing arrived.
		/// </summary>
		bool				isConnected;
		/// <summary>
		/// Static, so channel numbers keep counting across every listener in the process.
		/// </summary>
		static int			seq;

		/// <summary>
		/// Reused for every Connected dispatch; its Channel is cleared after the loop.
		/// </summary>
		Connected			connectedMsg = new Connected();

		public bool			IsOpening { get { return listenChore != null; } }
		public bool			IsListening { get; private set; }
		public string		ListenerName { get; private set; }
		public int			Port { get; private set; }
		public string		HostName { get; private set; }
		public IPAddress	Address { get; private set; }
		public bool			UseHeartBeat { get; set; }

		#region IModule
		public override void OnRegistered() {
			curCord = Cord.Current;
		}

		public override void Update() {
			RetrieveClients();
			for (int i = 0; i < clientsBuffer.Count; ++i) {
				TcpClient tcpClient = clientsBuffer[i];

				TcpChannel channel = new TcpChannel();
				// Example: listener "L" at seq 7 names the channel L-00007.
				string channelId = string.Format("{0}-{1:D5}", ListenerName, seq);
				++seq;
				channel.Initialize(channelId, tcpClient, UseHeartBeat);

				connectedMsg.ListenerName = ListenerName;
				connectedMsg.Channel = channel;
				Cord.Dispatch(connectedMsg, ListenerName);
			}
			clientsBuffer.Clear();
			connectedMsg.Channel = null;
		}

		public override void OnUnregistering() {
			Stop();
			curCord = null;
		}
		#endregion

		#region API
		public void Listen(string name, int port, bool useHeartBeat = true) {
			if (IsOpening) {
				Debug.LogError("TcpChannelListener.Listen(): Already Opening.");
				return;
			}

			if (IsListening) {
				Debug.LogError("TcpChannelListener.Listen(): Already Listening.");
				return;
			}

			if (curCord == null) {
				Debug.LogError("TcpChannelListener.Listen(): Register module first.");
				return;
			}

			if (name.IsNullOrEmpty()) {
				Debug.LogError("TcpChannelListener.Listen(): ListenerName Invalid: " + name);
				return;
			}

			// Only a non-positive port is refused here; a failure to bind shows up in ListenChore
			// as Listening with Success false.
			if (port <= 0) {
				Debug.LogError("TcpChannelListener.Listen(): Port Invalid: " + port);
				return;
			}

			ListenerName = name;
			Port = port;
			UseHeartBeat = useHeartBeat;

			listenChore = Chore.Execute(ListenChore);
		}

		public void Stop() {
			// A stop during setup cancels the chore and sends no Closed message.
			if (IsOpening) {
				listenChore.Cancel();
				listenChore = null;
				return;
			}

			if (!IsListening)
				return;

			lock (lockObj) {
				if (tcpListener != null) {
					tcpListener.Stop();
					tcpListener = null;
				}

				// Closes clients that were accepted but not yet turned into channels; existing
				// channels are left alone.
				for (int i = 0; i < clients.Count; ++i)
					clients[i].Close();
				clients.Clear();
			}

			Cord.Dispatch(new Closed() { ListenerName = ListenerName }, ListenerName);
			IsListening = false;
		}

		public void DisconnectAll() {
			var channelMaster = Cord.GetCurrentChannelMaster();
			var allChannels = channelMaster.AllChannels;
			for (int i = 0; i < allChannels.Count; ++i) {
				var channel = allChannels[i];
				// Matches by name prefix, which every channel made by Update carries, and closes
				// without sending the close signal.
				if (channel.Name.StartsWith(ListenerName))
					channel.Close(false);
			}
		}
		#endregion

		#region Privates
		IEnumerator ListenChore() {
			HostName = Dns.GetHostName();

			var waitAsync = WaitFor.AsyncCallback();
			Dns.BeginGetHostEntry(HostName, waitAsync, null);

			yield return waitAsync;

			bool success = true;
			try {
				IPHostEntry ipHostEntry = Dns.EndGetHostEntry(waitAsync.Result);
				// An empty address list throws here and is reported as Success false.
				Address = ipHostEntry.AddressList[0];

				tcpListener = new TcpListener(Address, Port);
				tcpListener.Start();

				tcpListener.BeginAcceptTcpClient(Handler_Accepted, null);
			} catch (System.Exception e) {
				Debug.LogException(e);
				success = false;
			}

			IsListening = success;
			listenChore = null;
			isConnected = false;

			Cord.Dispatch(new Listening() {
				Success = success
			}, ListenerName);
		}

		void Handler_Accepted(IAsyncResult ar) {
			lock (lockObj) {
				try {
					// Becomes null after Stop, which ends the accept loop.
					if (tcpListener == null)
						return;

					// 리스너 스레드 !!
					TcpClient tcpClient = tcpListener.EndAcceptTcpClient(ar);
					if (tcpClient == null || !tcpClient.Connected) {
						Debug.LogError("TcpChannelListener.Handler_Accepted(): FAIL: ");
						// Accepting is re-armed on every path, so one bad client does not stop the
						// listener.
						tcpListener.BeginAcceptTcpClient(Handler_Accepted, null);
						return;
					}

					isConnected = true;
					clients.Add(tcpClient);

					tcpListener.BeginAcceptTcpClient(Handler_Accepted, null);
				} catch (System.Exception e) {
					Debug.LogException(e);
					if (tcpListener != null) {
						try {
							tcpListener.BeginAcceptTcpClient(Handler_Accepted, null);
						} catch (System.Exception e2) {
							Debug.LogException(e2);
						}
					}
				}
			}
		}

		[Handler]
		void Handler(KickCall call) {
			var channelMaster = curCord.GetChannelMaster();
			var channel = channelMaster.Find(call.ChannelId);
			if (channel == null) {
				Debug.LogError("TcpChannelListener.Handler(KickCall): No such Channel: " + call.ChannelId);
				return;
			}

			// Closes gracefully, so the peer gets the close signal.
			channel.Close();
		}

		void RetrieveClients() {
			// Reads the flag without the lock as a fast path; the swap itself happens under
			// lockObj.
			if (!isConnected) return;

			lock (lockObj) {
				Util.Swap(ref clients, ref clientsBuffer);
				isConnected = false;
			}
		}

		/// <summary>
		/// Logs the host name followed by each resolved address, separated by " / ".
		/// </summary>
		void DumpLocalAddresses() {
			var hostEntry = Dns.GetHostEntry(HostName);
			var sb = new StringBuilder();
			sb.Append(HostName);
			for (int i = 0; i < hostEntry.AddressList.Length; ++i) {
				sb.Append(" / ");
				sb.Append(hostEntry.AddressList[i]);
			}
			Debug.Log(sb);
		}
		#endregion
	}
}
