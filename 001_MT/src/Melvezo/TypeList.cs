using System;

namespace Melvezo
{
	// An argument type list. Instances come from a TypeListDepot, so the same types give the same instance.
	public class TypeList : IEquatable<TypeList>
	{
		public readonly Type[] Types;

		public TypeList(Type[] types)
		{
			Types = types;
		}

		public int Count { get { return Types.Length; } }

		public Type this[int index] { get { return Types[index]; } }

		public bool Equals(TypeList other)
		{
			if (other == null || other.Types.Length != Types.Length)
				return false;
			for (int i = 0; i < Types.Length; i++)
			{
				if (Types[i] != other.Types[i])
					return false;
			}
			return true;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as TypeList);
		}

		public override int GetHashCode()
		{
			int hash = Types.Length;
			for (int i = 0; i < Types.Length; i++)
				hash = hash * 31 + Types[i].GetHashCode();
			return hash;
		}
	}
}
