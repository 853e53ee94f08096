/*
 * Makes shallow and deep copies of object graphs by reflection, and compares container contents in
 * depth. Every public entry takes a Cache from the static TlsSlot and hands it to a private Do*
 * method. GetClassInfo analyses each type once: it sorts the type's fields into flatten fields,
 * assigned as they are, and regular fields, which are recursively cloned. It also detects Array,
 * List, HashSet and Dictionary types. Containers are handled by generic cloner objects, built by
 * reflection and cached per element type. Plain objects are shallow-copied and then have their
 * regular fields replaced, with a depth limit on that recursion.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
	public class Replicator
	{
		/// <summary>
		/// Which of the four supported collection shapes a type has; None means the type's fields
		/// are walked instead.
		/// </summary>
		private enum ContainerType
		{
			None,
			Array,
			List,
			HashSet,
			Dictionary
		}
		

		/// <summary>
		/// Per-type analysis, built once by GetClassInfo and kept in Cache.ClassInfos; cloners and
		/// the Do* methods read it to choose how each value is copied.
		/// </summary>
		private class ClassInfo
		{
			public Type Type;

			/// <summary>
			/// Arrays are excluded even though they implement ICloneable, so they go through
			/// ArrayCloner and their elements can be deep-cloned.
			/// </summary>
			public bool IsCloneable;
			public bool IsImmutable;
			public bool IsEqualsOverrided;
			public bool IsEquatable;

			/// <summary>
			/// For Array this holds the element type; for the generic containers it holds the
			/// generic arguments in order, so a Dictionary has its key type at 0 and its value type
			/// at 1.
			/// </summary>
			public ContainerType ContainerType;
			public List<Type>    ElementTypes = new List<Type>();
			
			// Regular = Has Normal Type
			// Flatten = Has Value Type
			public List<FieldInfo> FlattenFields = new List<FieldInfo>();
			/// <summary>
			/// Fields come from the type and from every base type. Only containers leave both lists
			/// empty, and only RegularFields are recursed into by DoDeepClone.
			/// </summary>
			public List<FieldInfo> RegularFields = new List<FieldInfo>();

			/// <summary>
			/// Set only for containers: true when every element type is flatten, so the cloners
			/// copy elements by assignment instead of recursing.
			/// </summary>
			public bool IsAllElementFlatten;
			/// <summary>
			/// True when values of this type can be shared or copied bit for bit without a deep
			/// clone; see IsFlattenType.
			/// </summary>
			public bool IsFlattenType;

			public bool IsContainer { get { return ContainerType != ContainerType.None; } }
		}

		/// <summary>
		/// Analysis results and cloner instances shared by all calls that get this cache;
		/// ClassInfos and the cloner maps only ever grow.
		/// </summary>
		private class Cache
		{
			/// <summary>
			/// Types whose GetClassInfo call is still running; the flatten checks use this set to
			/// spot self-referencing types and stop recursing.
			/// </summary>
			public HashSet<Type>             ParsingTypes   = new HashSet<Type>();
			public Dictionary<Type, ClassInfo> ClassInfos = new Dictionary<Type, ClassInfo>();

			public Dictionary<Type, ClonerBase> TypeToArrayCloner   = new Dictionary<Type, ClonerBase>();
			public Dictionary<Type, ClonerBase> TypeToListCloner    = new Dictionary<Type, ClonerBase>();
			public Dictionary<Type, ClonerBase> TypeToHashSetCloner = new Dictionary<Type, ClonerBase>();

			/// <summary>
			/// Indexed by key type, then by value type.
			/// </summary>
			public Dictionary<Type, Type, ClonerBase> TypeToDictionaryCloner = new Dictionary<Type, Type, ClonerBase>(null, null);

			/// <summary>
			/// Current nesting of DoDeepClone's object-field recursion; container recursion does
			/// not change it.
			/// </summary>
			public int TraverseDepth;
		}

		/// <summary>
		/// Strategy for one closed container type. It is created by reflection, and Setup must run
		/// before Clone, Copy or ContentEquals.
		/// </summary>
		private abstract class ClonerBase
		{
			protected Cache			 Cache;
			protected ClassInfo		 ClassInfo;
			protected List<ClassInfo> ElemClassInfos = new List<ClassInfo>();

			/// <summary>
			/// The index of ElemClassInfos matches ElementTypes. Resolving these infos may analyse
			/// nested types recursively.
			/// </summary>
			public virtual void Setup(Cache cache, ClassInfo classInfo)
			{
				Cache		 = cache;
				ClassInfo	 = classInfo;
				foreach(var type in classInfo.ElementTypes)
				{
					ElemClassInfos.Add(GetClassInfo(cache, type));
				}
			}

			public abstract object	Clone(object from);
			public abstract void	Copy(object from, object to);
			public abstract bool	ContentEquals(object lhs, object rhs);
		}


		private class ArrayCloner<T> : ClonerBase
		{
			public override object Clone(object from)
			{
				// Array.Clone gives a shallow copy of the same length; when elements need deep
				// cloning, each slot is then overwritten.
				object newObj = (from as ICloneable).Clone();
				if(ClassInfo.IsAllElementFlatten == false)
				{
					var arr     = newObj as T[];
					var fromArr = from   as T[];
					for(int i = 0 ; i < fromArr.Length ; ++i)
					{
						arr[i] = (T)DoDeepClone(Cache, fromArr[i]);
					}
				}

				return newObj;
			}

			public override void Copy(object from, object to)
			{
				var fromArr = from as T[];
				var toArr   = to   as T[];
				// An array cannot be resized, so a length mismatch is an error rather than a
				// reallocation.
				if(fromArr.Length != toArr.Length)
					throw new Exception(string.Format("Array.length is different: {0} / {1}", fromArr.Length, toArr.Length));

				if(ClassInfo.IsAllElementFlatten)
				{
					for(int i = 0 ; i < fromArr.Length ; ++i)
					{
						toArr[i] = fromArr[i];
					}
				}
				else
				{
					for(int i = 0 ; i < fromArr.Length ; ++i)
					{
						toArr[i] = (T)DoDeepClone(Cache, fromArr[i]);
					}
				}
			}

			public override bool ContentEquals(object lhs, object rhs)
			{
				var lhsArr = lhs as T[];
				var rhsArr = rhs as T[];
				if(lhsArr.Length != rhsArr.Length)
					return false;

				// Container elements are compared by recursive content, others by Equals, with
				// null equal only to null. For example, two int[][] both holding {1},{2} are equal
				// here, where Equals would compare the inner array references.
				var elemClassInfo = ElemClassInfos[0];
				if(elemClassInfo.IsContainer)
				{
					for(int i = 0 ; i < lhsArr.Length ; ++i)
					{
						if(DoDeepContainerEquals(Cache, elemClassInfo.Type, lhsArr[i], rhsArr[i]) == false)
						{
							return false;
						}
					}
					return true;
				}
				else
				{
					for(int i = 0 ; i < lhsArr.Length ; ++i)
					{
						T lv = lhsArr[i];
						T rv = rhsArr[i];
						if(lv == null)
						{
							if(rv != null)
								return false;
						}
						else if(lv.Equals(rv) == false)
						{
							return false;
						}
					}
					return true;
				}
			}
		}

		private class ListCloner<T> : ClonerBase
		{
			public override object Clone(object from)
			{
				var fromList = from as List<T>;
				if(ClassInfo.IsAllElementFlatten)
				{
					// The List copy constructor assigns elements, which is enough when nothing
					// needs deep cloning.
					return new List<T>(fromList);
				}
				else
				{
					var newList = new List<T>(fromList.Count);
					foreach(var fromVal in fromList)
					{
						newList.Add((T)DoDeepClone(Cache, fromVal));
					}
					return newList;
				}
			}

			public override void Copy(object from, object to)
			{
				var fromList = from as List<T>;
				var toList   = to   as List<T>;
				// Clearing first leaves to with exactly from's elements while to keeps its
				// identity; unlike arrays, the counts need not match.
				toList.Clear();

				if(ClassInfo.IsAllElementFlatten)
				{
					toList.AddRange(fromList);
				}
				else
				{
					foreach(var fromVal in fromList)
					{
						toList.Add((T)DoDeepClone(Cache, fromVal));
					}
				}
			}

			public override bool ContentEquals(object lhs, object rhs)
			{
				var lhsList = lhs as List<T>;
				var rhsList = rhs as List<T>;
				if(lhsList.Count != rhsList.Count)
					return false;

				var elemClassInfo = ElemClassInfos[0];
				if(elemClassInfo.IsContainer)
				{
					for(int i = 0 ; i < lhsList.Count ; ++i)
					{
						if(DoDeepContainerEquals(Cache, elemClassInfo.Type, lhsList[i], rhsList[i]) == false)
						{
							return false;
						}
					}
					return true;
				}
				else
				{
					for(int i = 0 ; i < lhsList.Count ; ++i)
					{
						T lv = lhsList[i];
						T rv = rhsList[i];
						if(lv == null)
						{
							if(rv != null)
								return false;
						}
						else if(lv.Equals(rv) == false)
						{
							return false;
						}
					}
					return true;
				}
			}
		}

		private class HashSetCloner<T> : ClonerBase
		{
			public override object Clone(object from)
			{
				var fromHashSet = from as HashSet<T>;
				if(ClassInfo.IsAllElementFlatten)
				{
					// The source Comparer is carried over so that lookups in the clone behave the
					// same way.
					return new HashSet<T>(fromHashSet, fromHashSet.Comparer);
				}
				else
				{
					// The set is rebuilt element by element because its contents must be
					// deep-cloned, and Add hashes each clone again.
					var newHashSet = new HashSet<T>(fromHashSet.Comparer);
					foreach(var fromVal in fromHashSet)
					{
						newHashSet.Add((T)DoDeepClone(Cache, fromVal));
					}
					return newHashSet;
				}
			}

			public override void Copy(object from, object to)
			{
				var fromHashSet = from as HashSet<T>;
				var toHashSet   = to   as HashSet<T>;
				// toHashSet keeps its own comparer, which may differ from the source's comparer.
				toHashSet.Clear();
				if(ClassInfo.IsAllElementFlatten)
				{
					toHashSet.AddRange(fromHashSet);
				}
				else
				{
					foreach(var fromVal in fromHashSet)
					{
						toHashSet.Add((T)DoDeepClone(Cache, fromVal));
					}
				}
			}

			public override bool ContentEquals(object lhs, object rhs)
			{
				var elemClassInfo = ElemClassInfos[0];
				// Container elements are rejected because Contains would match them through the
				// set's comparer, not by content.
				if(elemClassInfo.IsContainer)
					throw new Exception("Unsupported HashSet<T>: Unable to handle ContainerType T");

				var lhsHashSet = lhs as HashSet<T>;
				var rhsHashSet = rhs as HashSet<T>;
				if(lhsHashSet.Count != rhsHashSet.Count)
					return false;
				// Sets with different comparers count as unequal even when their contents match.
				if(lhsHashSet.Comparer.Equals(rhsHashSet.Comparer) == false)
					return false;

				// A set holds no duplicates, so equal counts plus every lhs element being found in
				// rhs means the two sets are equal.
				foreach(var v in lhsHashSet)
				{
					if(rhsHashSet.Contains(v) == false)
						return false;
				}
				return true;
			}
		}

		private class DictionaryCloner<TKey, TValue> : ClonerBase
		{
			public override object Clone(object from)
			{
				var fromDict = from as Dictionary<TKey, TValue>;
				if(ClassInfo.IsAllElementFlatten)
				{
					// Copy constructor with the same comparer; keys and values are assigned as
					// they are.
					return new Dictionary<TKey, TValue>(fromDict, fromDict.Comparer);
				}
				else
				{
					var newDict = new Dictionary<TKey, TValue>(fromDict.Count, fromDict.Comparer);
					// Keys and values are judged separately. For example, a Dictionary<int,
					// List<int>> keeps its int keys as they are and deep-clones only the lists.
					var fromKeyFlatten   = ElemClassInfos[0].IsFlattenType;
					var fromValueFlatten = ElemClassInfos[1].IsFlattenType;
					foreach(var kv in fromDict)
					{
						var newKey   = fromKeyFlatten   ? kv.Key   : (TKey)DoDeepClone(Cache, kv.Key);
						var newValue = fromValueFlatten ? kv.Value : (TValue)DoDeepClone(Cache, kv.Value);
						newDict.Add(newKey, newValue);
					}
					return newDict;
				}
			}

			public override void Copy(object from, object to)
			{
				var fromDict = from as Dictionary<TKey, TValue>;
				var toDict   = to   as Dictionary<TKey, TValue>;
				// toDict is cleared and refilled but keeps its own comparer.
				toDict.Clear();
				var fromKeyFlatten   = ElemClassInfos[0].IsFlattenType;
				var fromValueFlatten = ElemClassInfos[1].IsFlattenType;
				foreach(var kv in fromDict)
				{
					var newKey   = fromKeyFlatten   ? kv.Key   : (TKey)DoDeepClone(Cache, kv.Key);
					var newValue = fromValueFlatten ? kv.Value : (TValue)DoDeepClone(Cache, kv.Value);
					toDict.Add(newKey, newValue);
				}
			}

			public override bool ContentEquals(object lhs, object rhs)
			{
				var keyClassInfo = ElemClassInfos[0];
				// Container keys are rejected because TryGetValue would match them through the
				// comparer, not by content.
				if(keyClassInfo.IsContainer)
					throw new Exception("Unsupported Dictionary<TKey, TValue>: Unable to handle ContainerType TKey");

				var lhsDict = lhs as Dictionary<TKey, TValue>;
				var rhsDict = rhs as Dictionary<TKey, TValue>;
				if(lhsDict.Count != rhsDict.Count)
					return false;
				if(lhsDict.Comparer.Equals(rhsDict.Comparer) == false)
					return false;

				var valueClassInfo = ElemClassInfos[1];
				var valueIsContainer = valueClassInfo.IsContainer;
				foreach(var kv in lhsDict)
				{
					TValue rv;
					// Equal counts, plus every lhs key found in rhs with an equal value, means the
					// dictionaries match.
					if(rhsDict.TryGetValue(kv.Key, out rv) == false)
					{
						return false;
					}
					if(valueIsContainer)
					{
						if(DoDeepContainerEquals(Cache, valueClassInfo.Type, kv.Value, rv) == false)
						{
							return false;
						}
					}
					else
					{
						TValue lv = kv.Value;
						if(lv == null)
						{
							if(rv != null)
								return false;
						}
						else if(lv.Equals(rv) == false)
						{
							return false;
						}
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Maximum nesting of object-field recursion in DoDeepClone. An object whose field points
		/// back to itself reaches this limit and throws instead of overflowing the stack.
		/// </summary>
		private const int TRAVERSE_DEPTH_LIMIT = 300;
		/// <summary>
		/// Public and non-public instance fields. They are combined with DeclaredOnly while walking
		/// base types, so each level's private fields are read once.
		/// </summary>
		private const BindingFlags BIND_FLAGS   = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		private static TlsSlot<Cache>		cacheSlot;
		private static MethodInfo			memberwiseCloneMethod;

		/// <summary>
		/// object.MemberwiseClone is protected, so it is looked up once here to be invoked on
		/// arbitrary objects.
		/// </summary>
		static Replicator()
		{
			cacheSlot   = new TlsSlot<Cache>();
			memberwiseCloneMethod = Reflection.FindMethod(typeof(object), "MemberwiseClone");
		}

		public Replicator()
		{
		}

		/// <summary>
		/// Shallow copy: a new object of the same runtime type with every field copied as it is; a
		/// boxed struct yields a new box.
		/// </summary>
		public static object MemberwiseClone(object obj)
		{
			return memberwiseCloneMethod.Invoke(obj, Reflection.ZERO_PARAMS_ARRAY);
		}

		/// <summary>
		/// Shallow clone that prefers the type's own ICloneable.Clone; nested references stay
		/// shared unless that Clone does more.
		/// </summary>
		public static object Clone(object obj)
		{
			var cloneable = obj as ICloneable;
			return cloneable != null ? cloneable.Clone() : MemberwiseClone(obj);
		}

		/// <summary>
		/// A value type is boxed, copied and unboxed on return.
		/// </summary>
		public static T Clone<T>(T obj)
		{
			return (T)Clone((object)obj);
		}

		/// <summary>
		/// Same as Clone, but returns null instead of throwing when the result is not a T.
		/// </summary>
		public static T CloneClass<T>(T obj) where T : class
		{
			var cloneable = obj as ICloneable;
			return (cloneable != null ? cloneable.Clone() : MemberwiseClone(obj)) as T;
		}

		/// <summary>
		/// Deep copy entry point: recursion runs through DoDeepClone with the cache from GetCache.
		/// </summary>
		public static T DeepClone<T>(T fromObj)
		{
			var		cache				= GetCache();
			return (T)DoDeepClone(cache, fromObj);
		}

		public static object DeepClone(object fromObj)
		{
			var		cache				= GetCache();
			return DoDeepClone(cache, fromObj);
		}

		/// <summary>
		/// Shallow field-by-field copy into an existing object of exactly the same runtime type, so
		/// reference fields end up shared. For the four container kinds no fields are collected, so
		/// nothing is copied.
		/// </summary>
		public static void Copy(object from, object to)
		{
			var fromType = from.GetType();
			var toType   = to.GetType();
			if(fromType != toType)
				throw new Exception(string.Format("Type is different: {0}/{1}", fromType.FullName, toType.FullName));

			var cache		= GetCache();
			var classInfo	= GetClassInfo(cache, fromType);
			foreach(var field in classInfo.FlattenFields)
			{
				var fromValue = field.GetValue(from);
				field.SetValue(to, fromValue);
			}
			foreach(var field in classInfo.RegularFields)
			{
				var fromValue = field.GetValue(from);
				field.SetValue(to, fromValue);
			}
		}

		/// <summary>
		/// Fills an existing object in place: containers are cleared and refilled, or copied
		/// element by element; other types get their flatten fields assigned and their regular
		/// fields deep-cloned.
		/// </summary>
		public static void DeepCopy(object from, object to)
		{
			var fromType = from.GetType();
			var toType   = to.GetType();
			if(fromType != toType)
				throw new Exception(string.Format("Type is different: {0}/{1}", fromType.FullName, toType.FullName));

			var cache		= GetCache();
			DoDeepCopy(cache, fromType, from, to);
		}

		/// <summary>
		/// Null equals only null. Differing runtime types throw instead of returning false.
		/// </summary>
		public static bool DeepContainerEquals(object lhs, object rhs)
		{
			if(lhs == null)
				return rhs == null;
			if(rhs == null)
				return false;
			
			var lhsType = lhs.GetType();
			var rhsType = rhs.GetType();
			if(lhsType != rhsType)
				throw new Exception(string.Format("Type is different: {0}/{1}", lhsType.FullName, rhsType.FullName));

			var cache		= GetCache();
			return DoDeepContainerEquals(cache, lhsType, lhs, rhs);
		}
		

		private static Cache GetCache()
		{
			return cacheSlot.GetOrNew<Cache>();
		}

		/// <summary>
		/// Analyses a type once and remembers the result. The type stays in ParsingTypes while its
		/// field or element types are analysed. In class Node { Node next; }, the field next
		/// therefore finds Node still in progress and is classed as regular instead of recursing
		/// forever.
		/// </summary>
		private static ClassInfo GetClassInfo(Cache cache, Type type)
		{
			var	classInfo = cache.ClassInfos.GetOrDefault(type);
			if(classInfo != null)
				return		classInfo;

			cache.ParsingTypes.Add(type);
			classInfo		= new ClassInfo();
			classInfo.Type = type;
			classInfo.IsCloneable    = type.HasInterface<ICloneable>() && !type.IsArray;
			// string counts as immutable, so strings are shared rather than cloned.
			classInfo.IsImmutable    = type.HasAttribute<ImmutableAttribute>(false) || type == typeof(string);
			classInfo.IsEqualsOverrided = type.IsEqualsOverrided();
			classInfo.IsEquatable       = type.IsEquatable();

			classInfo.ContainerType = GetContainerType(type);
			if(classInfo.IsContainer)
			{
				if(classInfo.ContainerType == ContainerType.Array)
				{
					classInfo.ElementTypes.Add(type.GetElementType());
				}
				else
				{
					var genericArgs = type.GetGenericArguments();
					classInfo.ElementTypes.AddRange(genericArgs);
				}
				classInfo.IsAllElementFlatten = CheckAllElementFlatten(cache, classInfo);
			}
			else
			{
				// Walks up to object and collects the fields declared at each level, so inherited
				// private fields are copied as well.
				for(var declType = type ; declType != null ; declType = declType.BaseType)
				{
					var fields = declType.GetFields(BIND_FLAGS | BindingFlags.DeclaredOnly);
					foreach(var field in fields)
					{
						bool isFlattenField = IsFlattenTypeField(cache, field.FieldType);
						var listForField = isFlattenField ? classInfo.FlattenFields : classInfo.RegularFields;
						listForField.Add(field);
					}
				}
			}

			// This must come after the fields are sorted, because a struct's flatten status
			// depends on RegularFields being empty.
			classInfo.IsFlattenType	= IsFlattenType(classInfo);

			cache.ClassInfos.Add(classInfo.Type, classInfo);
			cache.ParsingTypes.Remove(type);
			return classInfo;
		}

		private static bool CheckAllElementFlatten(Cache cache, ClassInfo classInfo)
		{
			foreach(var type in classInfo.ElementTypes)
			{
				// 재귀가 발생했다면 내부에 ValueType이 없다는 뜻입니다.
				if(cache.ParsingTypes.Contains(type))
					return false;

				// For List<int>, the only element type is int, which is primitive, so the list is
				// all flatten. A Dictionary<string, MyClass> fails on MyClass unless MyClass is
				// marked Immutable.
				var elemClassInfo = GetClassInfo(cache, type);
				if(elemClassInfo.IsFlattenType == false)
					return false;
			}
			return true;
		}

		private static bool IsFlattenTypeField(Cache cache, Type type)
		{
			// 재귀 호출중이라면 계산하지 않음. EnclosingType 중에 값 형식이 없다는 의미임.
			if(cache.ParsingTypes.Contains(type))
				return false;

			var classInfo = GetClassInfo(cache, type);
			return classInfo.IsFlattenType;
		}

		/// <summary>
		/// The rules apply in order. ICloneable types are never flatten. Reference types are
		/// flatten only if immutable (string or [Immutable]). Primitives always are. Other structs
		/// are flatten only with no regular fields, so a struct of int and string is flatten, but
		/// one holding an int[] is not.
		/// </summary>
		private static bool IsFlattenType(ClassInfo classInfo)
		{
			if(classInfo.IsCloneable)
				return false;
			if(classInfo.Type.IsValueType == false)
				return classInfo.IsImmutable;
			if(classInfo.Type.IsPrimitive)
				return true;
			return classInfo.RegularFields.Count == 0;
		}
		
		private static ContainerType GetContainerType(Type type)
		{
			// Array is checked first; other types go through the type helpers, and anything
			// unmatched is None.
			if(type.IsArray)
				return ContainerType.Array;
			if(type.IsList())
				return ContainerType.List;
			if(type.IsHashSet())
				return ContainerType.HashSet;
			if(type.IsDictionary())
				return ContainerType.Dictionary;
			return ContainerType.None;
		}

		/// <summary>
		/// Order matters. ICloneable wins first. Flatten values are returned as the same reference
		/// or box. Containers go to their cloner, and only ordinary objects are walked field by
		/// field.
		/// </summary>
		private static object DoDeepClone(Cache cache, object fromObj)
		{
			if(fromObj == null)
				return null;

			var type = fromObj.GetType();
			var classInfo = GetClassInfo(cache, type);
			if(classInfo.IsCloneable)
			{
				return (fromObj as ICloneable).Clone();
			}
			if(classInfo.IsFlattenType)
			{
				return fromObj;
			}

			if(classInfo.IsContainer)
			{
				switch(classInfo.ContainerType)
				{
					case ContainerType.Array:
						return GetArrayCloner (cache, classInfo).Clone(fromObj);
					case ContainerType.List:
						return GetListCloner  (cache, classInfo).Clone(fromObj);
					case ContainerType.HashSet:
						return GetHashSetCloner(cache, classInfo).Clone(fromObj);
					case ContainerType.Dictionary:
						return GetDictionaryCloner(cache, classInfo).Clone(fromObj);
				}
			}

			// Starting from a shallow copy means flatten fields are already right; only
			// RegularFields are replaced with deep clones.
			var toObj = MemberwiseClone(fromObj);
			// The depth is checked before the increment, and the finally block lowers it even when
			// a nested clone throws, so the reused Cache is not left with a raised counter.
			if(cache.TraverseDepth >= TRAVERSE_DEPTH_LIMIT)
				throw new Exception(string.Format("Traverse depth limit exceeded: {0}", type.FullName));
			++cache.TraverseDepth;
			try
			{
				foreach(var field in classInfo.RegularFields)
				{
					var fromVal  = field.GetValue(fromObj);
					var toVal = DoDeepClone(cache, fromVal);
					field.SetValue(toObj, toVal);
				}
			}
			finally
			{
				--cache.TraverseDepth;
			}
			return toObj;
		}

		private static void DoDeepCopy(Cache cache, Type type, object from, object to)
		{
			// Unlike DoDeepClone, there is no ICloneable shortcut and no depth counting at this
			// level; nested values go through DoDeepClone.
			var		classInfo	= GetClassInfo(cache, type);
			if(classInfo.IsContainer)
			{
				switch(classInfo.ContainerType)
				{
					case ContainerType.Array:
						GetArrayCloner (cache, classInfo).Copy(from, to);
						return;
					case ContainerType.List:
						GetListCloner  (cache, classInfo).Copy(from, to);
						return;
					case ContainerType.HashSet:
						GetHashSetCloner(cache, classInfo).Copy(from, to);
						return;
					case ContainerType.Dictionary:
						GetDictionaryCloner(cache, classInfo).Copy(from, to);
						return;
				}
			}

			foreach(var field in classInfo.FlattenFields)
			{
				var fromVal  = field.GetValue(from);
				field.SetValue(to, fromVal);
			}
			foreach(var field in classInfo.RegularFields)
			{
				var fromVal  = field.GetValue(from);
				var toVal    = DoDeepClone(cache, fromVal);
				field.SetValue(to, toVal);
			}
		}

		/// <summary>
		/// The type passed in, not lhs's runtime type, selects the cloner; callers pass either the
		/// runtime type or the declared element type.
		/// </summary>
		private static bool DoDeepContainerEquals(Cache cache, Type type, object lhs, object rhs)
		{
			// The same reference, including two nulls, is equal; exactly one null is not.
			if(ReferenceEquals(lhs, rhs))
				return true;
			if(lhs == null || rhs == null)
				return false;

			var	classInfo	= GetClassInfo(cache, type);
			if(classInfo.IsContainer)
			{
				switch(classInfo.ContainerType)
				{
					case ContainerType.Array:
						return GetArrayCloner (cache, classInfo).ContentEquals(lhs, rhs);
					case ContainerType.List:
						return GetListCloner  (cache, classInfo).ContentEquals(lhs, rhs);
					case ContainerType.HashSet:
						return GetHashSetCloner(cache, classInfo).ContentEquals(lhs, rhs);
					case ContainerType.Dictionary:
						return GetDictionaryCloner(cache, classInfo).ContentEquals(lhs, rhs);
				}
			}
			// ValueType인 Container가 아니면 일반적으로 compare합니다.
			return lhs.Equals(rhs);
		}

		/// <summary>
		/// Each map serves one container kind, so it is keyed by element type alone. A missing
		/// cloner is built from the open generic, so ArrayCloner&lt;&gt; with int gives
		/// ArrayCloner&lt;int&gt;. It is set up with this ClassInfo before being cached.
		/// </summary>
		private static ClonerBase GetSingleTypeCloner(Cache cache, Dictionary<Type, ClonerBase> clonerDic, ClassInfo info, Type genDefType)
		{
			var elemType = info.ElementTypes[0];
			var cloner	 = clonerDic.GetOrDefault(elemType);
			if(cloner == null)
			{
				var type = genDefType.MakeGenericType(elemType);
				cloner	 = Activator.CreateInstance(type) as ClonerBase;
				cloner.Setup(cache, info);
				clonerDic.Add(elemType, cloner);
			}
			return cloner;
		}

		private static ClonerBase GetArrayCloner(Cache cache, ClassInfo info)
		{
			return GetSingleTypeCloner(cache, cache.TypeToArrayCloner, info, typeof(ArrayCloner<>));
		}
		
		private static ClonerBase GetListCloner(Cache cache, ClassInfo info)
		{
			return GetSingleTypeCloner(cache, cache.TypeToListCloner, info, typeof(ListCloner<>));
		}
		
		private static ClonerBase GetHashSetCloner(Cache cache, ClassInfo info)
		{
			return GetSingleTypeCloner(cache, cache.TypeToHashSetCloner, info, typeof(HashSetCloner<>));
		}
		
		/// <summary>
		/// Same as GetSingleTypeCloner, but keyed by both generic arguments.
		/// </summary>
		private static ClonerBase GetDictionaryCloner(Cache cache, ClassInfo info)
		{
			var keyType = info.ElementTypes[0];
			var valType = info.ElementTypes[1];
			var cloner	= cache.TypeToDictionaryCloner.GetOrDefault(keyType, valType);
			if(cloner == null)
			{
				var type = typeof(DictionaryCloner<,>).MakeGenericType(keyType, valType);
				cloner	 = Activator.CreateInstance(type) as ClonerBase;
				cloner.Setup(cache, info);
				cache.TypeToDictionaryCloner.Add(keyType, valType, cloner);
			}
			return cloner;
		}
	}
}
