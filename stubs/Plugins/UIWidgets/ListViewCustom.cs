// Stand-in for UIWidgets (ilih): ListViewCustom, a list view that keeps one TComponent (a copy of DefaultItem under Container) for each item of DataSource and hands it the item.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UIWidgets
{
	public class ListViewCustom<TComponent, TItem> : MonoBehaviour where TComponent : ListViewItem
	{
		public TComponent DefaultItem;
		public Transform Container;
		public UnityEvent<int, ListViewItem> OnSelect = new UnityEvent<int, ListViewItem>();

		protected List<TComponent> components = new List<TComponent>();

		private readonly List<TItem> shown = new List<TItem>();
		private List<TItem> dataSource;
		private int selectedIndex = -1;
		private bool isInitialized;

		public List<TItem> DataSource
		{
			get
			{
				if (dataSource == null)
					dataSource = new List<TItem>();
				return dataSource;
			}
		}

		public ListViewLayout Layout { get; } = new ListViewLayout();

		public int SelectedIndex
		{
			get { return selectedIndex; }
			set
			{
				if (selectedIndex == value)
					return;
				selectedIndex = value;
				if (value >= 0)
					OnSelect.Invoke(value, GetItemComponent(value));
			}
		}

		public virtual void Init()
		{
			if (isInitialized)
				return;
			isInitialized = true;
			if (Container == null)
				Container = transform;
			if (DefaultItem != null)
				DefaultItem.gameObject.SetActive(false);
		}

		public virtual void Clear()
		{
			DataSource.Clear();
			UpdateView();
		}

		public TComponent Add(TItem item)
		{
			DataSource.Add(item);
			return GetItemComponent(DataSource.Count - 1);
		}

		public void Remove(int index)
		{
			DataSource.RemoveAt(index);
			UpdateView();
		}

		public int GetItemsCount()
		{
			return DataSource.Count;
		}

		public TComponent GetItemComponent(int index)
		{
			UpdateView();
			return index >= 0 && index < components.Count ? components[index] : null;
		}

		protected virtual void Update()
		{
			UpdateView();
		}

		// brings the components in line with DataSource
		private void UpdateView()
		{
			Init();
			if (DefaultItem == null)
				return;
			var items = DataSource;
			while (components.Count > items.Count)
			{
				var last = components.Count - 1;
				Destroy(components[last].gameObject);
				components.RemoveAt(last);
				shown.RemoveAt(last);
			}
			for (var i = 0; i < items.Count; ++i)
			{
				if (i == components.Count)
				{
					var component = Instantiate(DefaultItem, Container);
					component.gameObject.SetActive(true);
					components.Add(component);
					shown.Add(default(TItem));
				}
				else if (ReferenceEquals(shown[i], items[i]) && components[i].Index == i)
				{
					continue;
				}
				components[i].Index = i;
				shown[i] = items[i];
				var view = components[i] as IViewData<TItem>;
				if (view != null)
					view.SetData(items[i]);
			}
		}
	}
}
