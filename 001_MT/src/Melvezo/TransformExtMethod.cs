/*
 * Extension methods on Transform for finding descendants, ancestors and components, for building
 * and clearing hierarchies, and for setting layers, positions and scales one axis at a time.
 * FindChildByName checks a parent's direct children before recursing, FindChildByPath chains that
 * lookup per token, and FindChildByExactPath demands direct children only. Register and Unregister
 * hand objects to DispatcherNodeComponent so that they get the messages dispatched on that
 * transform.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	public static class TransformExtMethod
	{
		// Finds the descendant with the name; direct children first.
		public static Transform FindChildByName(this Transform parent, string name)
		{
			// Direct children are checked before any recursion, but the recursion then goes deep
			// under each child in turn, so a great-grandchild under the first child beats a
			// grandchild under the second.
			for (int i = 0; i < parent.childCount; i++)
			{
				var child = parent.GetChild(i);
				if (child.name == name)
					return child;
			}

			for (int i = 0; i < parent.childCount; i++)
			{
				var found = parent.GetChild(i).FindChildByName(name);
				if (found != null)
					return found;
			}
			return null;
		}

		public static T FindChildByName<T>(this Transform parent, string name) where T : Component
		{
			var child = parent.FindChildByName(name);
			return child == null ? null : child.GetComponent<T>();
		}

		// Finds the descendant at the path "Child/Grandchild", each name looked up as FindChildByName;
		// "." tokens are skipped.
		public static Transform FindChildByPath(this Transform parent, string path)
		{
			var found = parent;
			// Empty tokens from leading, trailing or doubled slashes are skipped, so "/A//B/" acts
			// as "A/B"; a path with nothing left returns parent itself.
			foreach (var token in path.Split('/'))
			{
				if (token.Length == 0 || token == ".")
					continue;
				// Each token searches the whole subtree of the previous match, so "A/B" finds a B
				// anywhere below the first A found.
				found = found.FindChildByName(token);
				if (found == null)
					break;
			}
			return found;
		}

		public static T FindChildByPath<T>(this Transform parent, string path) where T : Component
		{
			var child = parent.FindChildByPath(path);
			return child == null ? null : child.GetComponent<T>();
		}

		// Finds the child at the path, each name a direct child of the one before.
		public static Transform FindChildByExactPath(this Transform parent, string path)
		{
			var found = parent;
			// Unlike FindChildByPath, empty and "." tokens are not skipped; they must match a
			// child with exactly that name, so "A//B" normally finds nothing.
			foreach (var token in path.Split('/'))
			{
				Transform next = null;
				// The loop stops at the first match, so among siblings with the same name the
				// lowest index wins.
				for (int i = 0; i < found.childCount && next == null; i++)
				{
					if (found.GetChild(i).name == token)
						next = found.GetChild(i);
				}
				found = next;
				if (found == null)
					break;
			}
			return found;
		}

		// The components T of the direct children.
		public static List<T> FindChilds<T>(this Transform parent) where T : Component
		{
			var list = new List<T>();
			for (int i = 0; i < parent.childCount; i++)
			{
				var component = parent.GetChild(i).GetComponent<T>();
				if (component != null)
					list.Add(component);
			}
			return list;
		}

		// Searches the transform and its descendants, nearest first.
		public static T FindDownward<T>(this Transform tr) where T : Component
		{
			// Breadth-first, starting with tr itself, so the result is at the smallest depth, and
			// ties go to the lower sibling index.
			var queue = new Queue<Transform>();
			queue.Enqueue(tr);
			while (queue.Count > 0)
			{
				var current = queue.Dequeue();
				var component = current.GetComponent<T>();
				if (component != null)
					return component;
				for (int i = 0; i < current.childCount; i++)
					queue.Enqueue(current.GetChild(i));
			}
			return null;
		}

		// The first component implementing the interface T on the transform or its descendants.
		public static T FindInterfaceComponent<T>(this Transform tr) where T : class
		{
			// tr's own components come first, then each child's subtree in order, depth-first, so
			// unlike FindDownward a deep match under an early child beats a shallow one under a
			// later child.
			foreach (var component in tr.GetComponents<Component>())
			{
				var found = component as T;
				if (found != null)
					return found;
			}

			for (int i = 0; i < tr.childCount; i++)
			{
				var found = tr.GetChild(i).FindInterfaceComponent<T>();
				if (found != null)
					return found;
			}
			return null;
		}

		// The first component implementing the interface T on the transform or its ancestors.
		public static T FindInterfaceComponentUpward<T>(this Transform tr) where T : class
		{
			// Starts at tr itself, so a match on tr wins over one on its parent.
			for (var current = tr; current != null; current = current.parent)
			{
				foreach (var component in current.GetComponents<Component>())
				{
					var found = component as T;
					if (found != null)
						return found;
				}
			}
			return null;
		}

		public static bool IsAncestor(this Transform child, Transform ancestor)
		{
			// Starts at the parent, so a transform is not its own ancestor: IsAncestor(x, x) is
			// false.
			for (var current = child.parent; current != null; current = current.parent)
			{
				if (current == ancestor)
					return true;
			}
			return false;
		}

		// "Root/Child/Leaf"
		public static string GetFullName(this Transform tr)
		{
			var name = tr.name;
			// Built by prepending ancestor names, so there is no leading slash, and a root alone
			// gives just its name.
			for (var current = tr.parent; current != null; current = current.parent)
				name = current.name + "/" + name;
			return name;
		}

		public static RectTransform RT(this Transform tr)
		{
			// Null when the transform is a plain Transform rather than a RectTransform.
			return tr as RectTransform;
		}

		// Adds an empty child at (0,0,0) with no rotation.
		public static GameObject AddChild(this Transform parent, string name)
		{
			var child = new GameObject(name);
			// Passing false makes the new object's default local position, rotation and scale
			// apply relative to parent rather than to world space.
			child.transform.SetParent(parent, false);
			return child;
		}

		public static void AttachChild(this Transform parent, Transform child, bool reserveWorldPos = false)
		{
			// With reserveWorldPos true the child keeps its world pose and its local values
			// change; with false it keeps its local values.
			child.SetParent(parent, reserveWorldPos);
		}

		// Moves the transform under the object at the hierarchy path.
		public static void SetParent(this Transform tr, string parentPath, bool worldPositionStays)
		{
			// Resolved from a scene root by TransformEx.Find; a missing parent logs an error and
			// leaves tr where it is.
			var parent = TransformEx.Find(parentPath);
			if (parent == null)
			{
				Debug.LogError("TransformExtMethod.SetParent(): No such parent: " + parentPath);
				return;
			}
			tr.SetParent(parent, worldPositionStays);
		}

		public static void ClearChildren(this Transform parent)
		{
			// Going from the last index down keeps the remaining indices valid even if destruction
			// detaches children at once.
			for (int i = parent.childCount - 1; 0 <= i; i--)
				GameObjectEx.Destroy(parent.GetChild(i).gameObject);
		}

		public static void DestroyAllChildren(this Transform parent)
		{
			parent.ClearChildren();
		}

		public static void RemoveComponent<T>(this Transform tr) where T : Component
		{
			var component = tr.GetComponent<T>();
			// Only the first component of type T is removed.
			if (component != null)
				Object.Destroy(component);
		}

		public static void SetLayer(this Transform tr, string layer, bool recursive = true)
		{
			// The name is resolved once, then the int overload sets the layers.
			tr.SetLayer(LayerMask.NameToLayer(layer), recursive);
		}

		public static void SetLayer(this Transform tr, int layer, bool recursive = true)
		{
			// The whole subtree gets the layer when recursive is set, because every child call
			// passes true.
			tr.gameObject.layer = layer;
			if (!recursive)
				return;
			for (int i = 0; i < tr.childCount; i++)
				tr.GetChild(i).SetLayer(layer, true);
		}

		public static void SetPositionXY(this Transform tr, float x, float y)
		{
			// World z is kept; only x and y change.
			tr.position = new Vector3(x, y, tr.position.z);
		}

		public static void SetPositionXY(this Transform tr, Vector2 xy)
		{
			tr.SetPositionXY(xy.x, xy.y);
		}

		public static void SetLocalPositionX(this Transform tr, float x)
		{
			var p = tr.localPosition;
			tr.localPosition = new Vector3(x, p.y, p.z);
		}

		public static void SetLocalPositionXY(this Transform tr, Vector2 xy)
		{
			tr.localPosition = new Vector3(xy.x, xy.y, tr.localPosition.z);
		}

		public static void SetLocalScaleX(this Transform tr, float x)
		{
			var s = tr.localScale;
			tr.localScale = new Vector3(x, s.y, s.z);
		}

		public static void SetLocalScaleZ(this Transform tr, float z)
		{
			var s = tr.localScale;
			tr.localScale = new Vector3(s.x, s.y, z);
		}

		public static void SetLocalScaleXY(this Transform tr, float x, float y)
		{
			tr.localScale = new Vector3(x, y, tr.localScale.z);
		}

		public static void SetLocalScaleXY(this Transform tr, Vector2 xy)
		{
			tr.SetLocalScaleXY(xy.x, xy.y);
		}

		/// Makes obj's handlers receive the messages dispatched on tr (DispatcherNodeComponent).
		public static bool Register(this Transform tr, object obj)
		{
			return DispatcherNodeComponent.Register(tr, obj);
		}

		public static bool Unregister(this Transform tr, object obj)
		{
			return DispatcherNodeComponent.Unregister(tr, obj);
		}
	}
}
