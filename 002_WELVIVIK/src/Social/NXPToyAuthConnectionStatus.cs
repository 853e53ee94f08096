/*
 * Data holder that pairs a name with a connection flag stored as an int.
 */
using System;

namespace WELVIVIK.Social
{
	public class NXPToyAuthConnectionStatus
	{
		public String name;
		public int isConnect;		// 1: connected, 0: not
	}
}
