/*
 * Describes a method by name and argument types, with ByRef types standing for out and ref
 * arguments. MethodSignatureDepot creates and shares these objects, so identity can serve as
 * equality. The constructor keeps the given array by reference and records whether any argument is
 * ByRef.
 */
using System;
using System.Text;

namespace Melvezo
{
	/// 메소드 이름과 인자 타입들(out/ref 인자는 ByRef 타입). MethodSignatureDepot에서 얻으므로 같은 시그니처는 같은 객체다.
	public class MethodSignature
	{
		public readonly string Name;
		public readonly Type[] ArgTypes;
		public readonly bool HasOutArg;

		public MethodSignature(string name, Type[] argTypes)
		{
			Name = name;
			ArgTypes = argTypes;
			foreach (var t in argTypes)
			{
				// A single ByRef argument is enough to set HasOutArg.
				if (t.IsByRef)
					HasOutArg = true;
			}
		}

		public int ArgCount
		{
			get { return ArgTypes.Length; }
		}

		public Type this[int index]
		{
			get { return ArgTypes[index]; }
		}

		/// ByRef를 벗긴 인자 타입들.
		public Type[] GetUnrefTypes()
		{
			// Builds a fresh array on each call; for example, (int&, string) gives (int, string).
			var types = new Type[ArgTypes.Length];
			for (int i = 0; i < ArgTypes.Length; i++)
				types[i] = ArgTypes[i].IsByRef ? ArgTypes[i].GetElementType() : ArgTypes[i];
			return types;
		}

		public bool IsSame(string name, Type[] argTypes)
		{
			if (Name != name || ArgTypes.Length != argTypes.Length)
				return false;
			for (int i = 0; i < argTypes.Length; i++)
			{
				// Types are compared with !=, so only the identical Type object matches.
				if (ArgTypes[i] != argTypes[i])
					return false;
			}
			return true;
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(Name);
			sb.Append('(');
			for (int i = 0; i < ArgTypes.Length; i++)
			{
				if (i != 0)
					sb.Append(", ");
				var t = ArgTypes[i];
				if (t.IsByRef)
				{
					// ByRef types do not tell out from ref, so both print as out.
					sb.Append("out ");
					t = t.GetElementType();
				}
				sb.Append(t.GetCodableName());
			}
			sb.Append(')');
			return sb.ToString();
		}
	}
}
