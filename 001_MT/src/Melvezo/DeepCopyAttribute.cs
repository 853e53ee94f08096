/*
 * Marker attribute allowed only on fields; it holds no data or behavior of its own.
 */
using System;

namespace Melvezo
{
	[AttributeUsage(AttributeTargets.Field)]
	public class DeepCopyAttribute : Attribute
	{
	}
}
