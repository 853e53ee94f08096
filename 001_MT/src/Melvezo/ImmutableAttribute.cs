/*
 * Class-only marker; Replicator shares marked reference types instead of deep-cloning them.
 */
using System;

namespace Melvezo
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ImmutableAttribute : Attribute
	{
	}
}
