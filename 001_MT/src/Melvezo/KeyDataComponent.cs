/*
 * Copies values between a GameObject's components and a KeyData whose keys address a member, e.g.
 * "Child/Sub/Renderer.enabled". The key is split at its last '/' into a child path, then at the
 * next '.' into a component type name and a field or property name. UpdateData reads the current
 * members into this component's Data as strings. Apply converts stored strings to each member's
 * type and writes them through reflection. Instantiate loads a prefab by name, renames it and
 * applies the data. Keys starting with '#' are tags and are skipped in both directions.
 */
using System;
using UnityEngine;



namespace Melvezo
{
	[AddComponentMenu("SUF/View/KeyDataComponent")]
	public class KeyDataComponent : MonoBehaviour
	{
		public KeyData Data = new KeyData();

		static public GameObject Instantiate(KeyData data)
		{
			if (data.PrefabName.IsNullOrEmpty())
			{
				Debug.LogError("KeyDataComponent.Instantiate(): No PrefabName");
				return null;
			}

			var gameObj = ResourcesEx.Instantiate<GameObject>(data.PrefabName);
			if (gameObj == null)
			{
				Debug.LogError("KeyDataComponent.Instantiate(): No such Prefab: " + data.PrefabName);
				return null;
			}

			LinkToPrefab(ref gameObj, data.PrefabName);

			if (!data.IsntanceName.IsNullOrEmpty())
			{
				gameObj.name = data.IsntanceName;
			}

			Apply(gameObj, data);

			return gameObj;
		}

		static public void Apply(GameObject gameObj, KeyData data, bool removeKeyDataComponent = false)
		{
			KeyData destData = null;

			KeyDataComponent kdc = gameObj.GetComponent<KeyDataComponent>();
			if (kdc != null)
			{
				destData = kdc.Data;
				if (removeKeyDataComponent)
				{
					// Destroy is deferred to the end of the frame, and kdc.Data was already read
					// above.
					Destroy(kdc);
				}
			}

			// When the object has its own KeyDataComponent, that component's keys decide what is
			// applied and data only supplies the values. Otherwise data provides both the keys and
			// the values.
			destData = destData ?? data;

			for (int i = 0; i < destData.KeyValues.Count; i++)
			{
				// 현재 객체에 존재하는 경로, 타입, 멤버 등의 정보를 바탕으로
				// 주어진 키데이터의 키/값에서 알맞은 값으로 변환한다. 
				KeyData.KeyValue kv = destData.KeyValues[i];
				kv = data.FindKeyValue(kv.Key);

				try
				{
					Apply(gameObj, kv);
				}
				catch (Exception e)
				{
					// A failure on one key is logged, and the loop continues with the next key.
					Debug.LogException(e);
				}
			}
		}

		public void UpdateData()
		{
			// Stores the current object name so that Instantiate can restore it later.
			Data.IsntanceName = name;

			for (int i = 0; i < Data.KeyValues.Count; i++)
			{
				KeyData.KeyValue kv = Data.KeyValues[i];
				UpdateKeyValue(kv);
			}
		}

		private void UpdateKeyValue(KeyData.KeyValue kv)
		{
			string key = kv.Key;

			if (key.StartsWith("#"))
			{
				// Tag는 갱신하지 않는다.
				return;
			}

			// The value is cleared first, so any early return below leaves an empty string instead
			// of the old value.
			kv.Value = string.Empty;

			GameObject gameObj = gameObject;
			int index = key.LastIndexOf('/');
			if (index != -1)
			{
				string path;
				key.Slice(index, out path, out key);

				gameObj = gameObj.FindChild(path);
				if (gameObj == null)
				{
					Debug.Log("KeyDataComponent.UpdateKeyValue(): Invalid Path: " + kv.Key);
					return;
				}
			}

			index = key.IndexOf('.');
			if (index == -1)
			{
				Debug.Log("KeyDataComponent.UpdateKeyValue(): No Component Part: " + kv.Key);
				return;
			}

			string typeName;
			key.Slice(index, out typeName, out key);

			// The string overload of GetComponent looks the component up by its type name.
			var compo = gameObj.GetComponent(typeName);
			if (compo == null)
			{
				Debug.Log("KeyDataComponent.UpdateKeyValue(): No such Component: " + kv.Key);
				return;
			}

			// A null member value also leaves the stored value empty.
			object obj = Reflection.Get(compo, key);
			if (obj == null)
			{
				return;
			}
			kv.Value = ConvertEx.ToString(obj);
		}

		static private void Apply(GameObject gameObj, KeyData.KeyValue kv)
		{
			string key = kv.Key;

			if (key.StartsWith("#"))
			{
				// Tag는 갱신하지 않는다.
				return;
			}

			int index = key.LastIndexOf('/');
			if (index != -1)
			{
				string path;
				key.Slice(index, out path, out key);

				gameObj = gameObj.FindChild(path);
				if (gameObj == null)
				{
					Debug.Log("KeyDataComponent.Apply(): Invalid Path: " + kv.Key);
					return;
				}
			}

			index = key.IndexOf('.');
			if (index == -1)
			{
				Debug.Log("KeyDataComponent.Apply(): No Component Part: " + kv.Key);
				return;
			}

			string typeName;
			key.Slice(index, out typeName, out key);

			var compo = gameObj.GetComponent(typeName);
			if (compo == null)
			{
				Debug.Log("KeyDataComponent.Apply(): No such Component: " + kv.Key);
				return;
			}

			Type type = GetMemberType(compo, key);
			if (type == null)
			{
				return;
			}
			// A null value is converted as an empty string. A null conversion result skips the
			// write, and the member keeps its current value.
			object obj = ConvertEx.ToType(type, kv.Value ?? string.Empty);
			if (obj == null)
			{
				return;
			}

			Reflection.Set(compo, key, obj);
		}

		static private Type GetMemberType(object obj, string memberName)
		{
			Type type = obj.GetType();

			// Only instance members are searched, public or not, and fields are tried before
			// properties. GetField does not return private members declared in base classes.
			var fieldInfo = type.GetField(memberName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			if (fieldInfo != null)
			{
				return fieldInfo.FieldType;
			}

			var propInfo = type.GetProperty(memberName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			if (propInfo != null)
			{
				return propInfo.PropertyType;
			}

			Debug.Log("KeyDataComponent.GetMemberType(): No such Field/Property: " + type.Name + " / " + memberName);
			return null;
		}

		static private void LinkToPrefab(ref GameObject gameObj, string prefabName)
		{
		}
	}
}
