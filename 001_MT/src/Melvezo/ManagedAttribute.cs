using System;

namespace Melvezo
{
	/// <summary>
	/// When its owner is unregistered, the field's chore is cancelled, its entity cleaned up, its
	/// GameObject despawned or destroyed, and a container is cleaned that way item by item and emptied.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ManagedAttribute : Attribute
	{
	}
}
