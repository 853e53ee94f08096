/*
 * Serializable holder for one stage-selection row, with display strings and up to two objective
 * sprites; StageSelectionCanvasController fills it from a stage file and
 * ListViewStageSelectionComponent renders it field by field.
 */
using System;
using UIWidgets;
using UnityEngine;

namespace MT
{
	// ----------------------------------------
	// ListViewStageSelectionDescription
	// ----------------------------------------
	[Serializable]
	public class ListViewStageSelectionDescription
	{
		[SerializeField]
		public string Stage;

		[SerializeField]
		public string Turn;

		[SerializeField]
		public Sprite ObjectiveIcon1;

		[SerializeField]
		public string ObjectiveTitle1;

		[SerializeField]
		public string ObjectiveValue1;

		[SerializeField]
		public Sprite ObjectiveIcon2;

		[SerializeField]
		public string ObjectiveTitle2;

		[SerializeField]
		public string ObjectiveValue2;

		[SerializeField]
		public string ColorCount;

		[SerializeField]
		public string Screen;

		[SerializeField]
		public string ScreenSize;
	}
}
