/*
 * Declares a class that has no state and only an empty constructor.
 */
using UnityEngine;

namespace Melvezo
{
	public class DebugSystem
	{
		public DebugSystem()
		{}
	}
}
