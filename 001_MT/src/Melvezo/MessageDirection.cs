using System;

namespace Melvezo
{
	/// 메시지가 흐르는 방향. Client는 클라이언트가 보내는 쪽(ToServer), Server는 서버가 보내는 쪽(ToClient).
	[Flags]
	public enum MessageDirection
	{
		None = 0,
		ToServer = 1,
		ToClient = 2,
		Both = ToServer | ToClient,

		Client = ToServer,
		Server = ToClient,
	}
}
