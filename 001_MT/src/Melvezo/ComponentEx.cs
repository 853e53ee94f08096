using System.Collections.Generic;
using UnityEngine;

namespace Melvezo {
	public static class ComponentEx {
		// Destroys all components in the given list.
		// The argument list is also cleared.
		public static void DestroyAll< T >( this List< T > list ) where T : Component {
			// Destroy is deferred to the end of the frame. Entries already destroyed compare equal
			// to null and are skipped.
			for ( int i = 0; i < list.Count; ++i ) {
				T component = list[ i ];
				if ( component != null ) Object.Destroy( component );
			}
			list.Clear();
		}
	}
}
