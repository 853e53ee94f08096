using UnityEngine;

namespace Melvezo {
	// Component's extension method
	public static class ComponentExtMethod {
		// alias of me.transform as RectTransform.
		public static RectTransform RectTransform( this Component comp ) {
			// Null when the transform is a plain Transform rather than a RectTransform.
			return comp.transform as RectTransform;
		}

		public static bool GetActiveSelf( this Component comp ) {
			return comp.gameObject.activeSelf;
		}

		public static void SetActive( this Component comp, bool value ) {
			comp.gameObject.SetActive( value );
		}

		// inverts gameObject.active
		// returns the state of gameObject.active
		public static bool ToggleActive( this Component comp ) {
			// Returns the new state after the toggle, not the previous one.
			var gameObject = comp.gameObject;
			bool ret = gameObject.activeSelf;
			gameObject.SetActive( !ret );
			return !ret;
		}

		// search upward for the component against me.
		public static T FindUpward< T >( this Component me ) where T : Component {
			// Starts at the parent, so a T on me itself is never returned. Returns null after
			// passing the root.
			for ( Transform trans = me.transform.parent; trans != null; trans = trans.parent ) {
				T component = trans.GetComponent< T >();
				if ( component != null ) return component;
			}
			return ( T )null;
		}

		// search upward for the component against me,
		// excluding searchTo and its parents. 
		public static T FindUpward< T >( this Component me, Transform searchTo ) where T : Component {
			// searchTo ends the walk before it is checked. If it is not an ancestor, the whole
			// chain up to the root is searched.
			for ( Transform trans = me.transform.parent; trans != null && trans != searchTo; trans = trans.parent ) {
				T component = trans.GetComponent< T >();
				if ( component != null ) return component;
			}
			return ( T )null;
		}

		// Gets a component attached to the given game object.
		// If the component doesn't attach, attach it before.
		public static T GetOrAddComponent< T >( this Component me ) where T : Component {
			var result = me.GetComponent< T >();
			if ( result == null ) return me.gameObject.AddComponent< T >();
			return result;
		}

		// The direct child named name, or null.
		public static Transform GetChild( this Component comp, string name ) {
			// Transform.Find treats a name containing '/' as a path below this transform.
			return comp.transform.Find( name );
		}
	}
}
