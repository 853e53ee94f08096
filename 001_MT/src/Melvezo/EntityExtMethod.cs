/*
 * Extension helpers for tearing down entities held in lists or in possibly-null references, and
 * for linking an entity to a Unity GameObject through a TagComponent that is created on first use.
 */
namespace Melvezo {
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    // 개체 관리 시스템
    public static class EntityExtMethod {
        public static void SafeCleanup(this EntityBase entity) {
            if (entity != null)
                entity.Cleanup();
        }

        public static void EntityCleanupAll<T>(this List<T> list) where T : EntityBase {
            // Every element is cleaned up before the list is cleared, so the list must hold no
            // nulls.
            for (int i = 0; i < list.Count; ++i)
                list[i].Cleanup();
            list.Clear();
        }

        public static bool EntityCleanup<T>(this List<T> list, T entity) where T : EntityBase {
            // Cleanup runs even when the entity isn't in the list; the return value only reports
            // whether it was removed.
            entity.Cleanup();
            return list.Remove(entity);
        }

        public static void SetEntityTag(this GameObject obj, EntityBase entity) {
            TagComponent tag = obj.GetComponent<TagComponent>();
            // Reuses an existing TagComponent, so a second call replaces the stored entity instead
            // of adding another component.
            if (tag == null) tag = obj.AddComponent<TagComponent>();
            tag.Tag = entity;
        }

        public static void SetEntityTag(this Component comp, EntityBase entity) {
            TagComponent tag = comp.GetComponent<TagComponent>();
            if (tag == null) tag = comp.gameObject.AddComponent<TagComponent>();
            tag.Tag = entity;
        }

        public static object GetEntityTag(this GameObject obj) {
            var component = obj.GetComponent<TagComponent>();
            // Returns null both when there is no TagComponent and when the component holds
            // nothing.
            if (component == null)
                return null;
            return component.Tag;
        }

        public static object GetEntityTag(this Component comp) {
            var component = comp.GetComponent<TagComponent>();
            if (component == null)
                return null;
            return component.Tag;
        }
    }
}
