using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Lists the events a device can raise, one check box each (the control's own children), and
	/// reports which of them are checked.
	/// </summary>
	public class RCDeviceEventPicker : FlowLayoutPanel
	{
		private const string CheckedChangesEvent = "CheckedChangesEvent";

		public RCDeviceEventPicker()
		{
			FlowDirection = FlowDirection.TopDown;
			WrapContents = false;
			AutoScroll = true;
		}

		/// <summary>
		/// Shows one check box per event type, checked when the type is in checkedEvents.
		/// </summary>
		public void SetEvents(string[] events, string[] checkedEvents)
		{
			List<string> check = new List<string>(checkedEvents ?? new string[0]);
			SuspendLayout();
			Controls.Clear();
			foreach (string eventType in events ?? new string[0])
			{
				CheckBox box = new CheckBox();
				box.AutoSize = true;
				box.Name = eventType;
				box.Tag = eventType;
				box.Text = RCConstLookup.GetLocalized(eventType);
				box.Checked = check.Contains(eventType);
				box.CheckedChanged += new EventHandler(OnBoxCheckedChanged);
				Controls.Add(box);
			}
			ResumeLayout();
		}

		/// <summary>
		/// The event types whose boxes are checked, in display order.
		/// </summary>
		public string[] CheckedEvents
		{
			get
			{
				List<string> events = new List<string>();
				foreach (Control control in Controls)
				{
					CheckBox box = control as CheckBox;
					if (box != null && box.Checked)
						events.Add((string)box.Tag);
				}
				return events.ToArray();
			}
		}

		/// <summary>
		/// Occurs when a box is checked or unchecked.
		/// </summary>
		public event EventHandler OnCheckedChanges
		{
			add { Events.AddHandler(CheckedChangesEvent, value); }
			remove { Events.RemoveHandler(CheckedChangesEvent, value); }
		}

		private void OnBoxCheckedChanged(object sender, EventArgs e)
		{
			EventHandler handler = Events[CheckedChangesEvent] as EventHandler;
			if (handler != null)
				handler(this, e);
		}
	}
}
