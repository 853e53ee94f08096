/*
 * Lets any Unity renderer take its sorting order from a StageSortingOrder value.
 */
using Melvezo;
using UnityEngine;

namespace MT {
	public static class StageSortingOrderEx {
		public static void SetSortingOrder(this Renderer renderer, StageSortingOrder value) {
			renderer.sortingOrder = value.Enum32ToInt();
		}
	}
}
