/*
 * Interns MethodSignature objects. Each public Get overload builds an argument-type array, and the
 * private Get returns the stored signature with the same name and types, creating and keeping one
 * on the first request. Signatures are grouped by name, so a lookup is one dictionary hit plus a
 * linear scan of that name's overloads. Entries are never removed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
	/// MethodSignature 저장소. 같은 이름과 인자 타입에는 항상 같은 MethodSignature를 돌려주므로 사전의 키로 쓸 수 있다.
	public class MethodSignatureDepot
	{
		/// <summary>
		/// Maps a name to every signature seen under it; no list holds two signatures with equal
		/// argument types.
		/// </summary>
		private Dictionary<string, List<MethodSignature>> nameToSigs = new Dictionary<string, List<MethodSignature>>();

		public MethodSignature Get(MethodInfo mi)
		{
			// Reflection reports parameter types as declared, so out and ref parameters stay ByRef
			// and match signatures built with isOut true.
			var paramInfos = mi.GetParameters();
			var types = new Type[paramInfos.Length];
			for (int i = 0; i < paramInfos.Length; i++)
				types[i] = paramInfos[i].ParameterType;
			return Get(mi.Name, types);
		}

		public MethodSignature Get(string name, Type arg1Type)
		{
			return Get(name, new Type[] { arg1Type });
		}

		public MethodSignature Get(string name, Type arg1Type, Type arg2Type)
		{
			return Get(name, new Type[] { arg1Type, arg2Type });
		}

		public MethodSignature Get(string name, bool isArg1Out, Type arg1Type)
		{
			return Get(name, new Type[] { ToArgType(isArg1Out, arg1Type) });
		}

		public MethodSignature Get(string name, bool isArg1Out, Type arg1Type, bool isArg2Out, Type arg2Type)
		{
			return Get(name, new Type[] { ToArgType(isArg1Out, arg1Type), ToArgType(isArg2Out, arg2Type) });
		}

		private MethodSignature Get(string name, Type[] argTypes)
		{
			// An unseen name gets an empty list added first, so later calls find that list.
			var sigs = nameToSigs.GetOrDefault(name);
			if (sigs == null)
			{
				sigs = new List<MethodSignature>();
				nameToSigs.Add(name, sigs);
			}

			foreach (var sig in sigs)
			{
				if (sig.IsSame(name, argTypes))
					return sig;
			}

			// The new signature keeps the passed array; each overload builds a fresh one, so no
			// caller holds it afterwards.
			var newSig = new MethodSignature(name, argTypes);
			sigs.Add(newSig);
			return newSig;
		}

		private static Type ToArgType(bool isOut, Type t)
		{
			// For example, Get("F", true, typeof(int)) keys on int& and so matches a method
			// declared F(out int).
			return isOut ? t.MakeByRefType() : t;
		}
	}
}
