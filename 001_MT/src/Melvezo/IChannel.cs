using System;

namespace Melvezo
{
	// A packet channel registered to ChannelMaster (TcpChannel, PipeChannel).
	public interface IChannel
	{
		string Name { get; }
		bool IsConnected { get; }
		bool UpdateRequired { get; }
		Action<Packet> Received { get; set; }
		bool Send(Packet packet);
		void Close(bool gracefully = true);
		void Update();
	}
}
