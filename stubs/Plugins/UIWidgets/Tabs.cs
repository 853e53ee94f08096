// Stand-in for UIWidgets (ilih): Tabs, a set of named tabs of which the selected one's object is shown.
using UnityEngine;

namespace UIWidgets
{
	public class Tab
	{
		public string Name;
		public GameObject TabObject;
	}

	public class Tabs : MonoBehaviour
	{
		public Tab[] TabObjects = new Tab[0];

		public Tab SelectedTab { get; private set; }

		public void SelectTab(string tabName)
		{
			foreach (var tab in TabObjects)
			{
				var selected = tab.Name == tabName;
				if (selected)
					SelectedTab = tab;
				if (tab.TabObject != null)
					tab.TabObject.SetActive(selected);
			}
		}
	}
}
