using System;
using System.Linq;
using System.Windows.Forms;
using JaldeMex.CCTV.UI;
using Xunit;

namespace DraviVexSuite.Tests.CCTVUI
{
	/// <summary>
	/// RCListViewSorter, the column sorter of the UI's lists (audit, alarms, recordings, pickers).
	/// </summary>
	public class ListViewSorterTests
	{
		private static ListViewItem Row(string name, string location, DateTime start, int image)
		{
			ListViewItem item = new ListViewItem(name, image);
			item.SubItems.Add(location);
			item.SubItems.Add(new ListViewItem.ListViewSubItem(item, start.ToString("dd/MM/yyyy")) { Tag = start });
			return item;
		}

		private static string[] Names(ListView list)
		{
			return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
		}

		[Fact]
		public void Sorter_OrdersByText_ByTag_AndByImage_BothWays()
		{
			using (ListView list = new ListView())
			{
				// Mono sorts a list view that has its window.
				Assert.NotEqual(IntPtr.Zero, list.Handle);
				RCListViewSorter sorter = new RCListViewSorter();
				list.ListViewItemSorter = sorter;
				list.Items.Add(Row("door", "annex", new DateTime(2020, 3, 1), 2));
				list.Items.Add(Row("Car park", "yard", new DateTime(2019, 12, 31), 0));
				list.Items.Add(Row("lobby", "Main", new DateTime(2020, 1, 15), 1));

				// Text, ignoring case, ascending by default; toggling reverses it.
				sorter.SortColumn = 1;
				list.Sort();
				Assert.Equal(new[] { "door", "lobby", "Car park" }, Names(list));
				sorter.ToggleSortOrder();
				list.Sort();
				Assert.Equal(new[] { "Car park", "lobby", "door" }, Names(list));

				// The date column's text (day first) would sort wrongly; its tag holds the DateTime.
				sorter.SortColumn = 2;
				sorter.SortOn = RCListViewSorter.SortOnItem.SubItemTag;
				sorter.Order = SortOrder.Ascending;
				list.Sort();
				Assert.Equal(new[] { "Car park", "lobby", "door" }, Names(list));
				sorter.ToggleSortOrder();
				list.Sort();
				Assert.Equal(new[] { "door", "lobby", "Car park" }, Names(list));

				sorter.SortOn = RCListViewSorter.SortOnItem.ImageIndex;
				sorter.ToggleSortOrder();
				list.Sort();
				Assert.Equal(new[] { "Car park", "lobby", "door" }, Names(list));
			}
		}
	}
}
