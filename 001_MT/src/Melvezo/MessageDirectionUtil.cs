/*
 * Tests and flips the two bits of a MessageDirection flag value.
 */
namespace Melvezo
{
	public static class MessageDirectionUtil
	{
		public static bool HasToServer(MessageDirection dir)
		{
			return (dir & MessageDirection.ToServer) != 0;
		}

		public static bool HasToClient(MessageDirection dir)
		{
			return (dir & MessageDirection.ToClient) != 0;
		}

		/// <summary>
		/// Swaps each bit independently: ToServer becomes ToClient, Both stays Both and None stays
		/// None.
		/// </summary>
		public static MessageDirection ToOpposite(this MessageDirection dir)
		{
			var result = MessageDirection.None;
			if (HasToServer(dir))
				result |= MessageDirection.ToClient;
			if (HasToClient(dir))
				result |= MessageDirection.ToServer;
			return result;
		}
	}
}
