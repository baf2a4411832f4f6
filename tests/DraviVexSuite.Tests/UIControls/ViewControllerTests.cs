using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using JaldeMex.CCTV.Layout;
using JaldeMex.CCTV.UI;
using Xunit;

namespace DraviVexSuite.Tests.UIControls
{
	/// <summary>
	/// A view as the controller creates it: a control with a parameterless constructor. Each test uses its
	/// own subclass (its own view type), since the controller is one per process.
	/// </summary>
	public abstract class FakeView : UserControl, IRCView
	{
		private readonly Guid m_id = Guid.NewGuid();

		public readonly List<RCOperationEventArgs> Processed = new List<RCOperationEventArgs>();
		public IRCView Highlighted;
		public int Standdowns;

		public abstract string ViewType { get; }
		public bool ControlAspect { get; set; }
		public bool IsAvailable { get { return true; } }
		public string CurrentResourceID { get { return string.Empty; } }
		public Guid ViewID { get { return m_id; } }
		public Guid GroupID { get; set; }
		public AuthActionHandler AuthAction { set { } }
		public event EventHandler Selected;
		public event RCUnhandledOpHandler UnhandledOperation;

		public void Highlight(IRCView view) { Highlighted = view; }
		public void Standdown() { Standdowns++; }
		public void Process(RCOperationEventArgs e) { Processed.Add(e); }

		public bool CanProcess(RCOperationEventArgs e, out bool visualRequired)
		{
			visualRequired = false;
			return true;
		}

		public void RaiseSelected() { Selected(this, EventArgs.Empty); }
		public void Pass(RCOperationEventArgs e) { UnhandledOperation(this, e); }
	}

	public class PortView : FakeView { public override string ViewType { get { return "Test.Views.Port"; } } }
	public class SelectView : FakeView { public override string ViewType { get { return "Test.Views.Select"; } } }
	public class SourceView : FakeView { public override string ViewType { get { return "Test.Views.Source"; } } }
	public class VersionView : FakeView
	{
		public static readonly List<VersionView> Made = new List<VersionView>();
		public VersionView() { lock (Made) Made.Add(this); }
		public override string ViewType { get { return "Test.Views.Version"; } }
	}

	public class PlayerView : FakeView, IRCPlayerControl
	{
		public readonly ManualResetEvent Moved = new ManualResetEvent(false);
		private DateTime m_position;

		public override string ViewType { get { return "Test.Views.Player"; } }
		public bool IsPlayable { get { return true; } }
		public bool CanAdjustSpeed { get { return true; } }
		public bool CanSetPosition { get { return true; } }
		public DateTime StartTimeUtc { get { return DateTime.MinValue; } }
		public DateTime EndTimeUtc { get { return DateTime.MaxValue; } }
		public bool IsPausable { get { return true; } }
		public bool IsPaused { get { return false; } }
		public double MaxSpeed { get { return 8; } }
		public double MinSpeed { get { return 0; } }
		public double Speed { get; set; }
		public DateTime UtcPosition
		{
			get { return m_position; }
			set { m_position = value; Moved.Set(); }
		}
		public void Play() { }
		public void Pause() { }
		public void Resume() { }
		public void Stop() { }
		public void StepOneFrameForward() { }
		public void StepOneIFrameBackward() { }
		public event EventHandler RangeChanged { add { } remove { } }
		public event EventHandler PlayableChanged { add { } remove { } }
		public event SyncPlaybackHandler PlaybackNotifications;

		public void Notify(PlaybackInfoEventArgs e) { PlaybackNotifications(this, e); }
	}

	/// <summary>
	/// RCViewController: views loaned into view ports, selection, operation routing and synced playback.
	/// </summary>
	public class ViewControllerTests
	{
		private static VPLayout Grid(string name, int columns, int rows)
		{
			List<Rectangle> cells = new List<Rectangle>();
			for (int y = 0; y < rows; y++)
				for (int x = 0; x < columns; x++)
					cells.Add(new Rectangle(x, y, 1, 1));
			return new VPLayout(name, new RCLayout(cells));
		}

		/// <summary>
		/// Registers the view type (handling only the given type, so it never matches other tests' content)
		/// and a multi-view port filled with it.
		/// </summary>
		private static RCMultiViewPort DockPort(string portName, Type viewClass, string viewType, VPLayout layout,
			Type handled)
		{
			RCViewController ctrl = RCViewController.GetInstance();
			ctrl.RegisterViewType(viewType, viewClass, new Type[] { handled }, new string[] { viewType }, true);
			RCMultiViewPort port = new RCMultiViewPort(viewType, new VPLayout[] { layout });
			ctrl.RegisterViewPort(portName, port, new Panel { Size = new Size(200, 100) });
			ctrl.DockViewPortWithView(portName, viewType, layout);
			return port;
		}

		[Fact]
		public void ViewPort_IsFilledWithLoanedViews_AndShrinkingReturnsThem()
		{
			RCViewController ctrl = RCViewController.GetInstance();
			VPLayout quad = Grid("Quad", 2, 2), single = Grid("Single", 1, 1);
			RCMultiViewPort port = new RCMultiViewPort("Test.Views.Port", new VPLayout[] { quad, single });
			Panel host = new Panel { Size = new Size(200, 100) };
			ctrl.RegisterViewType("Test.Views.Port", typeof(PortView), new Type[] { typeof(Point) },
				new string[] { "Test.Devices.Port" }, true);
			ctrl.RegisterViewPort("Test.Port.Fill", port, host);

			ctrl.DockViewPortWithView("Test.Port.Fill", "Test.Views.Port", quad);

			Assert.Same(port, host.Controls[0]);
			Assert.Equal(4, port.ViewCount);
			IRCView[] first = port.Views;
			Assert.True(first.All(v => v is PortView));
			Assert.Equal(4, first.Select(v => v.ViewID).Distinct().Count());
			Assert.Same(first[3], ctrl.GetViewFromViewPort("Test.Port.Fill", 3));

			ctrl.DockAndSetViewPort("Test.Port.Fill", single);
			Assert.Equal(1, port.ViewCount);
			Assert.Same(first[0], port.GetView(0));
			Assert.Equal(new[] { 0, 1, 1, 1 }, first.Select(v => ((FakeView)v).Standdowns).ToArray());

			// Growing again takes the returned views back before creating new ones.
			ctrl.DockAndSetViewPort("Test.Port.Fill", quad);
			Assert.Equal(4, port.ViewCount);
			Assert.Equal(first.Select(v => v.ViewID).OrderBy(g => g), port.Views.Select(v => v.ViewID).OrderBy(g => g));
		}

		[Fact]
		public void SelectedView_IsHighlightedEverywhere_AndReported()
		{
			RCMultiViewPort port = DockPort("Test.Port.Select", typeof(SelectView), "Test.Views.Select",
				Grid("Pair", 2, 1), typeof(Size));
			List<ViewPortEventArgs> reported = new List<ViewPortEventArgs>();
			ViewPortEventHandler handler = delegate(object s, ViewPortEventArgs e) { reported.Add(e); };
			RCViewController.GetInstance().ViewSelected += handler;
			try
			{
				((SelectView)port.GetView(1)).RaiseSelected();
			}
			finally
			{
				RCViewController.GetInstance().ViewSelected -= handler;
			}

			Assert.Single(reported);
			Assert.Same(port.GetView(1), reported[0].View);
			Assert.Same(port.GetView(1), ((FakeView)port.GetView(0)).Highlighted);
		}

		[Fact]
		public void SpotView_CoversThePort_UntilTheSpotIsCleared()
		{
			RCMultiViewPort port = DockPort("Test.Port.Spot", typeof(PortView), "Test.Views.Port",
				Grid("Spot", 2, 2), typeof(Point));
			port.Size = new Size(200, 100);
			RCViewController ctrl = RCViewController.GetInstance();
			((Control)port.GetView(2)).Name = "third";

			Assert.Equal(-1, ctrl.SetViewPortSpot("Test.Port.Spot", "third"));
			Assert.Equal(new Rectangle(0, 0, 200, 100), ((Control)port.GetView(2)).Bounds);

			ctrl.SetViewPortSpot("Test.Port.Spot", null);
			Assert.Equal(new Rectangle(0, 50, 100, 50), ((Control)port.GetView(2)).Bounds);
		}

		[Fact]
		public void UnhandledOperations_GoToAViewOfTheTypeThatHandlesTheContent()
		{
			RCMultiViewPort port = DockPort("Test.Port.Source", typeof(SourceView), "Test.Views.Source",
				Grid("One", 1, 1), typeof(Uri));
			RCViewController.GetInstance().RegisterViewType("Test.Views.Version", typeof(VersionView),
				new Type[] { typeof(Version) }, new string[] { "Test.Devices.Version" }, true);
			SourceView source = (SourceView)port.GetView(0);

			RCOperationControlEventArgs control = new RCOperationControlEventArgs(RCOperation.Control, new Version(1, 2));
			source.Pass(control);
			DataObject data = new DataObject(new Version(3, 4));
			RCOperationDragDropEventArgs drop = new RCOperationDragDropEventArgs(RCOperation.DragDrop,
				new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None));
			source.Pass(drop);

			Assert.Empty(source.Processed);
			// The view loaned for the control operation stays on loan, so the drop is given to another.
			Assert.Equal(2, VersionView.Made.Count);
			Assert.Equal(new RCOperationEventArgs[] { control }, VersionView.Made[0].Processed.ToArray());
			Assert.Equal(new RCOperationEventArgs[] { drop }, VersionView.Made[1].Processed.ToArray());

			// Content that no view type handles: the control operation is refused as having no
			// handler, and a drag of it is not taken.
			Assert.Throws<InvalidOperationException>(() => source.Pass(new RCOperationControlEventArgs(RCOperation.Control, TimeSpan.Zero)));
			DragEventArgs enter = new DragEventArgs(new DataObject(TimeSpan.Zero), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
			source.Pass(new RCOperationDragEnterEventArgs(RCOperation.DragEnter, enter));
			Assert.Equal(DragDropEffects.None, enter.Effect);
			source.Pass(new RCOperationDragDropEventArgs(RCOperation.DragDrop, enter));
			Assert.Equal(2, VersionView.Made.Count);
		}

		[Fact]
		public void PlaybackNotifications_AreSyncedToOtherPlayers_OnlyWhenAuthorised()
		{
			RCViewController ctrl = RCViewController.GetInstance();
			RCMultiViewPort port = DockPort("Test.Port.Player", typeof(PlayerView), "Test.Views.Player",
				Grid("Pair", 2, 1), typeof(Rectangle));
			PlayerView lead = (PlayerView)port.GetView(0), other = (PlayerView)port.GetView(1);
			DateTime at = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
			try
			{
				ctrl.AuthoriseAction = delegate(string action, object target) { return false; };
				lead.Notify(new PlaybackInfoEventArgs(PlayAction.PositionAbsolute, at));
				Assert.False(other.Moved.WaitOne(500));

				ctrl.AuthoriseAction = delegate(string action, object target)
				{
					return action == "PelviVel.Views.AuthActionsSyncPlayback" && target == other;
				};
				lead.Notify(new PlaybackInfoEventArgs(PlayAction.PositionAbsolute, at));
				Assert.True(other.Moved.WaitOne(5000));
				Assert.Equal(at, other.UtcPosition);
				Assert.False(lead.Moved.WaitOne(0));
			}
			finally
			{
				ctrl.AuthoriseAction = null;
			}
		}
	}
}
