/*
 * Interns TypeList instances: Get builds a key from the types and returns the list already stored
 * under an equal key, so equal type sequences share one object. Nothing here removes entries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
	public class TypeListDepot
	{
		private Dictionary<TypeList, TypeList> lists = new Dictionary<TypeList, TypeList>();

		public TypeList Get(Type t1)
		{
			return Get(new[] { t1 });
		}

		public TypeList Get(Type t1, Type t2)
		{
			return Get(new[] { t1, t2 });
		}

		public TypeList Get(List<Type> types)
		{
			return Get(types.ToArray());
		}

		public TypeList Get(ParameterInfo[] parameters)
		{
			var types = new Type[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
				types[i] = parameters[i].ParameterType;
			return Get(types);
		}

		private TypeList Get(Type[] types)
		{
			var key = new TypeList(types);
			TypeList list;
			if (!lists.TryGetValue(key, out list))
			{
				list = key;
				lists.Add(key, list);
			}
			return list;
		}
	}
}
