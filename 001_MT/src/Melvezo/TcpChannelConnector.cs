/*
 * Opens an outgoing TCP connection on a Chore coroutine and reports the result as a Connected
 * message dispatched under TargetId. InitiateConnect stores the target and starts ConnectChore,
 * refusing while a connect is pending. The chore starts an async connect, waits for its callback
 * and wraps a connected client in a TcpChannel. Connected is dispatched on every outcome, with
 * Success true only when a channel was created.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using UnityEngine;

namespace Melvezo {
	public class TcpChannelConnector {
		public string		TargetHost;
		public int			TargetPort;
		public string		TargetId;
		public bool			UseHeartBeat = true;

		public class Connected : MessageBase {
			public bool		Success;
			public TcpChannel Channel;
			public string	ErrorMessage;
		}

		TcpClient			tcpClient;
		Chore				connectChore;

		public bool IsConnecting { get { return connectChore != null; } }
		public TcpChannel Channel { get; private set; }

		public TcpChannelConnector() {
		}

		public bool InitiateConnect() {
			return InitiateConnect(TargetHost, TargetPort, TargetId, UseHeartBeat);
		}

		public bool InitiateConnect(string host, int port, string id, bool useHeartBeat = true) {
			if (connectChore != null) {
				Debug.LogWarning("TcpChannelConnector.InitiateConnect(): Already trying to connect");
				return false;
			}

			TargetHost = host;
			TargetPort = port;
			TargetId = id;
			UseHeartBeat = useHeartBeat;

			connectChore = Chore.Create(ConnectChore);
			connectChore.Execute();
			return true;
		}

		public void Cancel() {
			Cleanup();
		}

		/// <summary>
		/// Acts only while a connect is pending; after the chore finishes, Channel is left as it
		/// is.
		/// </summary>
		public void Cleanup() {
			if (connectChore == null)
				return;
			
			connectChore.Reset();
			connectChore = null;

			if (tcpClient != null) {
				tcpClient.Close();
				tcpClient = null;
			}

			Channel = null;
		}

		IEnumerator ConnectChore() {
			tcpClient = new TcpClient();
			Channel = null;

			var waitAsync = WaitFor.AsyncCallback();
			try {
				tcpClient.BeginConnect(TargetHost, TargetPort, waitAsync, null);
			} catch (System.Exception e) {
				Debug.LogException(e);
				// A connect that fails to start is reported at once, with the exception message.
				tcpClient.Close();
				tcpClient = null;

				Cord.Dispatch(new Connected() {
					Success = false,
					ErrorMessage = e.Message,
					Channel = null
				}, TargetId);

				connectChore = null;
				yield break;
			}

			yield return waitAsync;

			string errorMessage = null;
			try {
				tcpClient.EndConnect(waitAsync.Result);
			} catch (System.Exception e) {
				errorMessage = e.Message;
			}

			if (tcpClient.Connected) {
				Channel = new TcpChannel();
				Channel.Initialize(TargetId, tcpClient, UseHeartBeat);
				// The channel now owns the client, so the field is dropped here and Cleanup will
				// not close it.
				tcpClient = null;
			}

			Cord.Dispatch(new Connected() {
				Success = (Channel != null),
				ErrorMessage = errorMessage,
				Channel = Channel
			}, TargetId);

			connectChore = null;
		}
	}
}
