using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JaldeMex.CCTV.UI.Properties;

namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// RCPtzTourStrip is a clickable grid of MemeX tours.
	///
	/// Each tour button will start playing the tour if stopped, or
	/// stop playing if playing.  Holding the mouse button over a tour button
	/// for more than 2 seconds will cause the tour recording process.
	/// Starting a new tour will cause a previously unstopped tour to stop.
	/// 
	/// </summary>
	public class RCPtzTourStrip : RCCommandItemToolStrip
	{
		/// <summary>
		/// Two columns by default; together with DefTourCount this gives a grid of two tour rows
		/// under the label row.
		/// </summary>
		private const int DefColumnCount = 2;
		private const int DefTourCount = 4;

		/// <summary>
		/// Member containers
		/// </summary>
		#region Member containers
		private System.ComponentModel.IContainer components;
		private Color m_foreColor = Color.White;
		private Color m_activeColor = Color.LightGreen;
		private Color m_setColor = Color.Green;
		private Color m_unsetColor = Color.DimGray;
		private Color m_recordColor = Color.Red;
		private Timer m_timer;
		private RCCommandItemArgs m_itemForRecord;
		private int m_numTours;
		private int m_lastTourDone = -1;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			m_timer = new Timer(components);
			this.SuspendLayout();
			// 
			// m_timer
			// 
			m_timer.Interval = 2000; // 2 seconds
			m_timer.Tick += new EventHandler(OnTimerTick);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Construction
		/// </summary>
		public RCPtzTourStrip()
		{
			InitializeComponent();
			// Goes through the TourCount setter so the row count and the buttons are built here,
			// after the timer exists.
			TourCount = DefTourCount;
		}
		
		/// <summary>
		/// Setting up, utility stuff.
		/// </summary>
		#region Setting Up

		#region Property access
		/// <summary>
		/// Make the number always 0.
		/// 
		/// </summary>
		[Browsable(true), Category("Appearance")]
		public int MinTour
		{
			get { return 0; }
		}

		/// <summary>
		/// Number of columns in the grid.
		/// </summary>
		/// <exception cref="System.ArgumentOutOfRangeException">Thrown from base class when columnCount is less than 0.</exception>
		[DefaultValue(DefColumnCount)]
		[Category("Appearance")]
		[Browsable(true)]
		public new int ColumnCount
		{
			get
			{
				return base.ColumnCount;
			}
			set
			{
				// Writing base.ColumnCount alone would leave the buttons in their old cells, so
				// the setter re-runs TourCount.
				base.ColumnCount = value;
				// lay out the tours again for the new column count
				TourCount = m_numTours;
			}
		}

		/// <summary>
		/// Number of tours in the grid.
		/// </summary>
		[DefaultValue(DefTourCount)]
		[Category("Appearance")]
		[Browsable(true)]
		public int TourCount
		{
			get
			{
				return m_numTours;
			}
			set
			{
				m_numTours = value;
				// Guards the division below: a column count of zero would make the row count
				// infinite.
				if (ColumnCount <= 0)
				{
					base.ColumnCount = DefColumnCount;
				}
				// adjust rows to be right value
				int newRows = (int)Math.Ceiling(m_numTours / (double)ColumnCount);
				newRows += 1; // top label adds a row
				RowCount = newRows;	// this will layout items
				LayoutItems();
			}
		}
		#endregion

		/// <summary>
		/// Set up the grid
		/// </summary>
		private void LayoutItems()
		{
			this.SuspendLayout();
			// Every button is rebuilt in the unset state, so any recorded or playing state shown
			// before is lost and must be set again through SetTour.
			Items.Clear();
			ToolStripLabel label = new ToolStripLabel();
			label.DisplayStyle = ToolStripItemDisplayStyle.Text;
			label.Text = Properties.Resources.TourTopLabel;
			SetToolTip(label, null);
			label.Size = new System.Drawing.Size(30, 30);
			label.ForeColor = m_foreColor;
			label.BackColor = m_setColor;
			// The label spans all columns of row 0, so tours begin at row 1.
			Insert(0, 0, ColumnCount, 1, label, null, null);
			// now set the other rows starting at row 1 up to RowCount
			for (int row = 1; row < RowCount; ++row)
			{
				for (int col = 0; col < ColumnCount; ++col)
				{
					// Example: in 2 columns, row 2 col 1 gives 1 + (2 - 1) * 2 = tour 3. The last
					// row may have empty cells.
					int tourNum = col + (row - 1) * ColumnCount + this.MinTour;
					if (IsValidTour(tourNum))
					{
						ToolStripButton b = new ToolStripButton();
						b.DisplayStyle = ToolStripItemDisplayStyle.Text;
						// The text shown is one-based: tour 0 is shown as "1".
						int disp = tourNum + (1 - MinTour);
						b.Text = disp.ToString();
						b.Name = "Tour" + disp;
						b.Size = new System.Drawing.Size(30, 30);
						b.ForeColor = m_foreColor;
						b.BackColor = m_unsetColor;
						b.Checked = false;
						// Each new button starts with the start-recording command, matching the
						// unset color and tooltip set here.
						Insert(col, row, b, "PTZ_MimicStartRecording", tourNum);
						SetToolTip(b, Resources.TourNotSet);
					}
				}
			}
			this.ResumeLayout();
		}
		#endregion

		/// <summary>
		/// Change the state of a tour button based on external stimulus.
		/// 
		/// </summary>
		/// <param name="tourNum">strip tour number</param>
		/// <param name="command">Next command of the tour button</param>
		#region SetButtonState
		private void SetButtonState(int tourNum, string command)
		{
			// A tour outside the strip returns null and is ignored.
			ToolStripButton button = GetTourButton(tourNum);
			if (button == null) return;
			// The command passed in is the one the button will run next, so the color shows the
			// state the tour is now in. For example, "PTZ_MimicStopPlayback" means the tour is
			// playing.
			switch (command)
			{
				case "PTZ_MimicStartRecording":
					SetToolTip(button, Resources.TourNotSet);
					button.BackColor = m_unsetColor;
					break;
				case "PTZ_MimicStopRecording":
					SetToolTip(button, Resources.TourRecording);
					button.BackColor = m_recordColor;
					break;
				case "PTZ_MimicStartPlayback":
					SetToolTip(button, Resources.TourRecorded);
					button.BackColor = m_setColor;
					break;
				case "PTZ_MimicStopPlayback":
					SetToolTip(button, Resources.TourPlaying);
					button.BackColor = m_activeColor;
					break;
				default:
					break;
			}
			button.Invalidate();
			// Storing the command is what makes the next click toggle the tour.
			SetCommandArgs(button, command, tourNum);
		}
		#endregion

		/// <summary>
		/// Execute a recording of a tour when timer expires
		/// from MouseDown event.
		//// </summary>
		#region Timer Event
		private void OnTimerTick(object sender, EventArgs e)
		{
			// Stop first, so a long press records once rather than every 2 seconds.
			m_timer.Stop();
			if (m_itemForRecord != null)
			{
				switch (m_itemForRecord.Command)
				{
					case "PTZ_MimicStartRecording":
					case "PTZ_MimicStopRecording":
						DoCommand(m_itemForRecord);
						break;
					default:
						// watch out for a play command
						if (("PTZ_MimicStartPlayback" == m_itemForRecord.Command)
							|| ("PTZ_MimicStopPlayback" == m_itemForRecord.Command))
						{
							// do a record command, that is the same tour, but "Start recording".
							m_itemForRecord.Command = "PTZ_MimicStartRecording";
							DoCommand(m_itemForRecord);
						}
						break;
				}
				// Cleared so that the mouse-up after a long press does not act on this item again.
				m_itemForRecord = null;
			}
		}
		#endregion

		/// <summary>
		/// Run a command with its argument
		/// Fire a command event for a tour Play or Stop command, or
		/// process the command internally for a tour record command.
		/// </summary>
		/// <param name="args">Argument to command.  Includes tour number.</param>
		#region Command Processing
		protected void DoCommand(RCCommandItemArgs args)
		{
			int tourNum = (int)args.Data;
			// first stop previous tour if the record tour data is properly set
			if (m_lastTourDone >= 0 && m_lastTourDone != tourNum)
			{
				RCCommandItemArgs lastArgs = GetTourButtonArgs(m_lastTourDone);
				m_lastTourDone = tourNum;
				// lastArgs cannot be null here, because m_lastTourDone only ever holds a tour that
				// had a button.
				switch (lastArgs.Command)
				{
					case "PTZ_MimicStopRecording":
					case "PTZ_MimicStopPlayback":
						DoCommand(lastArgs);
						break;
					default:
						break;
				}
			}

			// send the command out to the caller, notifying that something was done
			FireCommandItemClicked(args);

			// now respond appropriately with new display state
			switch (args.Command)
			{
				case "PTZ_MimicStartPlayback":
					SetButtonState(tourNum, "PTZ_MimicStopPlayback");
					break;
				case "PTZ_MimicStartRecording":
					SetButtonState(tourNum, "PTZ_MimicStopRecording");
					break;
				case "PTZ_MimicStopPlayback":
					SetButtonState(tourNum, "PTZ_MimicStartPlayback");
					break;
				case "PTZ_MimicStopRecording":
					SetButtonState(tourNum, "PTZ_MimicStartPlayback");
					break;
				default:
					break;
			}
			// save as valid last tour played or recorded
			m_lastTourDone = tourNum;
		}
		#endregion
		
		/// <summary>
		/// Override the command processing in the parent so that we
		/// can handle the actual processing here.
		/// 
		/// Play and stop commands are run here; record commands are left to the timer.
		/// </summary>
		/// <param name="args">Object with argument data for the command.</param>
		#region OnCommandItemClicked Override
		protected override void OnCommandItemClicked(RCCommandItemArgs args)
		{
			int tourNum = (int)args.Data;
			switch (args.Command)
			{
				// Record commands are not run on click. A short click on an unset tour therefore
				// does nothing; only the 2-second timer records.
				case "PTZ_MimicStartRecording":
				case "PTZ_MimicStopRecording":
					return;
				case "PTZ_MimicStartPlayback":
				case "PTZ_MimicStopPlayback":
					DoCommand(args);
					break;
				default:
					break;
			}
		}
		#endregion

		#region Mouse state for recording

		/// <summary>
		/// Record the "record tour" command so that after 2 secs it will record.
		/// 
		/// </summary>
		/// <param name="args">Object that has the command info.</param>
		protected override void OnCommandItemMouseDown(RCCommandItemArgs args)
		{
			// Only the first press is tracked until it is released or the timer fires.
			if (m_itemForRecord == null)
			{
				m_itemForRecord = args;
				m_timer.Start();
			}
			base.OnCommandItemMouseDown(args);
		}

		/// <summary>
		/// Lift up the mouse button. The command will be processed in the other logic
		/// in this class.  Clear to null the item that will be processed on timeout.
		/// 
		/// </summary>
		/// <param name="args">Object that has the command info.</param>
		protected override void OnCommandItemMouseUp(RCCommandItemArgs args)
		{
			// Releasing before 2 seconds cancels the pending recording.
			m_itemForRecord = null;
			m_timer.Stop();
			base.OnCommandItemMouseUp(args);
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					if (components != null)
					{
						components.Dispose();
					}
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		} 

		/// <summary>
		/// Check whether the tour number is within the strip's range
		/// </summary>
		/// <param name="tourNum">Tour number</param>
		/// <returns>true if the strip holds that tour</returns>
		#region GetTourButton
		protected bool IsValidTour(int tourNum)
		{
			// Valid tours run from MinTour up to, but not including, MinTour + TourCount.
			return (tourNum >= MinTour) && (tourNum < MinTour + TourCount);
		}

		/// <summary>
		/// Utility to get a button clicked with the tour number
		/// </summary>
		/// <param name="tourNum">Tour number</param>
		/// <returns>Object from the strip panel</returns>
		protected ToolStripButton GetTourButton(int tourNum)
		{
			if (!IsValidTour(tourNum))
				return null;
			// This inverts the layout formula in LayoutItems. The +1 skips the label row.
			int col = (tourNum - MinTour) % ColumnCount;
			int row = (tourNum - MinTour) / ColumnCount+1;
			return GetItemInCell(col, row) as ToolStripButton;
		}

		private RCCommandItemArgs GetTourButtonArgs(int tourNum)
		{
			ToolStripButton btn = GetTourButton(tourNum);
			if (btn == null)
				return null;
			RCCommandItemArgs args = GetCommandArgs(btn);
			return args;
		}
		#endregion

		/// <summary>
		/// Show a tour as recorded or not yet set.
		/// </summary>
		/// <param name="tourNum">Tour number</param>
		/// <param name="isRecorded">true if the tour has been recorded</param>
		public void SetTour(int tourNum, bool isRecorded)
		{
			// isRecorded maps to the start-playback command (recorded) or the start-recording
			// command (not set).
			if (!IsValidTour(tourNum))
				return;
			if (isRecorded)
				SetButtonState(tourNum, "PTZ_MimicStartPlayback");
			else
				SetButtonState(tourNum, "PTZ_MimicStartRecording");
		}
	}
}
