/*
 * Static helpers that release an object and then null the caller's reference through ref. Game
 * objects, transforms and components whose PrefabTag has UsePool go back to PrefabPool; others are
 * destroyed. Chores are cancelled, entities cleaned up, materials despawned and textures
 * destroyed. The list overloads release each item and then clear the list.
 */
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Melvezo
{
	public static class Smart
	{
		// Use to supress 'never used' warning
		[Conditional("SUF_NONEXISTENT")]
		public static void Used<T>(T obj) {}
		

		// Smart.Cleanup: Proxy method to cleanup all kind of members
		public static void Cleanup(ref GameObject obj)
		{
			if (obj == null) return;
			PrefabTag prefabTag = obj.GetComponent<PrefabTag>();
			if (prefabTag != null && prefabTag.UsePool)
				PrefabPool.Despawn(prefabTag);
			else
				obj.Destroy();
			obj = null;
		}
		
		public static void Cleanup(ref List<GameObject> objs)
		{
			for (int i=0; i < objs.Count; i++) {
				PrefabTag prefabTag = objs[i].GetComponent<PrefabTag>();
				if (prefabTag != null && prefabTag.UsePool)
					PrefabPool.Despawn(prefabTag);
				else
					objs[i].Destroy();
			}
			objs.Clear();
		}

		public static void Cleanup(ref Transform tr)
		{
			if (tr == null) return;
			PrefabTag prefabTag = tr.GetComponent<PrefabTag>();
			if (prefabTag != null && prefabTag.UsePool)
				PrefabPool.Despawn(prefabTag);
			else
				tr.gameObject.Destroy();
			tr = null;
		}
		
		public static void Cleanup(ref List<Transform> trs)
		{
			for (int i = 0; i < trs.Count; i++) {
				PrefabTag prefabTag = trs[i].GetComponent<PrefabTag>();
				if (prefabTag != null && prefabTag.UsePool)
					PrefabPool.Despawn(prefabTag);
				else
					trs[i].gameObject.Destroy();
			}
			trs.Clear();
		}

		// Chore
		public static void Cleanup(ref Chore chore)
		{
			if (chore != null)
				chore.Cancel();
			chore = null;
		}

		// Material
		public static void Cleanup(ref Material mat)
		{
			if (mat == null) return;
			mat.SafeDespawn();
			mat = null;
		}

		// Texture
		public static void Cleanup(ref Texture2D tex)
		{
			if (tex == null) return;
			// A delay of 0 asks Unity to destroy the texture after the current update loop rather
			// than immediately.
			Texture.Destroy(tex, 0);
			tex = null;
		}

		public static void Cleanup(ref RenderTexture tex)
		{
			if (tex == null) return;
			Texture.Destroy(tex, 0);
			tex = null;
		}

		// Generic class
		public static void Cleanup<T>(ref T obj) where T : class
		{
			if (obj == null)
				return;
			
			// Components are tried before entities, and the whole GameObject is released, not just
			// the component.
			var uObj = obj as Component;
			if (uObj != null) {
				PrefabTag prefabTag = uObj.GetComponent<PrefabTag>();
				if (prefabTag != null && prefabTag.UsePool)
					PrefabPool.Despawn(prefabTag);
				else
					uObj.gameObject.Destroy();
				obj = null;
				return;
			}
			
			var entity = obj as EntityBase;
			if(entity != null) {
				entity.Cleanup();
				obj = null;
				return;
			}
			// Any other type is only logged, and obj keeps its value instead of being nulled.
			Debug.LogError("Smart.Cleanup(): Unknown type: " + obj.GetType().FullName);
		}
		
		public static void Cleanup<T>(ref List<T> list)
		{
			var type = typeof(T);
			// IsSubclassOf excludes Component itself, so a List<Component> is only cleared without
			// destroying anything; the EntityBase branch uses the inclusive check instead.
			if(type.IsSubclassOf(typeof(UnityEngine.Component))) {
				for(int i = 0; i < list.Count; i++) {
					var component = (list[i] as Component);
					if(component != null) {
						PrefabTag prefab = component.GetComponent<PrefabTag>();
						if (prefab != null && prefab.UsePool)
							PrefabPool.Despawn(prefab);
						else
							component.gameObject.Destroy();
					}
				}
			}
			else if(type.IsSubclassOfInclusive(typeof(EntityBase))) {
				for(int i = 0; i < list.Count; i++) {
					// Each item is cast on its own, so null entries are skipped.
					var entity = (list[i] as EntityBase);
					if(entity != null)
						entity.Cleanup();
				}
			}
			else if(type == typeof(Chore) || type.IsSubclassOf(typeof(Chore))) {
				for(int i = 0; i < list.Count; i++) {
					var chore = (list[i] as Chore);
					if(chore != null)
						chore.Cancel();
				}
			}
			
			// Items of any other element type are only removed from the list, not released, and no
			// error is logged, unlike the single-object generic overload.
			list.Clear();
		}
	}
}
