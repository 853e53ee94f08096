using System;
using JetBrains.Annotations;

namespace Melvezo
{
	/// <summary>
	/// Like [Injection], but the module may be registered later: the field is filled then, and
	/// GameSystem.PostInjected is sent to the owner.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	[MeansImplicitUse(ImplicitUseKindFlags.Assign)]
	public class PostInjectionAttribute : Attribute
	{
	}
}
