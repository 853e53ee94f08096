using System;

namespace Melvezo
{
	/// SSE 프로토콜에 실리는 메시지와 그 방향.
	[AttributeUsage(AttributeTargets.Class)]
	public class SSEMessageAttribute : Attribute
	{
		public MessageDirection Direction;

		public SSEMessageAttribute(MessageDirection direction)
		{
			Direction = direction;
		}
	}
}
