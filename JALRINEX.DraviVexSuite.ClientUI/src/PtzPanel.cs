using System;
using System.Drawing;
using System.Windows.Forms;
using JaldeMex.CCTV.UI;

namespace JALRINEX.DraviVexSuite.ClientUI
{
    /// <summary>
    /// The PTZ page of the playback toolbar: a direction and zoom pad, the preset, tour and
    /// extras strips. Everything drives the PTZ unit the viewer hands over while it is in PTZ
    /// mode; with no unit, or one that is not connected, the buttons do nothing.
    /// </summary>
    public class PtzPanel : UserControl
    {
        #region Private Fields

        // Pan and tilt (percent) sent while a direction button is held
        private const double MoveSpeed = 50;

        // Zoom sent while a zoom button is held: one mouse wheel notch, as the viewer sends
        private const double ZoomStep = 120;

        private RCPtzUnit m_ptzUnit;
        private FlowLayoutPanel m_flow;
        private TableLayoutPanel m_pad;
        private RCPtzExtrasStrip m_extras;
        private RCPtzPresetStrip m_presets;
        private RCPtzTourStrip m_tours;

        #endregion Private Fields

        #region Public Constructors

        public PtzPanel()
        {
            m_pad = new TableLayoutPanel();
            m_pad.ColumnCount = 3;
            m_pad.RowCount = 3;
            m_pad.AutoSize = true;
            AddPadButton("^", 1, 0, 0, MoveSpeed, 0);
            AddPadButton("<", 0, 1, -MoveSpeed, 0, 0);
            AddPadButton(">", 2, 1, MoveSpeed, 0, 0);
            AddPadButton("v", 1, 2, 0, -MoveSpeed, 0);
            AddPadButton("+", 0, 0, 0, 0, ZoomStep);
            AddPadButton("-", 0, 2, 0, 0, -ZoomStep);

            m_extras = new RCPtzExtrasStrip();
            m_extras.CommandItemClicked += new RCCommandItemHandler(OnCommandClicked);
            m_presets = new RCPtzPresetStrip();
            m_presets.PresetSelected += new RCCommandItemHandler(OnPresetSelected);
            m_presets.PresetSet += new RCCommandItemHandler(OnPresetSet);
            m_tours = new RCPtzTourStrip();
            m_tours.CommandItemClicked += new RCCommandItemHandler(OnCommandClicked);

            m_flow = new FlowLayoutPanel();
            m_flow.Dock = DockStyle.Fill;
            m_flow.AutoScroll = true;
            m_flow.Controls.Add(m_pad);
            foreach (ToolStrip strip in new ToolStrip[] { m_extras, m_presets, m_tours })
            {
                strip.Dock = DockStyle.None;
                strip.GripStyle = ToolStripGripStyle.Hidden;
                m_flow.Controls.Add(strip);
            }
            Controls.Add(m_flow);
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// The unit to drive; null while the viewer is not in PTZ mode.
        /// </summary>
        public RCPtzUnit PtzUnit
        {
            set { m_ptzUnit = value; }
        }

        #endregion Public Properties

        #region Private Methods

        private bool CanSendPtz
        {
            get { return m_ptzUnit != null && m_ptzUnit.IsConnected; }
        }

        private void AddPadButton(string text, int column, int row, double pan, double tilt, double zoom)
        {
            Button btn = new Button();
            btn.Text = text;
            btn.Size = new Size(24, 24);
            btn.Margin = new Padding(1);
            btn.Tag = new double[] { pan, tilt, zoom };
            btn.MouseDown += new MouseEventHandler(OnPadMouseDown);
            btn.MouseUp += new MouseEventHandler(OnPadMouseUp);
            m_pad.Controls.Add(btn, column, row);
        }

        // The unit moves while a pad button is held and stops when it is let go
        private void OnPadMouseDown(object sender, MouseEventArgs e)
        {
            double[] move = (double[])((Control)sender).Tag;
            if (CanSendPtz)
                m_ptzUnit.AsyncControlPtz(move[0], move[1], move[2]);
        }

        private void OnPadMouseUp(object sender, MouseEventArgs e)
        {
            if (CanSendPtz)
                m_ptzUnit.AsyncStopPtz();
        }

        // Extras and tours carry the unit's own command with its argument
        private void OnCommandClicked(object sender, RCCommandItemArgs args)
        {
            if (CanSendPtz)
                m_ptzUnit.AsyncGenericOp(args.Command, args.Data);
        }

        private void OnPresetSelected(object sender, RCCommandItemArgs args)
        {
            if (CanSendPtz)
                m_ptzUnit.AsyncGenericOp("PTZ_PresetSeekPreset", args.Data);
        }

        private void OnPresetSet(object sender, RCCommandItemArgs args)
        {
            if (CanSendPtz)
                m_ptzUnit.AsyncGenericOp("PTZ_PresetDefinePreset", args.Data);
        }

        #endregion Private Methods
    }
}
