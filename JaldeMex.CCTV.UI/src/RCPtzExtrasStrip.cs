/*
 * Builds a strip of PTZ command buttons. Each button gets a command string and a grid row and
 * column, then goes to the inherited Insert of RCCommandItemToolStrip. LayoutItems clears the
 * strip and builds one of four arrangements from the layout number: a full grid (0), momentary
 * buttons only (2), three toggles (3), or a tall layout with an optional title for every other
 * value. The designer properties only store fields. Bitmaps and flags are read when LayoutItems
 * runs, so a change made after construction shows only after LayoutItems is called again.
 */
using System.Windows.Forms;

using System.Drawing;
using Galvoza.NetMedEx.Utility;
using System.ComponentModel.Design;
using System.ComponentModel;
using JaldeMex.CCTV.UI.Properties;

namespace JaldeMex.CCTV.UI {
  public class RCPtzExtrasStrip : RCCommandItemToolStrip {

    /// <summary>
    /// Read only by the fallback branch of LayoutItems, where true adds a title label on row 0
    /// above the controls.
    /// </summary>
    private bool m_fShowTitle = false;
    /// <summary>
    /// Selects the arrangement built by LayoutItems: 0, 2 and 3 have their own branches, and every
    /// other value, 1 or negative included, falls to the last branch.
    /// </summary>
    private int m_nLayoutNo = 0;

    /// <summary>
    /// Default images from the project resources. Each is read only when LayoutItems creates a
    /// button, so replacing one through its property does not change a button already on the strip.
    /// </summary>
    private Bitmap m_bmpArrowUp = Resources.ptz_up;
    private Bitmap m_bmpArrowDown = Resources.ptz_down;
    private Bitmap m_bmpArrowLeft = Resources.ptz_left;
    private Bitmap m_bmpArrowRight = Resources.ptz_right;

    private Bitmap m_bmpFocusIn = Resources.ptz_focus_near;
    private Bitmap m_bmpFocusOut = Resources.ptz_focus_far;
    private Bitmap m_bmpSelect = Resources.ptz_fire;
    private Bitmap m_bmpZoomIn = Resources.tv_plus;
    private Bitmap m_bmpZoomOut = Resources.tv_minus;
    /// <summary>
    /// Used only by layout 2, for the display-menu button in the centre of its arrow pad.
    /// </summary>
    private Bitmap m_bmpMenu = Resources.tv_plus;

    /// <summary>
    /// Wherever these three images appear, the button is registered with an on and an off command.
    /// </summary>
    private Bitmap m_bmpWiper = Resources.ptz_wiper;
    private Bitmap m_bmpLight = Resources.lightbulb_off;
    private Bitmap m_bmpIR = Resources.ptz_infrared;

    private Bitmap m_bmpIrisOpen = Resources.ptz_iris_open;
    private Bitmap m_bmpIrisClose = Resources.ptz_iris_close;

    /// <summary>
    /// Appear only in layout 0, on the row-0 buttons in columns 4 and 5.
    /// </summary>
    private Bitmap m_bmpAutoIris = Resources.ptz_iris_auto;
    private Bitmap m_bmpAutoPan = Resources.ptz_pan_auto;


    /// <summary>
    /// No default; while null, layout 0 keeps the normal background of its menu text button.
    /// </summary>
    private Bitmap m_bmpMenuBackground;

    /// <summary>
    /// Checked by Dispose, which disposes it only when it is not null.
    /// </summary>
    private IContainer components;


    /// <summary>
    /// Runs LayoutItems once with the field defaults, which gives layout 0 without a title.
    /// </summary>
    public RCPtzExtrasStrip() {
      InitializeComponent();
      LayoutItems();
    }

    /// <summary>
    /// Adds one push button: wraps it in RCCommandItemArgs with the given cell and command, inserts
    /// it, then attaches the tooltip. Column span is left at its default, and layout 2 discards the
    /// returned args.
    /// </summary>
    private RCCommandItemArgs MenuButton(Bitmap bitmap, int row, int column, string command, string toolTip) {
      ToolStripButton btn = new ToolStripButton(bitmap);
      RCCommandItemArgs args = new RCCommandItemArgs(btn);
      args.Row = row;
      args.Column = column;
      args.Command = command;
      Insert(args);

      SetToolTip(btn, toolTip);
      return args;
    }

    /// <summary>
    /// Same steps as MenuButton, but the button starts with commandOn as its command and is then
    /// passed to SetCheckedItemCommands with both the on and off commands and false.
    /// </summary>
    private RCCommandItemArgs ToggleButton(Bitmap bitmapOn, int row, int column, string commandOn, string commandOff, string toolTip) {
      ToolStripButton btn = new ToolStripButton(bitmapOn);
      RCCommandItemArgs args = new RCCommandItemArgs(btn);
      args.Row = row;
      args.Column = column;
      args.Command = commandOn;
      Insert(args);

      SetToolTip(btn, toolTip);

      SetCheckedItemCommands(btn, commandOn, commandOff, false);
      return args;
    }


    public void LayoutItems() {
      // Clearing first means a repeat call after a property change replaces the previous
      // arrangement instead of adding to it.
      Items.Clear();

      // Layout 0 is a six-column grid over rows 0 to 3. The menu text button covers columns 0 to 2
      // of row 0, and the arrow pad sits under it with select at row 2, column 1. Wiper, light and
      // infrared go down column 3 in rows 1 to 3. Focus, iris and zoom pairs fill columns 4 and 5
      // of rows 1 to 3, under the auto-pan and auto-iris buttons.
      if (m_nLayoutNo == 0) {
        // Built inline with the same steps as ToggleButton; its command starts as the On command.
        ToolStripButton btn = new ToolStripButton(m_bmpAutoPan);
        RCCommandItemArgs args = new RCCommandItemArgs(btn);
        args.Row = 0;
        args.Column = 4;
        args.Command = "PTZ_AutoPanOn";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasAutoPanTooltip);
        SetCheckedItemCommands(btn, "PTZ_AutoPanOn", "PTZ_AutoPanOff", false);


        btn = new ToolStripButton(m_bmpAutoIris);
        args = new RCCommandItemArgs(btn);
        args.Row = 0;
        args.Column = 5;
        args.Command = "PTZ_AutoIrisOn";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasAutoIrisTooltip);
        SetCheckedItemCommands(btn, "PTZ_AutoIrisOn", "PTZ_AutoIrisOff", false);




        // A text button rather than an image. It spans three columns, so it covers the whole width
        // of the arrow pad below.
        btn = new ToolStripButton(Properties.Resources.ExtrasMenuShowLabel);
        // The background image is set only when one was supplied; the white text colour is set
        // either way.
        if (MenuBackground != null) btn.BackgroundImage = MenuBackground;
        btn.ForeColor = Color.White;
        args = new RCCommandItemArgs(btn);
        args.Row = 0;
        args.Column = 0;
        args.ColumnSpan = 3;
        args.Command = "PTZ_MenuDisplayMenu";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasMenuShowTooltip);


        btn = new ToolStripButton(m_bmpFocusIn);
        args = new RCCommandItemArgs(btn);
        args.Row = 1;
        args.Column = 4;
        args.Command = "PTZ_FocusNear";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasFocusNearTooltip);




        btn = new ToolStripButton(m_bmpArrowUp);
        args = new RCCommandItemArgs(btn);
        args.Row = 1;
        args.Column = 1;
        args.Command = "PTZ_MenuMoveUp";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasMenuUpTooltip);



        btn = new ToolStripButton(m_bmpFocusOut);
        args = new RCCommandItemArgs(btn);
        args.Row = 1;
        args.Column = 5;
        args.Command = "PTZ_FocusFar";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasFocusFarTooltip);


        btn = new ToolStripButton(m_bmpArrowLeft);
        args = new RCCommandItemArgs(btn);
        args.Row = 2;
        args.Column = 0;
        args.Command = "PTZ_MenuMoveLeft";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasMenuLeftTooltip);




        btn = new ToolStripButton(m_bmpSelect);
        args = new RCCommandItemArgs(btn);
        args.Row = 2;
        args.Column = 1;
        args.Command = "PTZ_MenuSelectItem";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasMenuSelectTooltip);



        btn = new ToolStripButton(m_bmpArrowRight);
        args = new RCCommandItemArgs(btn);
        args.Row = 2;
        args.Column = 2;
        args.Command = "PTZ_MenuMoveRight";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasMenuRightTooltip);


        btn = new ToolStripButton(m_bmpZoomIn);
        args = new RCCommandItemArgs(btn);
        args.Row = 3;
        args.Column = 4;
        args.Command = "ZoomIn";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasZoomInToolTip);


        btn = new ToolStripButton(m_bmpArrowDown);
        args = new RCCommandItemArgs(btn);
        args.Row = 3;
        args.Column = 1;
        args.Command = "PTZ_MenuMoveDown";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasMenuDownTooltip);



        btn = new ToolStripButton(m_bmpZoomOut);
        args = new RCCommandItemArgs(btn);
        args.Row = 3;
        args.Column = 5;
        args.Command = "ZoomOut";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasZoomOutToolTip);


        btn = new ToolStripButton(m_bmpIrisOpen);
        args = new RCCommandItemArgs(btn);
        args.Row = 2;
        args.Column = 4;
        args.Command = "PTZ_IrisOpen";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasIrisOpen);





        btn = new ToolStripButton(m_bmpIrisClose);
        args = new RCCommandItemArgs(btn);
        args.Row = 2;
        args.Column = 5;
        args.Command = "PTZ_IrisClose";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasIrisClose);


        // Begins the column-3 group that sits between the arrow pad and the focus, iris and zoom
        // pairs.
        btn = new ToolStripButton(m_bmpWiper);
        args = new RCCommandItemArgs(btn);
        args.Row = 1;
        args.Column = 3;
        args.Command = "PTZ_WiperOn";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasWiperTooltip);
        SetCheckedItemCommands(btn, "PTZ_WiperOn", "PTZ_WiperOff", false);



        btn = new ToolStripButton(m_bmpLight);
        args = new RCCommandItemArgs(btn);
        args.Row = 2;
        args.Column = 3;
        args.Command = "PTZ_LightOn";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasLightTooltip);
        SetCheckedItemCommands(btn, "PTZ_LightOn", "PTZ_LightOff", false);




        btn = new ToolStripButton(m_bmpIR);
        args = new RCCommandItemArgs(btn);
        args.Row = 3;
        args.Column = 3;
        args.Command = "PTZ_InfraRedOn";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasInfraRedTooltip);
        SetCheckedItemCommands(btn, "PTZ_InfraRedOn", "PTZ_InfraRedOff", false);
      }

      else if (m_nLayoutNo == 2) {
        // Layout 2 has only momentary buttons, with no on/off pairs and no auto buttons. The arrow
        // pad covers columns 0 to 2 of rows 1 to 3, with the display-menu image button in the
        // centre cell (row 2, column 1), and select goes to row 1, column 3. Zoom fills column 4,
        // focus column 5 and iris column 6, all in rows 2 and 3, which leaves column 3 of those
        // rows empty.
        MenuButton(m_bmpMenu, 2, 1, "PTZ_MenuDisplayMenu",
          Properties.Resources.ExtrasMenuShowTooltip);


        MenuButton(m_bmpFocusIn, 2, 5, "PTZ_FocusNear",
          Properties.Resources.ExtrasFocusNearTooltip);

        MenuButton(m_bmpArrowUp, 1, 1, "PTZ_MenuMoveUp",
          Properties.Resources.ExtrasMenuUpTooltip);


        MenuButton(m_bmpFocusOut, 3, 5, "PTZ_FocusFar",
          Properties.Resources.ExtrasFocusFarTooltip);


        MenuButton(m_bmpArrowLeft, 2, 0, "PTZ_MenuMoveLeft",
          Properties.Resources.ExtrasMenuLeftTooltip);


        MenuButton(m_bmpSelect, 1, 3, "PTZ_MenuSelectItem",
          Properties.Resources.ExtrasMenuSelectTooltip);


        MenuButton(m_bmpArrowRight, 2, 2, "PTZ_MenuMoveRight",
          Properties.Resources.ExtrasMenuRightTooltip);


        MenuButton(m_bmpZoomIn, 2, 4, "ZoomIn",
          Properties.Resources.ExtrasZoomInToolTip);


        MenuButton(m_bmpArrowDown, 3, 1, "PTZ_MenuMoveDown",
          Properties.Resources.ExtrasMenuDownTooltip);


        MenuButton(m_bmpZoomOut, 3, 4, "ZoomOut",
          Properties.Resources.ExtrasZoomOutToolTip);


        // In column 6 the open button is on row 3 and close on row 2, the reverse of the zoom and
        // focus columns, where the first command of each pair is on row 2.
        MenuButton(m_bmpIrisOpen, 3, 6, "PTZ_IrisOpen",
          Properties.Resources.ExtrasIrisOpen);

        MenuButton(m_bmpIrisClose, 2, 6, "PTZ_IrisClose",
          Properties.Resources.ExtrasIrisClose);

      }
      else if (m_nLayoutNo == 3) {
        // Layout 3 holds just three buttons: wiper at row 1, column 0, and light and infrared on
        // row 0 in columns 1 and 2, so cell (0,0) stays empty.
        ToggleButton(m_bmpWiper, 1, 0, "PTZ_WiperOn", "PTZ_WiperOff",
          Properties.Resources.ExtrasWiperTooltip);


        ToggleButton(m_bmpLight, 0, 1, "PTZ_LightOn", "PTZ_LightOff",
          Properties.Resources.ExtrasLightTooltip);


        ToggleButton(m_bmpIR, 0, 2, "PTZ_InfraRedOn", "PTZ_InfraRedOff",
          Properties.Resources.ExtrasInfraRedTooltip);
      }

      else {
        // Fallback layout, used for 1 and every value not matched above. The rows below are placed
        // the same with or without the title, so without it row 0 is simply empty.
        if (m_fShowTitle) {
          ToolStripLabel lbl = new ToolStripLabel(Properties.Resources.ExtrasTopLabel);
          lbl.ToolTipText = null;
          lbl.ForeColor = Color.White;
          lbl.BackColor = Color.Green;
          Insert(0, 0, 2, 1, lbl, null, null);
        }

        // ROW 1
        ToolStripButton btn = new ToolStripButton(m_bmpFocusIn);
        // Focus near and far take columns 0 and 1; the menu text button spans columns 3 and 4 of
        // the same row, so column 2 is empty.
        RCCommandItemArgs args = new RCCommandItemArgs(btn);
        args.Row = 1;
        args.Column = 0;
        args.Command = "PTZ_FocusNear";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasFocusNearTooltip);


        btn = new ToolStripButton(m_bmpFocusOut);
        args = new RCCommandItemArgs(btn);
        args.Row = 1;
        args.Column = 1;
        args.Command = "PTZ_FocusFar";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasFocusFarTooltip);


        // The same text button as in layout 0, but without MenuBackground or white text, and
        // spanning two columns instead of three.
        btn = new ToolStripButton(Properties.Resources.ExtrasMenuShowLabel);
        args = new RCCommandItemArgs(btn);
        args.Row = 1;
        args.Column = 3;
        args.ColumnSpan = 2;
        args.Command = "PTZ_MenuDisplayMenu";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasMenuShowTooltip);


        // ROW 2
        btn = new ToolStripButton(m_bmpArrowUp);
        // The arrow pad here is centred on column 2 over rows 2 to 4, with select at row 3, column
        // 2.
        args = new RCCommandItemArgs(btn);
        args.Row = 2;
        args.Column = 2;
        args.Command = "PTZ_MenuMoveUp";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasMenuUpTooltip);


        // ROW 3
        btn = new ToolStripButton(m_bmpArrowLeft);
        args = new RCCommandItemArgs(btn);
        args.Row = 3;
        args.Column = 1;
        args.Command = "PTZ_MenuMoveLeft";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasMenuLeftTooltip);


        btn = new ToolStripButton(m_bmpSelect);
        args = new RCCommandItemArgs(btn);
        args.Row = 3;
        args.Column = 2;
        args.Command = "PTZ_MenuSelectItem";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasMenuSelectTooltip);


        btn = new ToolStripButton(m_bmpArrowRight);
        args = new RCCommandItemArgs(btn);
        args.Row = 3;
        args.Column = 3;
        args.Command = "PTZ_MenuMoveRight";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasMenuRightTooltip);


        // ROW 4
        btn = new ToolStripButton(m_bmpArrowDown);
        args = new RCCommandItemArgs(btn);
        args.Row = 4;
        args.Column = 2;
        args.Command = "PTZ_MenuMoveDown";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasMenuDownTooltip);


        // ROW 6
        btn = new ToolStripButton(m_bmpWiper);
        // Row 5 gets no items. The three on/off buttons sit on row 6 at columns 0, 2 and 4, and
        // this layout has no zoom, iris or auto buttons.
        args = new RCCommandItemArgs(btn);
        args.Row = 6;
        args.Column = 0;
        args.Command = "PTZ_WiperOn";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasWiperTooltip);
        SetCheckedItemCommands(btn, "PTZ_WiperOn", "PTZ_WiperOff", false);


        btn = new ToolStripButton(m_bmpLight);
        args = new RCCommandItemArgs(btn);
        args.Row = 6;
        args.Column = 2;
        args.Command = "PTZ_LightOn";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasLightTooltip);
        SetCheckedItemCommands(btn, "PTZ_LightOn", "PTZ_LightOff", false);


        btn = new ToolStripButton(m_bmpIR);
        args = new RCCommandItemArgs(btn);
        args.Row = 6;
        args.Column = 4;
        args.Command = "PTZ_InfraRedOn";
        Insert(args);
        SetToolTip(btn, Properties.Resources.ExtrasInfraRedTooltip);
        SetCheckedItemCommands(btn, "PTZ_InfraRedOn", "PTZ_InfraRedOff", false);
      }

      // Reached after every branch, once the new items have been inserted.
      this.ResumeLayout();
    }

    /// <summary>
    /// Disposes the container only on an explicit dispose with a container present; the finally
    /// block makes base.Dispose run even if that throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        if (disposing && (components != null)) {
          components.Dispose();
        }
      } finally {
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// The setter does not rebuild the strip; the new value counts from the next LayoutItems call.
    /// </summary>
    [Category("Behavior")]
    [Browsable(true)]
    [DefaultValue(false)]
    public bool ShowTitle {
      get { return m_fShowTitle; }
      set { m_fShowTitle = value; }
    }

    /// <summary>
    /// Storing a number does not rebuild the strip. Call LayoutItems afterwards to switch to the
    /// new arrangement.
    /// </summary>
    [Category("Appearance")]
    [Browsable(true)]
    [DefaultValue(0)]
    public int LayoutNumber {
      get { return m_nLayoutNo; }
      set { m_nLayoutNo = value; }
    }

    /// <summary>
    /// Each image property stores the bitmap, null included, without touching existing buttons. The
    /// image appears after the next LayoutItems call, and only in layouts that use it.
    /// </summary>
    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap ArrowUpImg {
      get { return m_bmpArrowUp; }
      set { m_bmpArrowUp = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap ArrowDownImg {
      get { return m_bmpArrowDown; }
      set { m_bmpArrowDown = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap ArrowLeftImg {
      get { return m_bmpArrowLeft; }
      set { m_bmpArrowLeft = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap ArrowRightImg {
      get { return m_bmpArrowRight; }
      set { m_bmpArrowRight = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap FocusNearImg {
      get { return m_bmpFocusIn; }
      set { m_bmpFocusIn = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap FocusFarImg {
      get { return m_bmpFocusOut; }
      set { m_bmpFocusOut = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap SelectImg {
      get { return m_bmpSelect; }
      set { m_bmpSelect = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap ZoomInImg {
      get { return m_bmpZoomIn; }
      set { m_bmpZoomIn = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap ZoomOutImg {
      get { return m_bmpZoomOut; }
      set { m_bmpZoomOut = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap WiperImg {
      get { return m_bmpWiper; }
      set { m_bmpWiper = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap LightBulbImg {
      get { return m_bmpLight; }
      set { m_bmpLight = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap InfraredImg {
      get { return m_bmpIR; }
      set { m_bmpIR = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap AutoIrisImg {
      get { return m_bmpAutoIris; }
      set { m_bmpAutoIris = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap AutoPanImg {
      get { return m_bmpAutoPan; }
      set { m_bmpAutoPan = value; }
    }

    /// <summary>
    /// Read only by layout 2; layout 0 and the fallback use a text button for the same command.
    /// </summary>
    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap MenuImg {
      get { return m_bmpMenu; }
      set { m_bmpMenu = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap IrisOpenImg {
      get { return m_bmpIrisOpen; }
      set { m_bmpIrisOpen = value; }
    }

    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap IrisClosedImg {
      get { return m_bmpIrisClose; }
      set { m_bmpIrisClose = value; }
    }

    /// <summary>
    /// Applied only in layout 0, as the background of the menu text button; unlike the other images
    /// it starts as null.
    /// </summary>
    [Category("Appearance")]
    [Browsable(true)]
    public Bitmap MenuBackground {
      get { return m_bmpMenuBackground; }
      set { m_bmpMenuBackground = value;}
    }

    /// <summary>
    /// Only suspends and resumes layout without performing it; nothing is created here, so
    /// components stays null.
    /// </summary>
    private void InitializeComponent() {
      this.SuspendLayout();
      this.ResumeLayout(false);
    }
  }
}
