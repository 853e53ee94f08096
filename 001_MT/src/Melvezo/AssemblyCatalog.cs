/*
 * Maps registered keys to the classes of an assembly that match them, and creates those classes by
 * name. Keys must be added with Add or AddAttribute before Parse, because Parse only fills maps
 * that already exist. Find, Create and CreateDefaultProtocol read those maps. A name that is not
 * found here is looked up through the Forward chain.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
	/// <summary>
	/// Finds, in an assembly, the classes that implement the registered base types (Add) or carry
	/// the registered attributes (AddAttribute), and creates them by name.
	/// </summary>
	public class AssemblyCatalog
	{
		// base type or attribute type -> (full name -> type)
		public Dictionary<Type, Dictionary<string, Type>> ImplementedTypes = new Dictionary<Type, Dictionary<string, Type>>();

		// Asked when a name is not found here.
		public AssemblyCatalog Forward;

		public Assembly Assembly { get; private set; }

		private List<Type> attributeTypes = new List<Type>();


		public void Add<T>()
		{
			ImplementedTypes.TryAdd(typeof(T), new Dictionary<string, Type>());
		}

		public void AddAttribute<TAttribute>() where TAttribute : Attribute
		{
			// An attribute type is recorded only when it is newly added, so a repeated call does
			// not duplicate it.
			if (ImplementedTypes.TryAdd(typeof(TAttribute), new Dictionary<string, Type>()))
				attributeTypes.Add(typeof(TAttribute));
		}

		public void Parse(Assembly assembly)
		{
			Assembly = assembly;

			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				// When some types fail to load, this array holds null in their places, and the
				// loop below skips them.
				types = e.Types;
			}

			foreach (var type in types)
			{
				if (type == null || !type.IsClass)
					continue;

				foreach (var pair in ImplementedTypes)
				{
					// Attribute keys match only classes that declare the attribute themselves,
					// because inherit is false. Base-type keys match concrete classes assignable
					// to the key, excluding the key itself.
					bool match = attributeTypes.Contains(pair.Key)
						? type.IsDefined(pair.Key, false)
						: !type.IsAbstract && type != pair.Key && pair.Key.IsAssignableFrom(type);
					if (match)
						pair.Value[type.FullName] = type;
				}
			}
		}

		public void Clear()
		{
			ImplementedTypes.Clear();
			attributeTypes.Clear();
			Forward = null;
			Assembly = null;
		}

		public IEnumerable<Type> Find<T>()
		{
			Dictionary<string, Type> types;
			if (!ImplementedTypes.TryGetValue(typeof(T), out types))
				return Reflection.ZERO_TYPE_ARRAY;
			return types.Values;
		}

		// name: full name or short name of the class
		private Type FindType<T>(string name)
		{
			Dictionary<string, Type> types;
			if (ImplementedTypes.TryGetValue(typeof(T), out types))
			{
				Type type;
				if (types.TryGetValue(name, out type))
					return type;

				// A short name falls back to the first class with that Name in dictionary order,
				// so among classes with the same short name the choice follows that order.
				foreach (var t in types.Values)
				{
					if (t.Name == name)
						return t;
				}
			}

			return Forward != null ? Forward.FindType<T>(name) : null;
		}

		public T Create<T>(string name) where T : class
		{
			var type = FindType<T>(name);
			if (type == null)
				return null;

			try
			{
				// Activator needs a parameterless constructor. Any exception is logged and turned
				// into a null result.
				return Activator.CreateInstance(type) as T;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		public ITagProtocol CreateDefaultProtocol()
		{
			// With several protocol classes, the first one the enumeration yields is created.
			foreach (var type in Find<ITagProtocol>())
				return Activator.CreateInstance(type) as ITagProtocol;

			Debug.LogError("AssemblyCatalog.CreateDefaultProtocol(): No protocol class.");
			return null;
		}
	}
}
