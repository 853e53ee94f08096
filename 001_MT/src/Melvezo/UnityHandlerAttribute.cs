using System;
using JetBrains.Annotations;

namespace Melvezo
{
	// https://stackoverflow.com/questions/6479962/annotating-methods-as-event-handlers
	// https://msdn.microsoft.com/en-us/library/dn957284.aspx
	// https://msdn.microsoft.com/ko-kr/library/dn957285.aspx

	[AttributeUsage(AttributeTargets.Method)]
	[MeansImplicitUse(ImplicitUseKindFlags.Access)]
	public class UnityHandlerAttribute : Attribute
	{
	}
}
