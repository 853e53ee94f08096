/*
 * Copies, compares and reads instance fields of objects by reflection, treating the single field
 * marked with KeyAttribute as the object's key. Each public method gets per-type field metadata
 * from GetClassInfo, which builds it on first use and keeps it in a static cache keyed by Type.
 * Copy, CopyWithoutKey and Compare require both objects to have exactly the same runtime type.
 * Transfer pairs fields across different types by name.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace Melvezo
{
	/// <summary>
	///  태그에 따른 연산을 수행하는 유틸리티.
	/// </summary>
	public class KeyItemReplicator
	{
		// Public -------------------------------------------------------------
		/// <summary>
		/// [Key] 오브젝트의 완전한 복사.
		/// </summary>
		public static bool Copy(object from,object to)
		{
			Type fromType = from.GetType();
			Type toType = to.GetType();
			// The types must be identical, not merely related: a derived instance paired with its
			// base returns false and nothing is copied.
			if(fromType != toType)
				return false;
			ClassInfo info = GetClassInfo(fromType);
			foreach(ItemInfo item in info.Items)
			{
				object fromValue = item.Field.GetValue(from);
				// Values are assigned as read, so a reference-type field ends up pointing at the
				// same object in both instances.
				item.Field.SetValue(to,fromValue);
			}
			return true;
		}
		/// <summary>
		/// [Key] 오브젝트의 DB Key를 제외한 복사.
		/// </summary>
		public static bool CopyWithoutKey(object from,object to)
		{
			Type fromType = from.GetType();
			Type toType = to.GetType();
			if(fromType != toType)
				return false;
			ClassInfo info = GetClassInfo(fromType);
			foreach(ItemInfo item in info.Items)
			{
				if(item.IsKey)
					continue;
				object fromValue = item.Field.GetValue(from);
				item.Field.SetValue(to,fromValue);
			}
			return true;
		}
		/// <summary>
		///  공통 필드만 복사. 이름이 같고 타입도 같을 경우에만 복사.
		/// </summary>
		public static void Transfer(object from,object to)
		{
			ClassInfo fromInfo = GetClassInfo(from.GetType());
			ClassInfo toInfo = GetClassInfo(to.GetType());
			foreach(ItemInfo fromItem in fromInfo.Items)
			{
				// A field is copied only when the target type has a field with the same name and
				// exactly the same declared type; for example, int Count to long Count is skipped.
				ItemInfo toItem = toInfo.NameToItem.GetOrDefault(fromItem.Field.Name);
				if(toItem == null)
					continue;
				if(fromItem.Field.FieldType != toItem.Field.FieldType)
					continue;
				object fromValue = fromItem.Field.GetValue(from);
				toItem.Field.SetValue(to,fromValue);
			}
		}
		/// <summary>
		/// [Key] ogject 비교연산 수행. 모든 값이 같아야 true.
		/// </summary>
		static public bool Compare(object lhs,object rhs)
		{
			Type lhsType = lhs.GetType();
			Type rhsType = rhs.GetType();
			if(lhsType != rhsType)
				return false;
			ClassInfo info = GetClassInfo(lhsType);
			foreach(ItemInfo item in info.Items)
			{
				object lhsValue = item.Field.GetValue(lhs);
				object rhsValue = item.Field.GetValue(rhs);
				// object.Equals compares boxed value types by value, so two int fields holding 3
				// match. Reference fields use their own Equals, which for arrays or classes
				// without an override means the same instance.
				if(!object.Equals(lhsValue,rhsValue))
					return false;
			}
			return true;
		}
		/// <summary>
		///  Obeject의 [Key] 필드의 값 리턴. IDictionary 용 키코드 제작에 유용함.
		/// </summary>
		public static object GetKey(object obj)
		{
			Type type = obj.GetType();
			ClassInfo info = GetClassInfo(type);
			if(info.KeyItem == null)
				throw new Exception("No key found: " + type.FullName);
			return info.KeyItem.Field.GetValue(obj);
		}
		public static T GetKey<T>(object obj)
		{
			// The cast unboxes, so T must be the key's exact type: an int key read with
			// GetKey<long> throws InvalidCastException.
			return (T)GetKey(obj);
		}
		public static void SetKey(object obj,object key)
		{
			Type type = obj.GetType();
			ClassInfo info = GetClassInfo(type);
			if(info.KeyItem == null)
				throw new Exception("No key found: " + type.FullName);
			info.KeyItem.Field.SetValue(obj,key);
		}
		// ItemInfo -----------------------------------------------------
		class ItemInfo
		{
			public bool IsKey;
			public bool IsDeepCopyRequired;
			public FieldInfo Field;
		}
		// ClassInfo -----------------------------------------------------
		class ClassInfo
		{
			public Type Type;
			public ItemInfo KeyItem;
			public List<ItemInfo> Items;
			public Dictionary<string,ItemInfo> NameToItem;
		}
		// Implementation -----------------------------------------------------
		const BindingFlags BIND_FLAGS = BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance;
		static Dictionary<Type,ClassInfo> classes = new Dictionary<Type, ClassInfo>();
		private static ClassInfo GetClassInfo(Type type)
		{
			ClassInfo info = classes.GetOrDefault(type);
			if(info != null)
				return info;
			info = new ClassInfo();
			info.Type = type;
			info.Items = new List<ItemInfo>();
			info.NameToItem = new Dictionary<string, ItemInfo>();
			// 일단 var 이것만 파싱.
			FieldInfo[] infos = type.GetFields(BIND_FLAGS);
			foreach(FieldInfo field in infos)
			{
				ItemInfo item = new ItemInfo();
				item.Field = field;
				item.IsKey = field.HasAttribute<KeyAttribute>(false);
				item.IsDeepCopyRequired = field.HasAttribute<DeepCopyAttribute>(false);
				info.Items.Add(item);
				info.NameToItem.Add(field.Name,item);
				if(item.IsKey)
				{
					// A second [Key] field throws before classes.Add runs, so such a type is never
					// cached and every later call rethrows.
					if(info.KeyItem != null)
						throw new Exception("There should be only one [Key] field: " + field.Name.DumpString());
					info.KeyItem = item;
				}
			}
			classes.Add(info.Type,info);
			return info;
		}
	}
}
