/*
 * List view of stage-selection items whose Init runs the base initialization only once, however
 * often it is called.
 */
using UIWidgets;
using UnityEngine;

namespace MT
{
	public class ListViewStageSelection : ListViewCustom<ListViewStageSelectionComponent, ListViewStageSelectionDescription>
	{
		private bool isInited;

		public override void Init()
		{
			if (isInited)
			{
				return;
			}

			isInited = true;
			base.Init();
		}
	}
}
