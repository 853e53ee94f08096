// Stand-in for UIWidgets (ilih): the layout of a list view's container; nothing is laid out headless.
namespace UIWidgets
{
	public class ListViewLayout
	{
		public void UpdateLayout()
		{
		}
	}
}
