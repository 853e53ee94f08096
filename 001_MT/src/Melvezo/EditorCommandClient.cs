/*
 * Connects to the editor command server over TCP and runs the traffic through a ChannelGate on the
 * ToClient side. Open starts the connect, the Connected handler activates the gate, and once the
 * handshake succeeds refresh and list calls are dispatched. The handlers are bound to the fixed
 * channel name. Closing the connection or losing the server clears the channel and cancels any
 * connect in progress.
 */
using UnityEngine;

namespace Melvezo
{
	public class EditorCommandClient : Module
	{
		const string CHANNEL = "EditorCommandServer";

		TcpChannel channel;
		TcpChannelConnector connector = new TcpChannelConnector();
		ChannelGate gate = new ChannelGate();

		/// <summary>
		/// True only after the version handshake has succeeded, not merely when TCP is connected.
		/// </summary>
		public bool IsConnected { get { return gate.IsActivated; } }

		//--------------------------------------------------------------------

		public EditorCommandClient()
		{
			// The gate is set up once here; Open and the Connected handler only bind it to a
			// channel.
			gate.Initialize(new EditorCommandProtocol(), MessageDirection.ToClient);
		}

		//--------------------------------------------------------------------

		public override void OnRegistered()
		{

		}

		//--------------------------------------------------------------------

		public override void OnUnregistering()
		{
			Close();
		}

		//--------------------------------------------------------------------

		public void Open(string serverIp, int port = EditorCommandProtocol.DEFAULT_PORT)
		{
			connector.InitiateConnect(serverIp, port, CHANNEL, true);
		}

		//--------------------------------------------------------------------

		public void Close()
		{
			if (channel != null)
			{
				channel.Close(true);
				channel = null;
			}

			connector.Cancel();
		}

		//--------------------------------------------------------------------

		[Handler(CHANNEL)]
		private void Handler_TcpChannelConnector_Connected(TcpChannelConnector.Connected msg)
		{
			if (!msg.Success)
			{
				Debug.LogError("EditorCommandClient.Handler_TcpChannelConnector_Connected(): Failed to connect server: " + msg.ErrorMessage);
				return;
			}

			channel = msg.Channel;
			gate.Activate(channel);
		}

		//--------------------------------------------------------------------

		[Handler(CHANNEL)]
		private void Handler_ChannelGate_Activated(ChannelGate.Activated msg)
		{
			if (!msg.Success)
			{
				Debug.LogError("EditorCommandClient.Handler_ChannelGate_Activated(): Failed to activate ChannelGate");
				return;
			}

			new DevCommandManager.RefreshCall().Dispatch(null);
			new Watcher.ListCall().Dispatch(null);
		}

		//--------------------------------------------------------------------

		[Handler(CHANNEL)]
		private void Handler_ChannelMaster_Closed(ChannelMaster.Unregistered msg)
		{
			Debug.Log("EditorCommandClient: Server disconnected.");
			// The gate deactivates itself on the same Unregistered message, so only local state is
			// cleared here.
			channel = null;

			// 다 끊어버린다
			connector.Cancel();
		}
	}
}
