// Stand-in for UIWidgets (ilih): IViewData, what a list item component implements to show one data item.
namespace UIWidgets
{
	public interface IViewData<T>
	{
		void SetData(T item);
	}
}
