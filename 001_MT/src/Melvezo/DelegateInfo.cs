/*
 * Identifies a delegate by its target object and method, so two delegates built from the same
 * object's same method compare equal. Targets are compared by reference and hashed with
 * RuntimeHelpers.GetHashCode, so equal but distinct objects count as different.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Melvezo
{
	/// 핸들러 delegate의 대상 객체와 메소드. 같은 객체의 같은 메소드로 만든 delegate는 같은 DelegateInfo가 된다.
	public struct DelegateInfo : IEquatable<DelegateInfo>
	{
		/// <summary>
		/// Both fields are null; a DelegateInfo made from a null delegate equals it.
		/// </summary>
		public static readonly DelegateInfo Null = new DelegateInfo();

		public object Target;
		public MethodInfo Method;

		public DelegateInfo(Delegate dg)
		{
			Target = (dg != null) ? dg.Target : null;
			Method = (dg != null) ? dg.Method : null;
		}

		public bool Equals(DelegateInfo rhs)
		{
			return ReferenceEquals(Target, rhs.Target) && Method == rhs.Method;
		}

		public override bool Equals(object rhs)
		{
			return (rhs is DelegateInfo) && Equals((DelegateInfo)rhs);
		}

		public override int GetHashCode()
		{
			var hash = (Target != null) ? RuntimeHelpers.GetHashCode(Target) : 0;
			return (Method != null) ? hash ^ Method.GetHashCode() : hash;
		}

		public override string ToString()
		{
			return (Method != null) ? Method.DumpString() : "(null)";
		}
	}
}
