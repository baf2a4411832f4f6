using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using JaldeMex.CCTV.Layout;
using Xunit;

namespace DraviVexSuite.Tests.UIControls
{
	/// <summary>
	/// RCLayoutPanel: the base of the multi-view port and of the video-wall display panel.
	/// </summary>
	public class LayoutPanelTests
	{
		private static RCLayout OnePlusTwo()
		{
			return new RCLayout(new Rectangle[] {
				new Rectangle(0, 0, 2, 2), new Rectangle(2, 0, 1, 1), new Rectangle(2, 1, 1, 1) });
		}

		private static RCLayout Grid(int columns, int rows)
		{
			List<Rectangle> cells = new List<Rectangle>();
			for (int y = 0; y < rows; y++)
				for (int x = 0; x < columns; x++)
					cells.Add(new Rectangle(x, y, 1, 1));
			return new RCLayout(cells);
		}

		[Fact]
		public void Controls_TakeTheirRegionsScaledToThePanel()
		{
			using (RCLayoutPanel panel = new RCLayoutPanel())
			{
				panel.ClientSize = new Size(300, 200);
				panel.ControlLayout = OnePlusTwo();
				Label[] labels = { new Label(), new Label(), new Label() };
				for (int i = 0; i < labels.Length; i++)
					panel.Insert(labels[i], i, true);

				Assert.Equal(3, panel.Count);
				Assert.Same(labels[2], panel.ControlAt(2));
				Assert.Equal(new Rectangle(0, 0, 200, 200), labels[0].Bounds);
				Assert.Equal(new Rectangle(200, 0, 100, 100), labels[1].Bounds);
				Assert.Equal(new Rectangle(200, 100, 100, 100), labels[2].Bounds);

				panel.ClientSize = new Size(600, 400);
				Assert.Equal(new Rectangle(400, 200, 200, 200), labels[2].Bounds);

				// The spotted slot covers the whole panel until the spot is cleared.
				panel.ControlLayout.Spot = 1;
				panel.UpdateLayout();
				Assert.Equal(new Rectangle(0, 0, 600, 400), labels[1].Bounds);
				panel.ControlLayout.Spot = -1;
				panel.UpdateLayout();
				Assert.Equal(new Rectangle(400, 0, 200, 200), labels[1].Bounds);
			}
		}

		[Fact]
		public void InsertAndRemove_FillAndEmptySlots()
		{
			using (RCLayoutPanel panel = new RCLayoutPanel())
			{
				List<Control> removed = new List<Control>();
				panel.ControlRemoved += delegate(object s, ControlEventArgs e) { removed.Add(e.Control); };
				panel.ControlLayout = Grid(2, 2);
				Label a = new Label(), b = new Label(), c = new Label();
				panel.Insert(a, 0, true);
				panel.Insert(b, 1, true);

				// Replacing takes the old control out of the panel.
				panel.Insert(c, 1, true);
				Assert.Equal(new Control[] { b }, removed.ToArray());
				Assert.Same(c, panel.ControlAt(1));

				// A control moved to another slot leaves its old slot empty.
				panel.Insert(a, 3, true);
				Assert.Null(panel.ControlAt(0));
				Assert.Same(a, panel.ControlAt(3));
				Assert.Equal(2, panel.Controls.Count);

				panel.RemoveAt(1);
				Assert.Null(panel.ControlAt(1));
				Assert.Same(c, removed[1]);
				Assert.False(panel.Controls.Contains(c));
			}
		}

		[Fact]
		public void NewLayout_KeepsControlsInComparisonOrder_DropsTheRest_AndTellsListeners()
		{
			using (RCLayoutPanel panel = new RCLayoutPanel())
			{
				panel.ClientSize = new Size(100, 100);
				panel.ControlLayout = Grid(2, 2);
				Label[] labels = { new Label { Text = "idle" }, new Label { Text = "busy" }, new Label { Text = "idle" }, new Label { Text = "busy" } };
				for (int i = 0; i < labels.Length; i++)
					panel.Insert(labels[i], i, true);

				List<Control> removed = new List<Control>();
				int changes = 0;
				panel.ControlRemoved += delegate(object s, ControlEventArgs e) { removed.Add(e.Control); };
				panel.LayoutChanged += delegate { changes++; };
				// Busy controls first, as the video wall keeps the views that show a device.
				panel.Comparison = (x, y) => (y.Text == "busy").CompareTo(x.Text == "busy");

				panel.ControlLayout = Grid(2, 1);

				Assert.Equal(1, changes);
				Assert.Equal(2, panel.Count);
				Assert.Same(labels[1], panel.ControlAt(0));
				Assert.Same(labels[3], panel.ControlAt(1));
				Assert.Equal(new Control[] { labels[0], labels[2] }, removed.ToArray());
				Assert.Equal(new Rectangle(50, 0, 50, 100), labels[3].Bounds);

				// A bigger layout keeps both and leaves the new slots empty.
				panel.ControlLayout = Grid(3, 1);
				Assert.Equal(2, changes);
				Assert.Same(labels[3], panel.ControlAt(1));
				Assert.Null(panel.ControlAt(2));
			}
		}
	}
}
