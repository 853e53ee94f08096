using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo {
	// provides a helper class of managing GameObjects.
	// In stock classes, it's not allowed to call from where not the Main-thread.
	public static class GameObjectEx {
		/// <summary>
		/// Reused by SearchByName to avoid allocating; its contents are replaced on each search.
		/// </summary>
		static List< GameObject > gameObjBuffer = new List< GameObject >();

		// creates a new game object.
		// if the parent at the path can't be found, it's created without a parent.
		static public GameObject Create( string name, string path = null, bool reserveWorldPos = false ) {
			Transform parent = null;
			if( !path.IsNullOrEmpty() ) {
				GameObject obj = Find( path );
				if ( obj == null ) {
					Debug.LogWarning( "GameObjectEx.Create(): Can't find parent: " + path );
				} else {
					parent = obj.transform;
				}
			}
			// A parent that was not found leaves parentTr null, so the object is created at scene
			// root.
			return Create( name, parent, reserveWorldPos );
		}
		// creates a new game object.
		// if the parent at the path tokens can't be found, it's created without a parent.
		static public GameObject Create( string name, string[] pathToken = null, bool reserveWorldPos = false ) {
			Transform parent = null;
			if( !pathToken.IsNullOrEmpty() ) {
				GameObject obj = Find( pathToken );
				if ( obj == null ) {
					Debug.LogWarning( "GameObjectEx.Create(): Can't find parent: " + pathToken.DumpString( "/" ) );
				} else {
					parent = obj.transform;
				}
			}
			return Create( name, parent, reserveWorldPos );
		}
		// creates a new game object.
		// if reserveWorldPos is true, game objects are placed where it was in the world.
		// otherwise, it will move according to the parents position, rotation and scale.
		static public GameObject Create( string name, GameObject parentObj, bool reserveWorldPos = false ) {
			return Create( name, parentObj == null ? null : parentObj.transform, reserveWorldPos );
		}

		// creates a new game object.
		// if reserveWorldPos is true, game objects are placed where it was in the world.
		// otherwise, it will move according to the parents position, rotation and scale.
		static public GameObject Create( string name, Transform parentTr, bool reserveWorldPos = false ) {
            var obj = new GameObject( name );

            if ( parentTr != null ) {
				// A new GameObject starts at the world origin, so false places it at the parent's
				// origin while true keeps it at the world origin.
				obj.transform.SetParent( parentTr, reserveWorldPos );
			}
			return obj;
		}

		// Finds a GameObject with specified path.
		static public GameObject Find( string path ) {
			Transform trans = TransformEx.Find( path );
			return trans != null ? trans.gameObject : null;
		}

		// Finds a GameObject with specified path tokens.
		// Each token passed by a name of hierarchy, not the function defined name.
		// If the token text is exactly ".", it's skipped.
		static public GameObject Find( string[] pathTokens ) {
			var trans = TransformEx.Find( pathTokens );
			return trans != null ? trans.gameObject : null;
		}

		// Finds a game object in the hierarchies with the specified name.
		static public GameObject SearchByName( string name ) {
			// The roots come from Resources.FindObjectsOfTypeAll, so inactive objects and loaded
			// assets outside scenes can match. The first match wins, and each root is checked
			// before its descendants.
			GetRootGameObjects( gameObjBuffer );
			for ( int i = 0; i < gameObjBuffer.Count; ++ i ) {
				var root = gameObjBuffer[ i ];
				if ( root.name == name ) {
					return root;
				}
				GameObject obj = root.FindChildByName( name );
				if ( obj != null ) {
					return obj;
				}
			}
			return null;
		}

		// Finds a game object in the hierarchies with the specified path.
		static public GameObject SearchByPath( string path ) {
			// A path without '/' matches that name anywhere. Otherwise only the first segment is
			// searched everywhere, and each later one is looked up from the previous match.
			if ( path.IndexOf( '/' ) == -1 ) {
				return SearchByName( path );
			}

			string[] names = path.Split( Separator.SLASH_SEPARATOR, System.StringSplitOptions.RemoveEmptyEntries );
			// A path of only slashes, such as "/", leaves no segments and finds nothing. Leading
			// or doubled slashes are ignored.
			if ( names.Length == 0 ) return null;

			var gameObj = SearchByName( names[ 0 ] );
			for ( int i = 1; gameObj != null && i < names.Length; ++ i ) {
				gameObj = gameObj.FindChildByName( names[ i ] );
			}
			return gameObj;
		}

		// Returns the root GameObjects of all loaded Transforms
		static public List< GameObject > GetRootGameObjects() {
			List< GameObject > results = new List< GameObject >();
			GetRootGameObjects( results );
			return results;
		}

		// Returns the root GameObjects of all loaded Transforms
		static public void GetRootGameObjects( List< GameObject > results ) {
			results.Clear();
			var activeScene = Resources.FindObjectsOfTypeAll< Transform >();
			foreach ( var trans in activeScene ) {
				// Many transforms share one root; de-duplication keeps each root once.
				results.AddIfNotExist( ( trans.root ).gameObject );
			}
		}

		// Finds a GameObject that has the corresponding component and the name with specified path.
		static public T Find< T >( string path ) where T : Component {
			// Null both when the path is not found and when the object lacks T.
			GameObject obj = Find( path );
			if ( obj == null ) {
				return null;
			}
			return obj.GetComponent< T >();
		}

		// Sets the parent to all child components.
		static public GameObject AttachChild( string parentPath, GameObject child ) {
			return AttachChild( parentPath, child.transform );
		}

		static public GameObject AttachChild( string parentPath, Transform child ) {
			GameObject parentObj = Find( parentPath );
			if ( parentObj == null ) {
				Debug.LogError( "GameObjectEx.AttachChild(): Can't fine the parent: " + parentPath );
				return null;
			}
			// false keeps the child's local values, so it takes its place relative to the new
			// parent.
			child.SetParent( parentObj.transform, false );
			return parentObj;
		}

		// Finds the component corresponding to the given type from all children which attach the gameObject.
		// The type must be interface.
		public static T FindInterfaceComponent< T >( this GameObject gameObj ) where T : class {
			return gameObj.transform.FindInterfaceComponent< T >();
		}

		// Destroys the gameObject.
		static public void Destroy( GameObject gameObj ) {
			// Detaching first removes it from its parent's children at once, so lookups in the
			// same frame no longer see it. isEditor is also true in the editor's play mode, where
			// the object is then destroyed immediately.
			gameObj.transform.SetParent( null );
			if ( Application.isEditor ) {
				UnityEngine.Object.DestroyImmediate( gameObj );
			} else {
				UnityEngine.Object.Destroy( gameObj, 0 );
			}
		}

		// Moves the position of gameObject which the childPath refers, to the position
		// where the parentPath refers.
		// If worldPositionStay is true, the position of the gameObject which the childPath refers,
		// it will move according to that, rotation and scale.
		// If worldPositionStay is false, a position of the object which moved is initialized.
		static public GameObject MoveTo( string childPath, string parentPath, bool worldPositionStay = false ) {
			GameObject child = Find( childPath );
			if ( child == null ) {
				Debug.LogError( "GameObjectEx.MoveTo(): No such GameObject: " + childPath );
				return null;
			}
			child.transform.SetParent( parentPath, worldPositionStay );
			return child;
		}
	}
}
