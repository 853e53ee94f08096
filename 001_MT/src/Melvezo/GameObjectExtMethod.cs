using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Melvezo {
	// GameObject's extension method
	public static class GameObjectExtMethod {
		// Toggle the active state of the GameObject.
		// Returns true if shown.
		public static bool ToggleActive( this GameObject obj ) {
			// Returns the new state.
			bool isShow = !obj.activeSelf;
			obj.SetActive( isShow );
			return isShow;
		}

		// Returns true if the child is an ancestor GameObject.
		public static bool IsAncestor( this GameObject child, GameObject ancestor ) {
			return child.transform.IsAncestor( ancestor.transform );
		}

		// Makes a clone of the target GameObject
		public static GameObject Clone( this GameObject target, string name ) {
			// Instantiate without a parent places the clone at root. The name is set because
			// Instantiate appends "(Clone)".
			GameObject clone = Object.Instantiate( target ) as GameObject;
			clone.name = name;
			return clone;
		}

		// Adds an empty child GameObject.
		// The new child is placed on (0,0,0) in local position, with zero rotation.
		public static GameObject AddChild( this GameObject parent, string name ) {
			GameObject child = new GameObject( name );
			Transform childTrans = child.transform;
			// false keeps the fresh object's zero local values, so it sits exactly at the parent's
			// origin.
			childTrans.SetParent( parent.transform, false );
			return child;
		}

		// Attaches the child game object to the parent.
		// if reserveWorldPos is true, child is placed where it was in the world.
		// otherwise, it will move according to the parents position, rotation and scale.
		public static void AttachChild( this GameObject parent, GameObject child, bool reserveWorldPos = false ) {
			child.transform.SetParent( parent.transform, reserveWorldPos );
		}

		// removes the child gameObject and destroys.
		public static bool RemoveChild( this GameObject obj, string path ) {
			// Uses GameObjectEx.Destroy, which detaches first and destroys immediately in the
			// editor. Returns false when nothing is found at path.
			GameObject child = FindChild( obj, path );
			if ( child == null ) return false;
			GameObjectEx.Destroy( child );
			return true;
		}

		// Finds the child gameObject whose name is the given name.
		public static GameObject FindChildByName( this GameObject parent, string name ) {
			Transform child = parent.transform.FindChildByName( name );
			return child == null ? null : child.gameObject;
		}

		// Finds the child gameObject with specified path.
		public static GameObject FindChild( this GameObject parent, string path ) {
			Transform child = parent.transform.FindChildByPath( path );
			return child == null ? null : child.gameObject;
		}

		// Finds the child gameObject with specified path tokens.
		// Each token passed by a name of children, not the function defined name.
		// If the token text is exactly ".", it's skipped.
		public static GameObject FindChild( this GameObject parent, string[] pathTokens ) {
			// Null or empty tokens return parent itself.
			if ( pathTokens.IsNullOrEmpty() ) return parent;

			for ( int i = 0; i < pathTokens.Length; ++i ) {
				// Only "." is special, e.g. {".", "A", "B"} equals {"A", "B"}. A missing name ends
				// the walk and returns null.
				if ( pathTokens[ i ] == "." ) continue;
				parent = parent.FindChildByName( pathTokens[ i ] );
				if ( parent == null ) break;
			}
			return parent;
		}

		// Finds the child gameObject which has the component corresponding to the given type, and returns the component.
		public static T FindChildByName< T >( this GameObject parent, string name ) where T : Component {
			// Null both when the child is missing and when it has no T.
			return parent.FindChildByName( typeof( T ), name ) as T;
		}
		public static object FindChildByName( this GameObject parent, Type type, string name ) {
			GameObject child = parent.FindChildByName( name );
			if ( child == null ) return null;
			return child.GetComponent( type );
		}

		// Finds the child gameObject that has the component corresponding to the given type and  with specified path, and returns the component.
		public static T FindChild< T >( this GameObject parent, string path ) where T : Component {
			return parent.FindChild( typeof( T ), path ) as T;
		}
		public static object FindChild( this GameObject parent, Type type, string path ) {
			GameObject child = parent.FindChild( path );
			if ( child == null ) return null;
			return child.GetComponent( type );
		}

		// Searches downward and returns the first found component.
		public static T FindDownward< T >( this GameObject gameObj ) where T : Component {
			return gameObj.transform.FindDownward< T >();
		}

		// Returns the root GameObject of the hierarchy.
		public static GameObject GetRoot( this GameObject gameObj ) {
			return gameObj.transform.root.gameObject;
		}

		// returns the component corresponding to the given type.
		// If it does not exist, add and returns it.
		public static Component GetOrAddComponent( this GameObject gameObj, Type componentType ) {
			Component output = gameObj.GetComponent( componentType );
			return ( output == null ) ? gameObj.AddComponent( componentType ) : output;
		}

		// returns the component that is the same type as T.
		// If it does not exist, add and returns it.
		public static T GetOrAddComponent< T >( this GameObject gameObj ) where T : Component {
			return GetOrAddComponent( gameObj, typeof( T ) ) as T;
		}

		// Returns the first component named componentTypeName attached to this game object.
		public static Component GetComponent( this GameObject gameObj, string componentTypeName ) {
			// Compares the short type name, so the exact type is required and types sharing a name
			// across namespaces both match. The first in component order is returned.
			var components = gameObj.GetComponents( typeof( Component ) );
			foreach ( var component in components ) {
				if ( component.GetType().Name == componentTypeName ) return component;
			}
			return null;
		}

		// sets the layer to the gameObject.
		public static void SetLayer( this GameObject gameObj, string layer, bool recursive = true ) {
			// NameToLayer returns -1 for an unknown layer name, and that -1 is passed on
			// unchanged.
			SetLayer( gameObj, LayerMask.NameToLayer( layer ), recursive );
		}

		// sets the layer to the gameObject.
		public static void SetLayer( this GameObject gameObj, int layer, bool recursive = true ) {
			gameObj.transform.SetLayer( layer, recursive );
		}

		// Destroys all game objects in the given list.
		// The argument list is also cleared.
		public static void DestroyAll( this List< GameObject > list ) {
			for ( int i = 0; i < list.Count; ++i ) {
				GameObject target = list[ i ];
				if ( target != null ) Object.Destroy( target );
			}
			list.Clear();
		}
		/// <summary>
		/// Destroys each component's whole GameObject. ComponentEx.DestroyAll has the same
		/// signature in this namespace, so call either one through its class name.
		/// </summary>
		public static void DestroyAll< T >( this List< T > list ) where T : Component {
			for ( int i = 0; i < list.Count; ++i ) {
				T component = list[ i ];
				if ( component != null ) Object.Destroy( component.gameObject );
			}
			list.Clear();
		}

		// Returns true if the referrence points to Destroyed object.
		public static bool IsDestroyed( this GameObject obj ) {
			// NOTE: UnityObject can assign with a Destroyed object, which is handled as null.
			return obj == null;
		}

		public static void Destroy( this GameObject obj ) {
			// Deferred and still attached, unlike GameObjectEx.Destroy, which detaches first and
			// destroys immediately in the editor.
			Object.Destroy( obj );
		}

		public static bool GetActiveSelf( this GameObject obj ) {
			return obj.activeSelf;
		}

		public static RectTransform RectTransform( this GameObject obj ) {
			// Null when the object has a plain Transform.
			return obj.transform as RectTransform;
		}
	}
}
