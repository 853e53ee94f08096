using System;
using JetBrains.Annotations;

namespace Melvezo
{
	/// <summary>
	/// The field gets the registered module (or entity) of its type when its owner is registered
	/// (TypeCatalog.Inject). Without CanBeNull, a missing one is an error.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	[MeansImplicitUse(ImplicitUseKindFlags.Assign)]
	public class InjectionAttribute : Attribute
	{
		public bool CanBeNull;
	}
}
