/*
 * Shows mapsets chosen from a combo in a map viewer, opens a floating video window for a device
 * when the map triggers one, and passes alarms from the shared alarm client to the viewer. The
 * client and the viewer and combo event handlers are wired in OnCreateControl, and only after
 * login. The alarm handlers are attached in the constructor, and the alarm-raised one is removed
 * in Dispose. Clicking an alarm on the map acknowledges it and then closes it, and each
 * asynchronous step finishes on the UI thread. Open video windows are kept in a list so they
 * follow the page's visibility and respond when one goes full screen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI;

using JALRINEX.DraviVexSuite.Manager.Dialogs;

namespace JALRINEX.DraviVexSuite.Manager.Views {
	public partial class MapView : BasePage {
		private const string VIEW_TYPE = "PelviVel.Views.Type.Map";

		/// <summary>
		/// Holds the open video windows, at most one per device ID as OnMapTrigger enforces; a
		/// window leaves the list when it raises Closed.
		/// </summary>
		private List<VideoForm> m_videoForms = new List<VideoForm>();
		private RCAlarmClient m_alarmClient;

		public MapView() {
			InitializeComponent();

			m_alarmClient = Program.AlarmClient;
			// The alarm client is shared program-wide, so Dispose unhooks this handler, or the
			// client's event would keep referencing the page.
			m_alarmClient.AlarmRaised += new RCAlarmClientHandler(OnAlarmRaised);
			m_mapsetViewer.MapAlarmClick += new RCMapAlarmClickHandler(OnMapAlarmClick);
		}

		public override bool CanUsePage {
			get {
				// MapClient is null before login, so the page reports it cannot be used until
				// then.
				return MapClient != null && MapClient.CanListMapsets;
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing && m_alarmClient != null) {
				m_alarmClient.AlarmRaised -= new RCAlarmClientHandler(OnAlarmRaised);
			}
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override void OnCreateControl() {
			base.OnCreateControl();
			// Nothing is wired in the designer or before login; the viewer and combo handlers are
			// attached only here.
			if (!IsInDesign && Client.IsLoggedIn) {
				m_mapsetViewer.SetClient(Client);
				m_mapsetCombo.SetClient(Client);
				m_mapsetViewer.MapTrigger += new RCMapTriggerHandler(OnMapTrigger);
				m_mapsetViewer.NoDeviceForTag += new EventHandler(OnMissingDevice);
				m_mapsetViewer.PageTitleChanged += new EventHandler(OnPageTitleChanged);
				m_mapsetCombo.MapsetCollectionUpdated += new EventHandler(OnMapsetComboCollectionUpdated);
				m_mapsetCombo.SelectedMapsetChanged += new EventHandler(OnSelectedMapsetChanged);
			}
		}

		private RCMapClient MapClient {
			get {
				if (Client != null && Client.IsLoggedIn) {
					return (RCMapClient)Client.GetServiceClient(typeof(IRCMapService));
				}
				return null;
			}
		}

		private void OnSelectedMapsetChanged(object sender, EventArgs e) {
			m_mapsetViewer.Mapset = m_mapsetCombo.SelectedMapset;
		}

		private void OnMapsetComboCollectionUpdated(object sender, EventArgs e) {
			// Example: 0 mapsets clears the viewer and hides the combo; 1 hides the combo and
			// selects index 0 if nothing is selected; 3 shows the combo.
			int count = m_mapsetCombo.Mapsets.Length;
			if (count == 0) {
				m_mapsetViewer.Mapset = null;
			}
			m_mapsetCombo.Visible = (count > 1);
			if (count > 0 && m_mapsetCombo.SelectedMapsetIndex < 0) {
				m_mapsetCombo.SelectedMapsetIndex = 0;
			}
		}

		private void OnMapTrigger(object sender, RCMapTriggerArgs e) {
			RCDevice device = e.Device;
			if (!Client.IsLoggedIn || device == null) {
				return;
			}

			// Brings an existing window for the same device ID to the front instead of opening a
			// second one.
			foreach (VideoForm form in m_videoForms) {
				if (form.DeviceID == device.DeviceID) {
					form.Show();
					form.BringToFront();
					form.Select();
					return;
				}
			}

			VideoForm newForm = new VideoForm(Client, device);
			newForm.Owner = ParentForm;
			newForm.TopMost = true;
			newForm.FullScreenChanged += OnFormFullScreenChanged;
			newForm.Closed += new EventHandler(OnFormClosed);
			newForm.Show();
			m_videoForms.Add(newForm);
		}

		private void OnAlarmRaised(object sender, RCAlarmClientArgs args) {
			m_mapsetViewer.HandleAlarm(args.Alarm);
		}

		private void OnMapAlarmClick(object sender, RCMapAlarmClickArgs e) {
			// The alarm ID is passed as async state so the acknowledge callback knows which alarm
			// to close next.
			Program.AlarmClient.BeginAckAlarm(e.AlarmID, "MapClick", OnAlarmAckComplete, e.AlarmID);
		}

		private void OnAlarmAckComplete(IAsyncResult asyncResult) {
			// Completion can arrive off the UI thread; Invoke re-runs this method on the control's
			// thread before the call is ended.
			if (InvokeRequired) {
				Invoke(new AsyncCallback(OnAlarmAckComplete), asyncResult);
				return;
			}

			Program.AlarmClient.EndAckAlarm(asyncResult);
			string alarmID = asyncResult.AsyncState as string;
			Program.AlarmClient.BeginCloseAlarm(alarmID, "MapClick", OnAlarmCloseComplete, null);
		}

		private void OnAlarmCloseComplete(IAsyncResult asyncResult) {
			if (InvokeRequired) {
				Invoke(new AsyncCallback(OnAlarmCloseComplete), asyncResult);
				return;
			}

			Program.AlarmClient.EndCloseAlarm(asyncResult);
		}

		protected override void OnVisibleChanged(EventArgs e) {
			base.OnVisibleChanged(e);
			foreach(VideoForm form in m_videoForms) {
				form.Visible = Visible;
			}
		}

		private void OnPageTitleChanged(object sender, EventArgs e) {
			// A null or empty viewer title falls back to the no-map caption.
			if(m_mapsetViewer.PageTitle == null || m_mapsetViewer.PageTitle == string.Empty) {
				m_titleLabel.Text = Properties.Resources.MapViewCaptionNoMap;
			} else {
				m_titleLabel.Text = m_mapsetViewer.PageTitle;
			}
		}

		private void OnMissingDevice(object sender, EventArgs e) {
			if (InvokeRequired) {
				// BeginInvoke queues the message box on the UI thread without blocking the thread
				// that raised the event.
				BeginInvoke(new EventHandler(OnMissingDevice), sender, e);
				return;
			}
			MessageBox.Show(ParentForm,
				Properties.Resources.MapViewMsgNoCameraRegistered,
				Properties.Resources.MapViewCaptionNoCameraRegistered,
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
		}

		private void OnFormClosed(object sender, EventArgs e) {
			m_videoForms.Remove(sender as VideoForm);
		}

		private void OnHomeClick(object sender, EventArgs e) {
			// Ignores clicks that arrive while the page is being disposed.
			if (!Disposing) {
				m_mapsetViewer.GoHome();
			}
		}

		private void OnBackClick(object sender, EventArgs e) {
			if (!Disposing) {
				m_mapsetViewer.GoBack();
			}
		}

		private void OnFormFullScreenChanged(object sender, EventArgs e) {
			VideoForm form = sender as VideoForm;
			if (form == null) {
				return;
			}
			bool fullScreen = form.FullScreen;
			// Entering full screen sets every tracked window invisible, and leaving it makes them
			// visible again.
			foreach (VideoForm other in m_videoForms) {
				other.Visible = !fullScreen;
			}
		}

		public static void Register() {
			RCViewController.GetInstance().RegisterViewType(VIEW_TYPE, typeof(MapView), true);
		}

		public override string ViewType {
			get {
				return VIEW_TYPE;
			}
		}
	}
}
