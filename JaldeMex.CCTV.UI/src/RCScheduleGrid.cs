/*
 * Presents an editable weekly or single-day grid of hour columns by day rows, built from
 * button-style checkboxes in a TableLayoutPanel, with optional header labels, an all-day checkbox
 * column and a same-time-each-day checkbox row. The Row and Column properties turn the option
 * flags into table indices, and DrawTable rebuilds every child control from them. Clicks toggle
 * cells by hand because AutoCheck is off. The CheckedChanged handler keeps per-row and per-column
 * counts that set the tri-state select-all boxes, and m_ignoreCheckChange stops those boxes from
 * feeding back. GetPeriods turns runs of checked cells into RCSchedule.Period values using each
 * cell's Tag, and ApplyPeriods maps periods back onto the cells.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using JaldeMex.CCTV;
using System.Globalization;
using JaldeMex.CCTV.UI.Properties;

namespace JaldeMex.CCTV.UI
{
    public partial class RCScheduleGrid : RCAsyncControl
    {
        /// <summary>
        /// Builds the hour-only label format from the culture's short time pattern, then turns on
        /// double-buffered user painting.
        /// </summary>
        public RCScheduleGrid()
        {
            InitializeComponent();

            try
            {
                m_strTimeFormat = DateTimeFormatInfo.CurrentInfo.ShortTimePattern;
            }
            catch (Exception ex)
            {
                LOG.ERROR(true, "Problem getting ShortTimePattern format! : ", ex.ToString());
            }

            // The value stays null only if reading the pattern threw. Stripping minute, separator,
            // second, fraction and zone specifiers leaves the hour part. For example, "HH:mm"
            // becomes "HH", "h:mm tt" becomes "h tt", and "H:mm" becomes "H", which the next step
            // turns into "%H".
            if (m_strTimeFormat == null)
                m_strTimeFormat = "HH";
            else
            {
                // keep only the hour part of the short time pattern
                m_strTimeFormat = m_strTimeFormat.Replace("m", "");
                m_strTimeFormat = m_strTimeFormat.Replace(":", "");
                m_strTimeFormat = m_strTimeFormat.Replace("s", "");
                m_strTimeFormat = m_strTimeFormat.Replace("f", "");
                m_strTimeFormat = m_strTimeFormat.Replace("F", "");
                m_strTimeFormat = m_strTimeFormat.Replace("z", "");
            }

            // a single character format would be read as a standard format
            if (m_strTimeFormat.Length == 1)
                m_strTimeFormat = "%" + m_strTimeFormat;

            // Combined with DoubleBuffered from the designer, these styles make the control paint
            // off-screen in one pass, which limits flicker while many child cells are rebuilt.
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        #region Protected Helpers
        /// <summary>
        /// These equal the full table size when every optional strip is present: 24 hours plus a
        /// label column plus an all-day column gives 26, and 7 days plus a label row plus a
        /// same-time row gives 9.
        /// </summary>
        private const int MAX_COLUMN_NUMBER = 26;
        private const int MAX_ROW_NUMBER = 9;
        private const int COLUMN_LEN_1DAY = 24;
        private const int ROW_LEN_1WEEK = 7;
        private const int ROW_LEN_1DAY = 1;
        /// <summary>
        /// Hour-only pattern from the constructor, used only for the header labels above each hour
        /// column. Checkbox names use the full short time pattern through GetTimeName.
        /// </summary>
        string m_strTimeFormat;

        #region Rows
        /// <summary>
        /// When true, row 0 holds the hour labels and every day row shifts down by one.
        /// </summary>
        bool m_fHaveTimeLabels = true;
        private int RowFirst { get { return 0; } }

        /// <summary>
        /// Index of the bottom table row. With a weekly grid and both the label row and the
        /// same-time row, this is 6 + 1 + 1 = 8, so rows 0 to 8. A daily grid with labels and no
        /// same-time row gives 0 + 1 = 1. Any schedule type other than DAILY is treated as weekly.
        /// </summary>
        private int RowLast
        {
            get
            {
                int nRow = 0;

                switch (m_nScheduleType)
                {
                    case RCScheduleType.WEEKLY:
                        nRow = ROW_LEN_1WEEK-1;
                        break;
                    case RCScheduleType.DAILY:
                        nRow = ROW_LEN_1DAY - 1;
                        break;
                    default:
                        nRow = ROW_LEN_1WEEK - 1; break;
                }

                if (m_fHaveTimeLabels)
                    nRow++;

                if (m_fHaveSameTimeChkBox)
                    nRow++;

                return nRow;
            }
        }

        /// <summary>
        /// First row holding day cells: 1 when a time label row sits above it, otherwise 0.
        /// </summary>
        private int RowFirstDay
        {
            get { if (!m_fHaveTimeLabels) return RowFirst; return RowFirst + 1; }
        }

        /// <summary>
        /// Last day row. It is RowLast minus the same-time row when that row exists. For the full
        /// weekly layout that is 8 - 1 = 7, so the days occupy rows 1 to 7.
        /// </summary>
        private int RowLastDay
        {
            get { int nRow = RowLast; if (m_fHaveSameTimeChkBox) nRow--; return nRow; }
        }

        bool m_fHaveSameTimeChkBox = true;
        /// <summary>
        /// Throws when the same-time row is switched off, so every caller tests
        /// m_fHaveSameTimeChkBox first and relies on &amp;&amp; short-circuiting.
        /// </summary>
        private int RowSameTimeEachDay
        {
            get
            {
                if (!m_fHaveSameTimeChkBox)
                    throw new IndexOutOfRangeException("The Same Time Each Day Row Does Not Exist!");

                return RowLast;

            }
        }

        /// <summary>
        /// Returns the culture's name for the row's day, falling back to the DayOfWeek enum name if
        /// the lookup fails. It also throws through GetDayOfWeek for rows that are not day rows.
        /// </summary>
        private string GetDayOfWeekName(int nRow)
        {
            try
            {
                return DateTimeFormatInfo.CurrentInfo.GetDayName(GetDayOfWeek(nRow));
            }
            catch (Exception ex)
            {
                LOG.ERROR(true, "Problem finding name for day of the week! : ", ex.ToString());
                return GetDayOfWeek(nRow).ToString();
            }
        }

        /// <summary>
        /// The grid's first day row is Monday. DayOfWeek numbers Sunday as 0, so a row offset of 0
        /// to 5 maps to offset + 1 (Monday to Saturday), and offset 6 maps to Sunday. For example,
        /// row 1 with time labels has offset 0 and gives (DayOfWeek)1, which is Monday. A daily
        /// grid's single row therefore also reports Monday.
        /// </summary>
        private DayOfWeek GetDayOfWeek(int nRow)
        {
            DayOfWeek day = DayOfWeek.Monday;

            if (nRow < RowFirstDay || nRow > RowLastDay)
                throw new ArgumentOutOfRangeException("Row specifier does not correspond to a valid day of the week!");

            nRow -= RowFirstDay;
            if (nRow == ROW_LEN_1WEEK - 1)
            {
                // sunday
                day = DayOfWeek.Sunday;
            }
            else
            {
                nRow++;

                day = (DayOfWeek)nRow;
            }

            return day;
        }
        #endregion

        #region Columns
        bool m_fHaveAllDayChkBox = true;
        bool m_fHaveDayLabels = true;
        private int ColumnFirst { get { return 0; } }
        /// <summary>
        /// Index of the rightmost column: 23 for the hours alone, plus one each for the day label
        /// column and the all-day column, so 25 when both are present.
        /// </summary>
        private int ColumnLast
        {
            get
            {
                int nCol = COLUMN_LEN_1DAY-1;

                if (m_fHaveDayLabels)
                    nCol++;

                if (m_fHaveAllDayChkBox)
                    nCol++;

                return nCol;
            }
        }

        /// <summary>
        /// First hour column: 1 when a day label column sits to its left, otherwise 0.
        /// </summary>
        private int ColumnFirstTime
        {
            get { if (!m_fHaveDayLabels) return ColumnFirst; return ColumnFirst + 1; }
        }
        /// <summary>
        /// Always 24 hour columns starting at ColumnFirstTime, so this is 24 with day labels and 23
        /// without, whether or not the all-day column exists.
        /// </summary>
        private int ColumnLastTime
        {
            get { int nCol = COLUMN_LEN_1DAY-1; return nCol + ColumnFirstTime; }
        }

        /// <summary>
        /// Throws when the all-day column is switched off. Callers guard with m_fHaveAllDayChkBox
        /// before reading it.
        /// </summary>
        private int ColumnAllDay
        {
            get
            {
                if (!m_fHaveAllDayChkBox)
                    throw new IndexOutOfRangeException("The All Day Column Does Not Exist!");

                return ColumnLast;

            }
        }

        /// <summary>
        /// Converts a table column to hours since midnight. For example, column 10 with day labels
        /// gives 9 hours. Columns outside the hour range throw.
        /// </summary>
        private TimeSpan GetColumnTimeSpan(int nCol)
        {
            if (nCol < ColumnFirstTime || nCol > ColumnLastTime)
                throw new ArgumentOutOfRangeException("Column specifier does not correspond to a valid hour!");

            nCol -= ColumnFirstTime;

            TimeSpan offset = new TimeSpan(nCol, 0, 0);

            return offset;
        }

        /// <summary>
        /// Formats the column's hour with the full short time pattern (minutes included) for
        /// checkbox names and tooltips. It adds the hour offset to today's date, marked as UTC,
        /// before formatting. If formatting fails, it logs and returns null, and string.Format then
        /// inserts nothing in its place.
        /// </summary>
        private string GetTimeName(int nCol)
        {
            if (nCol < ColumnFirstTime || nCol > ColumnLastTime)
                throw new ArgumentOutOfRangeException("Column specifier does not correspond to a valid hour!");

            nCol -= ColumnFirstTime;

            TimeSpan nOffset = new TimeSpan(nCol, 0, 0);

            DateTime time = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Utc);
            time += nOffset;

            string strTime;
            try
            {
                strTime = time.ToString(DateTimeFormatInfo.CurrentInfo.ShortTimePattern);
                return strTime;
            }
            catch (Exception ex)
            {
                LOG.ERROR(true, "Problem getting ShortTimePattern format! : ", ex.ToString());
                return null;
            }
        }
        #endregion

        #region CheckboxNames
        /// <summary>
        /// Chooses the resource pattern by cell kind, in this order: all-day column first, then
        /// same-time row, then an ordinary hour cell. The name becomes both the control's Name and
        /// its tooltip. DrawTable never asks for the cell where the all-day column meets the
        /// same-time row, because it leaves that cell empty.
        /// </summary>
        private string GetCheckboxName(int nCol, int nRow)
        {
            if (m_fHaveAllDayChkBox && nCol == ColumnAllDay)
            {
                if (m_nScheduleType == RCScheduleType.DAILY)
                    return Resources.RecordScheduleSingleDayAllDay;

                return string.Format(Resources.RecordScheduleAllDayNamePattern, GetDayOfWeekName(nRow));
            }

            if (m_fHaveSameTimeChkBox && nRow == RowSameTimeEachDay)
                return string.Format(Resources.RecordScheduleSameTimeNamePattern, GetTimeName(nCol));

            if (m_nScheduleType == RCScheduleType.DAILY)
                return string.Format(Resources.RecordScheduleSingleDayAtTime, GetTimeName(nCol));

            return string.Format(Resources.RecordScheduleDayAtTimeNamePattern, GetDayOfWeekName(nRow), GetTimeName(nCol));
        }
        #endregion

        #region Table Functions

        /// <summary>
        /// Removes the child at index 0 on each pass because each removal shifts the rest down. The
        /// count is captured before the loop so that it runs exactly once per original child. Each
        /// control is disposed after removal because the table no longer owns it.
        /// </summary>
        private void ClearTable()
        {
            if (m_table == null || m_table.Controls == null)
                return; //no controls to clear

            m_table.SuspendLayout();
            //remove and then dispose all controls in the table
            int nMax = m_table.Controls.Count;
            for (int nCnt = 0; nCnt < nMax; nCnt++)
            {
                Control control = m_table.Controls[0];
                m_table.Controls.RemoveAt(0);
                control.Dispose();
            }
            m_table.ResumeLayout();

            // Logs a warning instead of throwing if anything is left in the table.
            if (m_table.Controls.Count != 0)
                LOG.WARN(true, "Did not fully empty the RCScheduleGrid of its controls", new object[0]);
        }

        /// <summary>
        /// Rebuilds the whole grid: it sets column and row sizes, resets the check counters, then
        /// walks every cell in row-major order and creates a label or checkbox for it. nTab counts
        /// up across created checkboxes, so tab order runs row by row. Any exception is logged and
        /// not rethrown.
        /// </summary>
        public void DrawTable()
        {
            try
            {
                int nTab = 0;

                m_table.SuspendLayout();
                this.SuspendLayout();

                ClearTable();

                //set each column style
                for (int nCol = ColumnFirst; nCol <= ColumnLast; nCol++)
                {
                    // A ColumnSize of 0 means the columns auto-size. Any other value fixes every
                    // column to that many pixels. Individual header columns are adjusted further
                    // below.
                    if(m_nColumnSize == 0)
                        m_table.ColumnStyles[nCol].SizeType = SizeType.AutoSize;
                    else
                    {
                        m_table.ColumnStyles[nCol].SizeType = SizeType.Absolute;
                        m_table.ColumnStyles[nCol].Width = m_nColumnSize;
                    }
                }

                //set each row style
                for (int nRow = RowFirst; nRow <= RowLast; nRow++)
                {
                    // Same rule for rows: a RowSize of 0 means auto-size, otherwise every row gets
                    // a fixed pixel height.
                    if (m_nRowSize == 0)
                        m_table.RowStyles[nRow].SizeType = SizeType.AutoSize;
                    else
                    {
                        m_table.RowStyles[nRow].SizeType = SizeType.Absolute;
                        m_table.RowStyles[nRow].Height = m_nRowSize;
                    }
                }


                //count checked checkboxes in each row/column
                m_colCheckCount = new List<int>();
                // The counters are indexed by absolute table column and row, not by hour or day,
                // so they are sized up to ColumnLastTime and RowLastDay inclusive. The slots for
                // label columns and rows simply stay at 0.
                for (int i = 0; i <= ColumnLastTime; i++)
                    m_colCheckCount.Add(0);

                m_rowCheckCount = new List<int>();
                for (int i = 0; i <= RowLastDay; i++)
                    m_rowCheckCount.Add(0);

                //allow the table to have the number of columns/rows it needs.
                m_table.ColumnCount = ColumnLast + 1;
                // RowCount and ColumnCount must cover the index range before controls are placed
                // by position. AddRows lets the panel grow rather than reject a control if a
                // position falls outside it.
                m_table.RowCount = RowLast + 1;
                m_table.GrowStyle = TableLayoutPanelGrowStyle.AddRows;

                //auto resize the day or all day column
                if (m_fHaveDayLabels)
                    m_table.ColumnStyles[ColumnFirst].SizeType = SizeType.AutoSize;
                else
                {
                    // Without day labels, column 0 is the first hour column, so it copies the
                    // sizing of column 1 instead of auto-sizing like a label column.
                    m_table.ColumnStyles[ColumnFirst].SizeType = m_table.ColumnStyles[ColumnFirst + 1].SizeType;
                    m_table.ColumnStyles[ColumnFirst].Width = m_table.ColumnStyles[ColumnFirst + 1].Width;
                }
               

                if (m_fHaveAllDayChkBox)
                    m_table.ColumnStyles[ColumnAllDay].SizeType = SizeType.AutoSize;
                else
                {
                    // Without the all-day column, the last hour column is sized like column 1 so
                    // that every hour cell matches.
                    m_table.ColumnStyles[ColumnLastTime].SizeType = m_table.ColumnStyles[ColumnFirst + 1].SizeType;
                    m_table.ColumnStyles[ColumnLastTime].Width = m_table.ColumnStyles[ColumnFirst + 1].Width;
                }

                for (int nRow = RowFirst; nRow <= RowLast; nRow++)
                {
                    for (int nCol = ColumnFirst; nCol <= ColumnLast; nCol++)
                    {                        
                        // The cell where the same-time row meets the all-day column has no
                        // meaning, so it is left empty.
                        if (m_fHaveSameTimeChkBox &&
                            nRow == RowSameTimeEachDay &&
                            m_fHaveAllDayChkBox &&
                            nCol == ColumnAllDay)
                            continue; //Tiny Cell

                        //Top Corner Cell - A Label
                        if (nRow == RowFirst && nCol == ColumnFirst && m_fHaveDayLabels && m_fHaveTimeLabels)
                        {
                            // The top-left corner holds the bold grid title only when both the day
                            // label column and the time label row exist. Otherwise column 0 or row
                            // 0 holds an ordinary cell.
                            Label label = new Label();
                            label.Name = "lblSchedule";
                            label.Text = Resources.SchedGridTitle;
                            label.Font = new Font(label.Font.FontFamily, m_nLabelFontSize, FontStyle.Bold);
                            label.TextAlign = ContentAlignment.TopCenter;
                            label.Padding = new System.Windows.Forms.Padding(0, 0, 0, 6);
                            label.AutoSize = true;
                            m_table.Controls.Add(label, nCol, nRow);
                            continue;
                        }

                        //Day Header - Label Cell in First Column Showing Day of Week
                        //OR
                        //Same Time Header - Label above All Day Checkbox
                        if (m_fHaveDayLabels && nCol == ColumnFirst)
                        {
                            // Label column cells: the italic same-time caption on the same-time
                            // row, otherwise the day name. The corner cell was handled earlier, so
                            // this never runs for it.
                            Label label = new Label();      

                            if (m_fHaveSameTimeChkBox && nRow == RowSameTimeEachDay)
                            {
                                label.Name = "m_lblSameTime";
                                label.Text = Resources.SchedGridSameTime;
                                label.Font = new Font(label.Font.FontFamily, m_nLabelFontSize, FontStyle.Italic);
                                label.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
                                label.TextAlign = ContentAlignment.TopRight;
                            }
                            else
                            {
                                label.Font = new Font(label.Font.FontFamily, m_nLabelFontSize);
                                // Day labels are named m_lblDay0, m_lblDay1 and so on, counting
                                // from the first day row. A daily grid leaves the text empty
                                // because its single row is not tied to a weekday.
                                label.Name = string.Format("m_lblDay{0:0}", nRow - RowFirstDay);
                                if (ScheduleType != RCScheduleType.DAILY)
                                {
                                    try
                                    {
                                        label.Text = DateTimeFormatInfo.CurrentInfo.GetDayName(GetDayOfWeek(nRow));
                                    }
                                    catch (Exception ex)
                                    {
                                        LOG.ERROR(true, "Problem finding name for day of the week! : ", ex.ToString());
                                        label.Text = GetDayOfWeek(nRow).ToString();
                                    }
                                }
                                else
                                {
                                    label.Text = "";
                                    
                                }
                                label.TextAlign = ContentAlignment.TopRight;
                            }
                            label.AutoSize = true;
                            m_table.Controls.Add(label, nCol, nRow);
                            continue;
                        }

                        //Time Header - Label Cell in First Row Showing Hour
                        //OR
                        //All Day Header - Label above All Day Checkboxes
                        if (m_fHaveTimeLabels && nRow == RowFirst)
                        {
                            // Header row cells: the all-day caption over the all-day column,
                            // otherwise the hour. Hour labels are named m_lblTime00 to m_lblTime23
                            // and use the hour-only format, so column 10 with day labels shows 09
                            // under "HH".
                            Label label = new Label();
                            if (m_fHaveAllDayChkBox && nCol == ColumnAllDay)
                            {
                                label.Name = "m_lblAllDay";
                                label.Text = Resources.RecordScheduleSingleDayAllDay;
                                label.TextAlign = ContentAlignment.MiddleCenter;
                                label.Padding = new System.Windows.Forms.Padding(0, 0, 0, 6);
                                label.Font = new Font(label.Font.FontFamily, m_nLabelFontSize, FontStyle.Italic);
                            }
                            else
                            {
                                label.Name = string.Format("m_lblTime{0:00}", nCol - ColumnFirstTime);
                                DateTime date = DateTime.Today;
                                var time = GetColumnTimeSpan(nCol);
                                label.Font = new Font(label.Font.FontFamily, m_nLabelFontSize);
                                date += time;
                                label.Text = date.ToString(m_strTimeFormat);
                                label.TextAlign = ContentAlignment.MiddleCenter;
                            }
                            label.BackColor = Color.Transparent;
                            label.AutoSize = true;
                            m_table.Controls.Add(label, nCol, nRow);
                            continue;
                        }

                        //Add the Check Box
                        CheckBox chk = new CheckBox();
                        // AutoCheck is off so that a click changes state only through the handlers
                        // below. Those handlers toggle the box themselves and apply the
                        // shift-extend rules.
                        chk.AutoSize = true;
                        chk.UseVisualStyleBackColor = true;
                        chk.Anchor = AnchorStyles.None;
                        chk.Text = null;
                        chk.TabIndex = nTab++;
                        chk.Name = GetCheckboxName(nCol, nRow);

                        m_toolTip.SetToolTip(chk, chk.Name);
                        chk.Checked = false;
                        chk.CheckState = CheckState.Unchecked;
                        chk.AutoCheck = false;

                        // Select-all boxes respond to CheckStateChanged, so they can show
                        // Indeterminate and push their state to a whole row or column. The all-day
                        // test comes first, but the shared corner cell never reaches here.
                        if (m_fHaveAllDayChkBox && nCol == ColumnAllDay)
                        {
                            chk.Click += new System.EventHandler(this.OnAllTimesInDayClick);
                            chk.CheckStateChanged += new System.EventHandler(OnAllTimesInDayCheckStateChanged);
                        }
                        else if (m_fHaveSameTimeChkBox && nRow == RowSameTimeEachDay)
                        {
                            chk.Click += new System.EventHandler(this.OnSameTimeEachDayClick);
                            chk.CheckStateChanged += new System.EventHandler(OnSameTimeEachDayCheckStateChanged);
                        }
                        else
                        {
                            // Ordinary hour cells also get the mouse colour handlers and the
                            // counter-updating CheckedChanged handler. Each one's Tag holds its
                            // offset from the start of the week, which GetPeriods and ApplyPeriods
                            // rely on.
                            chk.Click += new System.EventHandler(this.OnSingleTimeClick);
                            chk.MouseDown += new MouseEventHandler(OnChkMouseDown);
                            chk.MouseLeave += new EventHandler(OnChkMouseLeave);
                            chk.MouseHover += new EventHandler(OnChkMouseHover);
                            chk.CheckedChanged += new System.EventHandler(OnSingleTimeCheckedChanged);

                            //store the time offset from the start of the week
                            chk.Tag = CalcSingleTime(nCol, nRow);
                            if (chk.Checked)
                            {
                                m_colCheckCount[nCol]++;
                                m_rowCheckCount[nRow]++;
                            }

                            // Button appearance makes a checked cell show as a filled block. In
                            // Flat style, FlatAppearance supplies the checked, hover and pressed
                            // colours. The mouse handlers emulate these colours for other styles.
                            chk.Appearance = Appearance.Button;

                            chk.FlatStyle = m_nButtonStyle;
                            chk.FlatAppearance.BorderSize = 0;
                            chk.FlatAppearance.CheckedBackColor = PeriodNotAppliedColor;
                            chk.FlatAppearance.MouseDownBackColor = MouseDownColor;
                            chk.FlatAppearance.MouseOverBackColor = MouseOverColor;
                            chk.Margin = new Padding(0);
                            chk.Dock = DockStyle.Fill;
                        }

                        // add the checkbox
                        m_table.Controls.Add(chk, nCol, nRow);
                    }
                }
                m_table.ResumeLayout(true);
                this.ResumeLayout(true);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers get no exception from a failed
                // draw.
                LOG.ERROR(true, "Failed to draw Schedule Table! : ", ex.ToString());
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// FlatAppearance colours are applied automatically only in Flat style, so for other styles
        /// the pressed colour is set on BackColor by hand. The finally block still forwards the
        /// event to the grid's own OnMouseDown, even for a non-checkbox sender.
        /// </summary>
        private void OnChkMouseDown(object sender, MouseEventArgs e)
        {
            var _this = sender as CheckBox;
            if (_this == null) return;
            try
            {
                if (_this.FlatStyle != FlatStyle.Flat)
                    _this.BackColor = _this.FlatAppearance.MouseDownBackColor;
            }
            finally
            {
                base.OnMouseDown(e);
            }
        }

        /// <summary>
        /// Same emulation for hover: outside Flat style, the hover colour is written to BackColor.
        /// </summary>
        private void OnChkMouseHover(object sender, EventArgs e)
        {
            try
            {
                var _this = sender as CheckBox;
                if (_this == null) return;
                if (_this.FlatStyle != FlatStyle.Flat)
                    _this.BackColor = _this.FlatAppearance.MouseOverBackColor;
            }
            finally
            {
                base.OnMouseHover(e);
            }
        }

        /// <summary>
        /// When the pointer leaves, a non-flat cell goes back to its checked colour or to
        /// Color.Empty, which shows the default background.
        /// </summary>
        private void OnChkMouseLeave(object sender, EventArgs e)
        {
            try
            {
                var _this = sender as CheckBox;
                if (_this == null) return;
                if (_this.FlatStyle != FlatStyle.Flat)
                    if (!_this.Checked) _this.BackColor = Color.Empty;
                    else _this.BackColor = _this.FlatAppearance.CheckedBackColor;

            }
            finally
            {
                base.OnMouseLeave(e);
            }
        }

        /// <summary>
        /// True only for Shift on its own (Shift+Ctrl does not count), or while ApplyPeriods is
        /// simulating a shift-click.
        /// </summary>
        bool IsShiftPressed { get { return ModifierKeys == Keys.Shift || m_simulateShiftPress; } }
        bool m_simulateShiftPress = false; // Added to handle the applying of the schedule, which calls the shift+click function.

        /// <summary>
        /// Toggles the clicked cell. With Shift held, it then walks backwards in reading order,
        /// first through earlier hours on the same day and then through whole earlier days, giving
        /// each cell the new state. The walk stops at the first cell that already has that state.
        /// For example, if Mon 08:00 is checked and Mon 12:00 is shift-clicked, 11:00, 10:00 and
        /// 09:00 are checked and the walk stops at 08:00. Each change raises CheckedChanged, so the
        /// counters stay in step.
        /// </summary>
        private void OnSingleTimeClick(object sender, EventArgs e)
        {
            var chk = sender as CheckBox;
            if (chk == null) return;

            chk.Checked = !chk.Checked;

            if (IsShiftPressed)
            {
                bool isChecked = chk.Checked;
                int row = m_table.GetRow(chk);
                int col = m_table.GetColumn(chk);
                for (int r = row; r >= RowFirstDay; r--)
                {
                    for (int c = (r == row ? col - 1 : ColumnLastTime); c >= ColumnFirstTime; c--)
                    {
                        var curChk = m_table.GetControlFromPosition(c, r) as CheckBox;
                        if (curChk == null) continue;
                        if (curChk.Checked == isChecked) return;
                        curChk.Checked = isChecked;
                    }

                }
            }
        }

        /// <summary>
        /// Set while a single cell updates the select-all boxes, so that their CheckStateChanged
        /// handlers do not push the new state back over the whole row or column.
        /// </summary>
        bool m_ignoreCheckChange = false; // A flag to override the checkbox events.

        /// <summary>
        /// True only while ApplyPeriods runs. Cells checked during that time take
        /// PeriodAppliedColor instead of PeriodNotAppliedColor.
        /// </summary>
        bool m_isAppliedPeriod = false;

        List<int> m_rowCheckCount; // The count of single checks per row
        List<int> m_colCheckCount; // The count of single checks per col

        /// <summary>
        /// Keeps the row and column counters in step with the cell, picks its checked colour, and
        /// recomputes the tri-state of that row's all-day box and that column's same-time box.
        /// </summary>
        private void OnSingleTimeCheckedChanged(object sender, EventArgs e)
        {
            var chk = sender as CheckBox;
            if (chk == null) return;

            // Track the number of checks per day and time-period
            int col = m_table.GetColumn(chk);
            // CheckedChanged fires only on a real change, so each increment is matched by exactly
            // one decrement and the counts never drift.
            int row = m_table.GetRow(chk);

            if (chk.Checked)
            {
                m_colCheckCount[col]++;
                m_rowCheckCount[row]++;
            }
            else
            {
                m_colCheckCount[col]--;
                m_rowCheckCount[row]--;
            }

            // choose the is-applied checked state here.
            if (chk.Checked && m_isAppliedPeriod)
                chk.FlatAppearance.CheckedBackColor = PeriodAppliedColor;
            else
                chk.FlatAppearance.CheckedBackColor = PeriodNotAppliedColor;

            // Apply new check state
            if (chk.FlatStyle != FlatStyle.Flat)
            {
                // Outside Flat style, the checked colour is not drawn automatically, so it is
                // copied onto BackColor, or cleared to Color.Empty when unchecked.
                if (chk.Checked) chk.BackColor = chk.FlatAppearance.CheckedBackColor;
                else chk.BackColor = Color.Empty;
            }

            // Update the indeterminate state of the "select all" checkboxes.
            m_ignoreCheckChange = true;

            // The all-day box is Checked when all 24 hours in the row are checked, Unchecked at 0,
            // and Indeterminate in between. For example, 5 checked hours give Indeterminate. The
            // same-time box uses the number of day rows, 7 on a weekly grid. This method clears
            // m_ignoreCheckChange on exit, whatever value it had on entry.
            if (m_fHaveAllDayChkBox)
            {
                var allDayChk = (CheckBox)m_table.GetControlFromPosition(ColumnAllDay, row);
                if (m_rowCheckCount[row] <= 0)
                    allDayChk.CheckState = CheckState.Unchecked;
                else if (m_rowCheckCount[row] >= (ColumnLastTime - ColumnFirstTime + 1))
                    allDayChk.CheckState = CheckState.Checked;
                else
                    allDayChk.CheckState = CheckState.Indeterminate;
            }
            if (m_fHaveSameTimeChkBox)
            {
                var sameTimeChk = (CheckBox)m_table.GetControlFromPosition(col, RowSameTimeEachDay);
                if (m_colCheckCount[col] <= 0)
                    sameTimeChk.CheckState = CheckState.Unchecked;
                else if (m_colCheckCount[col] >= (RowLastDay - RowFirstDay + 1))
                    sameTimeChk.CheckState = CheckState.Checked;
                else
                    sameTimeChk.CheckState = CheckState.Indeterminate;
            }
            m_ignoreCheckChange = false;
        }

        /// <summary>
        /// Cycles the same-time box: Checked goes to Unchecked, and Unchecked or Indeterminate goes
        /// to Checked. The resulting CheckStateChanged fills the column. With Shift held, the same
        /// state is copied leftwards along the same-time row until a box already has it, and each
        /// box in turn fills its own column.
        /// </summary>
        private void OnSameTimeEachDayClick(object sender, EventArgs e)
        {

            var chk = sender as CheckBox;
            if (chk == null) return;

            int row = m_table.GetRow(chk);

            if (row != RowSameTimeEachDay)
                return;

            switch (chk.CheckState)
            {
                case CheckState.Checked:
                    chk.CheckState = CheckState.Unchecked;
                    break;
                case CheckState.Unchecked:
                case CheckState.Indeterminate:
                    chk.CheckState = CheckState.Checked;
                    break;
            }

            if (IsShiftPressed)
            {
                var checkState = chk.CheckState;
                int curRow = m_table.GetRow(chk);
                int curCol = m_table.GetColumn(chk);
                for (int c = curCol - 1; c >= ColumnFirstTime; c--)
                {
                    var curChk = m_table.GetControlFromPosition(c, curRow) as CheckBox;
                    if (curChk == null) continue;
                    if (curChk.CheckState == checkState) return;
                    curChk.CheckState = checkState;
                }
            }
        }

        /// <summary>
        /// Indeterminate is ignored so that a partly filled column is never overwritten. isChecked
        /// is captured before the loop because, as cells change, the box itself is reset to
        /// Indeterminate (under the ignore flag) and only returns to Checked when the last cell is
        /// set.
        /// </summary>
        private void OnSameTimeEachDayCheckStateChanged(object sender, EventArgs e)
        {
            if (m_ignoreCheckChange)
                return;

            var chk = sender as CheckBox;
            if (chk == null) return;

            int row = m_table.GetRow(chk);

            if (row != RowSameTimeEachDay)
                return;

            if (chk.CheckState == CheckState.Indeterminate)
                return;

            bool isChecked = chk.Checked;
            int column = m_table.GetColumn(chk);
            for (int r = RowFirstDay; r <= RowLastDay; r++)
            {
                var curChk = m_table.GetControlFromPosition(column, r) as CheckBox;
                if (curChk == null) continue;
                curChk.Checked = isChecked;
            }
        }

        /// <summary>
        /// The same cycle for an all-day box. Its CheckStateChanged fills the row, and with Shift
        /// held the state is copied upwards through the all-day boxes of earlier days until one
        /// already matches.
        /// </summary>
        private void OnAllTimesInDayClick(object sender, EventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (chk == null) return;

            int col = m_table.GetColumn(chk);

            if (col != ColumnAllDay)
                return;

            switch (chk.CheckState)
            {
                case CheckState.Checked:
                    chk.CheckState = CheckState.Unchecked;
                    break;
                case CheckState.Unchecked:
                case CheckState.Indeterminate:
                    chk.CheckState = CheckState.Checked;
                    break;
            }

            if (IsShiftPressed)
            {
                var checkState = chk.CheckState;
                int curCol = m_table.GetColumn(chk);
                int curRow = m_table.GetRow(chk);
                for (int r = curRow - 1; r >= RowFirstDay; r--)
                {
                    var curChk = m_table.GetControlFromPosition(curCol, r) as CheckBox;
                    if (curChk == null) continue;
                    if (curChk.CheckState == checkState) return;
                    curChk.CheckState = checkState;
                }
            }
        }

        /// <summary>
        /// Pushes a Checked or Unchecked all-day state to every hour in the row. Indeterminate is
        /// ignored, and recursion is prevented because each cell change sets m_ignoreCheckChange
        /// before touching this box.
        /// </summary>
        void OnAllTimesInDayCheckStateChanged(object sender, EventArgs e)
        {
            if (m_ignoreCheckChange)
                return;

            var chk = sender as CheckBox;
            if (chk == null) return;

            int col = m_table.GetColumn(chk);

            if (col != ColumnAllDay)
                return;

            if (chk.CheckState == CheckState.Indeterminate)
                return;

            bool isChecked = chk.Checked;
            int row = m_table.GetRow(chk);
            for (int c = ColumnFirstTime; c <= ColumnLastTime; c++)
            {
                var curChk = m_table.GetControlFromPosition(c, row) as CheckBox;
                if (curChk == null) continue;
                curChk.Checked = isChecked;
            }
        }
        #endregion

        /// <summary>
        /// The flag is set again before every box because OnSingleTimeCheckedChanged clears it when
        /// it finishes. That stops select-all boxes later in the loop from cascading. Hour cells
        /// still update their counters, so after clearing, every count returns to 0.
        /// </summary>
        void SetAllChecked(bool isChecked)
        {
            foreach (var ctrl in m_table.Controls)
            {
                var chk = ctrl as CheckBox;
                if (chk != null)
                {
                    m_ignoreCheckChange = true;
                    chk.Checked = isChecked;
                }
            }
            m_ignoreCheckChange = false;
        }

        object SyncRoot { get { return this; } }

        /// <summary>
        /// Applies the current ButtonStyle to ordinary hour cells only. It skips labels, select-all
        /// boxes and the empty corner, so those keep their style. The lock on this is reentrant, so
        /// calling it from the ButtonStyle setter, which already holds the lock, does not block.
        /// </summary>
        protected void UpdateButtonStyle()
        {
            lock (SyncRoot)
            {
                m_table.SuspendLayout();
                this.SuspendLayout();
                for (int nRow = RowFirst; nRow <= RowLast; nRow++)
                {
                    for (int nCol = ColumnFirst; nCol <= ColumnLast; nCol++)
                    {
                        if (m_fHaveSameTimeChkBox &&
                            nRow == RowSameTimeEachDay &&
                            m_fHaveAllDayChkBox &&
                            nCol == ColumnAllDay)
                            continue; //Tiny Cell

                        //Top Corner Cell - A Label
                        if (nRow == RowFirst && nCol == ColumnFirst && m_fHaveDayLabels && m_fHaveTimeLabels)
                            continue;

                        //Day Header - Label Cell in First Column Showing Day of Week
                        //OR
                        //Same Time Header - Label above All Day Checkbox
                        if (m_fHaveDayLabels && nCol == ColumnFirst)
                            continue;

                        //Time Header - Label Cell in First Row
                        if (m_fHaveTimeLabels && nRow == RowFirst)
                            continue;

                        CheckBox chk = m_table.GetControlFromPosition(nCol, nRow) as CheckBox;
                        if (chk == null) continue;

                        if (m_fHaveAllDayChkBox && nCol == ColumnAllDay) continue;
                        if (m_fHaveSameTimeChkBox && nRow == RowSameTimeEachDay) continue;

                        chk.FlatStyle = this.m_nButtonStyle;
                    }
                }
                m_table.ResumeLayout(false);
                this.ResumeLayout(false);
            }
        }

        /// <summary>
        /// ClearTable disposes the cells that DrawTable created at run time. components owns the
        /// tooltip created by the designer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    ClearTable();

                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// utility method to return an offset from the start of the week, to 
        /// represent the time the given checkbox represents - only for use on
        /// non-labelled cells of the table
        /// </summary>
        /// <param name="nCol"></param>
        /// <param name="nRow"></param>
        /// <returns></returns>
        protected TimeSpan CalcSingleTime(int nCol, int nRow)
        {
            // validate row and column
            if (nCol < ColumnFirstTime || nCol > ColumnLastTime || nRow < RowFirstDay || nRow > RowLastDay)
            {
                // Only ordinary hour cells have a time. Label, all-day and same-time positions
                // fall outside this range and throw.
                throw new ArgumentOutOfRangeException("Column/row doesn't correspond to a single time checkbox");
            }

            // calculate the day offset
            nRow = nRow - RowFirstDay;
            // Uses the same Monday-first mapping as GetDayOfWeek: a row offset of 6 is Sunday, and
            // smaller offsets plus one are Monday to Saturday.
            DayOfWeek day;
            if (nRow == ROW_LEN_1WEEK - 1)
            {
                // sunday
                day = DayOfWeek.Sunday;
            }
            else
            {
                nRow++;
                day = (DayOfWeek)(nRow);
            }

            // calculate the time offset from the start of that day
            nCol = nCol - ColumnFirstTime;

            // The hour index is passed as whole hours. The returned offset is stored in the cell's
            // Tag by DrawTable and read back by GetPeriods and ApplyPeriods.
            TimeSpan timespan = RCSchedule.GetOffsetFromStartOfWeek(day, TimeSpan.FromHours(nCol));

            return timespan;
        }
        #endregion


        /// <summary>
        /// Get the schedule periods as specified by the filled-in
        /// cells of the schedule table
        /// </summary>
        protected RCSchedule.Period[] GetPeriods()
        {
            // Scans the day rows in reading order, so a run of checked cells that continues past
            // midnight into the next row stays one period instead of being split at the day
            // boundary.
            var periods = new List<RCSchedule.Period>();
            // Any negative value means no period is open. Opening a period stores the first
            // checked cell's Tag.
            TimeSpan periodStartOffset = TimeSpan.MinValue;

            for (int row = RowFirstDay; row <= RowLastDay; row++)
            {
                for (int column = ColumnFirstTime; column <= ColumnLastTime; column++)
                {
                    var chk = m_table.GetControlFromPosition(column, row) as CheckBox;
                    if (chk == null) continue;
                    // The last hour of the last day has no following cell to close a period, so it
                    // has to close any open period itself.
                    bool isLastControl = row == RowLastDay && column == ColumnLastTime;
                    bool isNewPeriod = periodStartOffset < TimeSpan.Zero;
                    if (chk.Checked)
                    {
                        if (isNewPeriod)
                            periodStartOffset = (TimeSpan)chk.Tag;
                    }
                    // A period closes at the first unchecked cell after it. That cell's Tag is the
                    // first hour outside the period. For example, with Mon 09:00 and 10:00 checked
                    // and 11:00 unchecked, the duration is Tag(11:00) minus Tag(09:00).
                    if (isLastControl || !chk.Checked)
                    {
                        if (periodStartOffset >= TimeSpan.Zero)
                        {
                            // last checkbox either checked or not,
                            //but time period being checked so
                            //create the period for it
                            TimeSpan curOffset = (TimeSpan)chk.Tag;
                            TimeSpan periodDuration = curOffset - periodStartOffset;

                            // for last cell with checkbox checked, the current
                            // cell represents the time one hour ahead next to it,
                            // but its tag is the start of that hour - so we need
                            // to add an hour to the duration to make that clear
                            // (e.g. rather than 9.23 to 9.23, this is 9.23 to 10.23).
                            // For all other periods, the next cell along after the 
                            // end of the period is unchecked and represents that hour.
                            if (isLastControl && chk.Checked)
                                periodDuration = periodDuration.Add(TimeSpan.FromHours(1));

                            // create the period and add it to the list of periods
                            periods.Add(new RCSchedule.Period(periodStartOffset, periodDuration));
                            // Resets to the sentinel so that the next checked cell opens a new
                            // period.
                            periodStartOffset = TimeSpan.MinValue;
                        }
                    }
                }
            }

            // Returns null rather than an empty array when no cell is checked, which matches what
            // ApplyPeriods accepts for a blank grid.
            if (periods.Count == 0)
                return null;

            return periods.ToArray();
        }

        /// <summary>
        /// THIS COULD THROW AN EXCEPTION WHICH SHOULD BE HANDLED BY
        /// THE INITIAL CALLER!!!!!!!
        /// </summary>
        protected void ApplyPeriods(RCSchedule.Period[] periods)
        {
            // Layout is suspended so that checking many cells does not relayout after each one.
            // The grid is cleared first, so the result shows only the given periods.
            this.m_table.SuspendLayout();
            this.SuspendLayout();

            SetAllChecked(false);

            // A null or empty array leaves the grid blank and resumes layout straight away.
            if (periods == null || periods.Length == 0)
            {
                this.m_table.ResumeLayout();
                this.ResumeLayout();
                return;
            }

            // Highest day and hour offsets the grid can show: 6 and 23 on a weekly grid, 0 and 23
            // on a daily one.
            int last_day_of_week = (RowLastDay - RowFirstDay);
            int last_hour_of_day = (ColumnLastTime - ColumnFirstTime);

            m_isAppliedPeriod = true;
            foreach (var p in periods)
            {
                // Periods that start past the last day or hour are skipped rather than wrapped
                // onto the grid.
                if (p.StartOffset.Days > last_day_of_week)
                    // start of this schedule period is past the days
                    // that can be shown on the grid - so don't bother
                    // showing it
                    continue;

                if (p.StartOffset.Hours > last_hour_of_day)
                    // start of this schedule period is outside the hours
                    // that can be shown on the grid - so don't bother
                    // showing it
                    continue;

                // the row/column of the table for this schedule period is then -
                int row = RowFirstDay + p.StartOffset.Days;
                // The Days component of StartOffset chooses the row and the Hours component
                // chooses the column; minutes are ignored. For example, a start of 1 day 09:30
                // goes to the second day row, in the column for 09:00.
                int column = ColumnFirstTime + p.StartOffset.Hours;

                // retrieve that checkbox
                var startCheckbox = m_table.GetControlFromPosition(column, row) as CheckBox;
                if (startCheckbox == null)
                {
                    // not found - cannot find the checkbox
                    throw new InvalidOperationException(
                        "Unable to locate checkbox representing start offset " + p.StartOffset);
                }

                // check it
                startCheckbox.Checked = true;

                // The end cell is the last hour inside the period: the start position plus
                // Duration.Days rows and Duration.Hours - 1 columns. Minutes are ignored here too.
                row += p.Duration.Days;
                column += p.Duration.Hours - 1;

                // Carries the column into the neighbouring day. Starting at 22:00 with 3 hours
                // gives column ColumnFirstTime+24, which is one past the end, so it moves to the
                // next row at column ColumnFirstTime (00:00). A whole day starting at 00:00 gives
                // ColumnFirstTime-1, which moves back to the previous row at 23:00.
                if (column < ColumnFirstTime)
                {
                    row--;
                    column = ColumnLastTime - ( ColumnFirstTime - column - 1);
                }
                else if (column > ColumnLastTime)
                {
                    row++;
                    column = ColumnFirstTime + (column - ColumnLastTime - 1);
                }

                // An end past the last day is clamped to the last hour of the last day.
                if (row > RowLastDay)
                {
                    row = RowLastDay;
                    column = ColumnLastTime;
                }

                // retrieve that checkbox
                var endCheckbox = m_table.GetControlFromPosition(column, row) as CheckBox;
                if (endCheckbox == null)
                {
                    // not found - cannot find the checkbox
                    throw new InvalidOperationException(
                        "Unable to locate checkbox representing end time "
                        + (p.StartOffset + p.Duration));
                }
                // Simulates a shift-click on the end cell. The click checks it, and the backward
                // walk fills the cells in between. The walk stops at the start cell, which is
                // already checked.
                if (startCheckbox != endCheckbox)
                {
                    // shift+click the end checkbox to fill in the period
                    m_simulateShiftPress = true;
                    OnSingleTimeClick(endCheckbox, new EventArgs());
                    m_simulateShiftPress = false;
                }
            }
            // Later cell changes by the user are coloured as not applied. If an exception leaves
            // this method early, these lines are skipped.
            m_isAppliedPeriod = false;
            m_table.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Public Properties

        #region Schedule Setting Color
        /// <summary>
        /// Refreshed every time IsValidSchedule returns true.
        /// </summary>
        Color m_settingColor = Color.Empty;

        [Browsable(false)]
        public Color ScheduleSettingColor
        {
            // IsValidSchedule is called first and overwrites m_settingColor, so this returns the
            // colour of the currently checked cells, or Color.Empty when none are checked or their
            // colours differ.
            get
            {
                if (IsValidSchedule)
                    return m_settingColor;

                return Color.Empty;
            }
        }

        /// <summary>
        /// True when every checked cell shows the same colour. It reads BackColor outside Flat
        /// style and CheckedBackColor in Flat style. A grid mixing cells loaded through
        /// ApplyPeriods (applied colour) with cells checked by hand (not-applied colour) returns
        /// false. A grid with no checked cells returns true with Color.Empty.
        /// </summary>
        [Browsable(false)]
        public bool IsValidSchedule
        {
            get
            {
                Color color = Color.Empty;
                for (int row = RowFirstDay; row <= RowLastDay; row++)
                {
                    for (int column = ColumnFirstTime; column <= ColumnLastTime; column++)
                    {
                        var chk = m_table.GetControlFromPosition(column, row) as CheckBox;
                        Color curColor;
                        if (chk.FlatStyle != FlatStyle.Flat)
                            curColor = chk.BackColor;
                        else
                            curColor = chk.FlatAppearance.CheckedBackColor;
                        if (chk.Checked)
                        {
                            if (color == Color.Empty)
                                color = curColor;
                            else
                            {
                                // If the color value is not what we expect, invalidate schedule.
                                if (curColor != color)
                                    return false;
                            }
                        }
                    }
                }

                m_settingColor = color;
                return true;
            }
        }
        #endregion

        #region Schedule Style Colors

        /// <summary>
        /// Used only for cells checked while ApplyPeriods runs. Changing it does not recolour cells
        /// that are already checked.
        /// </summary>
        Color m_appliedColor = Color.CadetBlue;
        [Description("Schedule Cell Applied Color")]
        [Category("Schedule Style")]
        [Browsable(true)]
        public Color PeriodAppliedColor
        {
            get { return m_appliedColor; }
            set { m_appliedColor = value; }
        }

        /// <summary>
        /// Given to every hour cell by DrawTable and after each state change made outside
        /// ApplyPeriods.
        /// </summary>
        Color m_notAppliedColor = Color.Salmon;
        [Category("Schedule Style")]
        [Browsable(true)]
        [Description("Schedule Cell Not Applied Color")]
        public Color PeriodNotAppliedColor
        {
            get { return m_notAppliedColor; }
            set { m_notAppliedColor = value; }
        }

        /// <summary>
        /// Copied into each cell's FlatAppearance only by DrawTable, so a change takes effect after
        /// the next redraw.
        /// </summary>
        Color m_mouseOverColor = Color.SandyBrown;
        [Description("Schedule Cell Hover Color")]
        [Browsable(true)]
        [Category("Schedule Style")]
        public Color MouseOverColor
        {
            get { return m_mouseOverColor; }
            set { m_mouseOverColor = value; }
        }

        /// <summary>
        /// Like the hover colour, this is copied into cells only when DrawTable builds them.
        /// </summary>
        Color m_mouseDownColor = Color.Salmon;
        [Browsable(true)]
        [Description("Schedule Cell Selection Color")]
        [Category("Schedule Style")]
        public Color MouseDownColor
        {
            get { return m_mouseDownColor; }
            set { m_mouseDownColor = value; }
        }
        #endregion

        #region Style Properties
        [Browsable(true)]
        [Category("Schedule Style")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("Schedule Cell Border Style")]
        public TableLayoutPanelCellBorderStyle CellBorderStyle
        {
            // Passes straight through to the inner table. Outside the designer, no extra
            // invalidation is done.
            get
            {
                return m_table.CellBorderStyle;
            }
            set
            {
                if (m_table.CellBorderStyle != value)
                {
                    m_table.CellBorderStyle = value;

                    if (IsInDesign)
                    {
                        if (Parent != null)
                        {
                            Parent.Invalidate(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the default FlatStyle value, which is Flat, until set.
        /// </summary>
        FlatStyle m_nButtonStyle;

        [Category("Schedule Style")]
        [Browsable(true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("Schedule Button Style")]
        public FlatStyle ButtonStyle
        {
            get { return m_nButtonStyle; }
            // Unlike the size and layout properties, this restyles the existing hour cells at once
            // through UpdateButtonStyle.
            set
            {
                if (m_nButtonStyle != value)
                {
                    lock (SyncRoot)
                    {
                        m_nButtonStyle = value;

                        UpdateButtonStyle();

                        if (IsInDesign)
                        {
                            if (Parent != null)
                            {
                                Parent.Invalidate(true);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Sizing Properties
        int m_nColumnSize = 30; // 0 means auto-size
        [RefreshProperties(RefreshProperties.Repaint)]
        [Category("Schedule Size")]
        [Browsable(true)]
        [Description("Schedule Column Size 0 for AutoSize")]
        public int ColumnSize
        {
            get { return m_nColumnSize; }
            // Outside the designer, a new size only takes effect on the next DrawTable call.
            set
            {
                if (m_nColumnSize != value)
                {
                    lock (SyncRoot)
                    {
                        m_nColumnSize = value;

                        if (IsInDesign)
                        {
                            this.DrawTable();

                            if (Parent != null)
                            {
                                Parent.Invalidate(true);
                            }
                        }
                    }
                }
            }
        }

        int m_nRowSize = 30; // 0 means auto-size
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("Schedule Row Size 0 for AutoSize")]
        [Browsable(true)]
        [Category("Schedule Size")]
        public int RowSize
        {
            get { return m_nRowSize; }
            // Same rule as ColumnSize: 0 means auto-size, and at run time the change waits for
            // DrawTable.
            set
            {
                if (m_nRowSize != value)
                {
                    lock (SyncRoot)
                    {
                        m_nRowSize = value;

                        if (IsInDesign)
                        {
                            this.DrawTable();

                            if (Parent != null)
                            {
                                Parent.Invalidate(true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Point size for every header label, applied when DrawTable creates the labels.
        /// </summary>
        float m_nLabelFontSize = 8.25f;
        [RefreshProperties(RefreshProperties.Repaint)]
        [Browsable(true)]
        [Category("Schedule Size")]
        [Description("Label Font Size")]
        public float LabelFontSize
        {
            get { return m_nLabelFontSize; }
            set
            {
                if (m_nLabelFontSize != value)
                {
                    lock (SyncRoot)
                    {
                        m_nLabelFontSize = value;

                        if (IsInDesign)
                        {
                            this.DrawTable();

                            if (Parent != null)
                            {
                                Parent.Invalidate(true);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Behavior Properties

        RCScheduleType m_nScheduleType;

        [Category("Scheduling")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("Indicates whether it is a weekly or daily schedule")]
        [Browsable(true)]
        public RCScheduleType ScheduleType
        {
            get { return m_nScheduleType; }
            // Switching to DAILY also turns off the same-time row, and switching back does not
            // turn it on again. The row and column index math changes immediately, so the table
            // must be redrawn before the handlers or GetPeriods run. That redraw happens
            // automatically only when IsInDesign is true.
            set
            {
                if (m_nScheduleType != value)
                {
                    m_nScheduleType = value;

                    if (m_nScheduleType == RCScheduleType.DAILY)
                        this.m_fHaveSameTimeChkBox = false;

                    if (IsInDesign)
                    {
                        this.DrawTable();

                        if (Parent != null)
                        {
                            Parent.Invalidate(true);
                        }
                    }
                }
            }
        }

        [Category("Schedule Labelling")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("Indicates whether time labels are included on the schedule grid")]
        [Browsable(true)]
        public bool TimeLabels
        {
            get { return m_fHaveTimeLabels; }
            // Toggling the label row moves every day row by one. Until DrawTable runs again, index
            // lookups point at the wrong cells.
            set
            {
                if (m_fHaveTimeLabels != value)
                {
                    m_fHaveTimeLabels = value;

                    if (IsInDesign)
                    {
                        this.DrawTable();

                        if (Parent != null)
                        {
                            Parent.Invalidate(true);
                        }
                    }
                }
            }
        }
        [RefreshProperties(RefreshProperties.Repaint)]
        [Browsable(true)]
        [Description("Indicates whether day labels are included on the schedule grid")]
        [Category("Schedule Labelling")]
        public bool DayLabels
        {
            get { return m_fHaveDayLabels; }
            // Toggling the label column moves every hour column by one, so the grid needs
            // DrawTable before it is used again.
            set
            {
                if (m_fHaveDayLabels != value)
                {
                    m_fHaveDayLabels = value;

                    if (IsInDesign)
                    {
                        this.DrawTable();

                        if (Parent != null)
                        {
                            Parent.Invalidate(true);
                        }
                    }
                }
            }
        }
        
        [Browsable(true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("Indicates whether a checkbox exists to select all times in a day")]
        [Category("Schedule Selection")]
        public bool AllTimesInDaySelection
        {
            get { return m_fHaveAllDayChkBox; }
            // Adds or removes the all-day column. Handlers and counters assume the table matches
            // this flag, so a redraw must follow.
            set
            {
                if (m_fHaveAllDayChkBox != value)
                {
                    m_fHaveAllDayChkBox = value;

                    if (IsInDesign)
                    {
                        this.DrawTable();

                        if (Parent != null)
                        {
                            Parent.Invalidate(true);
                        }
                    }
                }
            }
        }

        [Description("Indicates whether a checkbox exists to select the same time on multiple days")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Category("Schedule Selection")]
        [Browsable(true)]
        public bool AllDaysAtTimeSelection
        {
            get { return m_fHaveSameTimeChkBox; }
            // Adds or removes the same-time row. A later switch of ScheduleType to DAILY forces
            // this back off.
            set
            {
                if (m_fHaveSameTimeChkBox != value)
                {
                    m_fHaveSameTimeChkBox = value;

                    if (IsInDesign)
                    {
                        this.DrawTable();

                        if (Parent != null)
                        {
                            Parent.Invalidate(true);
                        }
                    }
                }
            }
        }
        #endregion

        #endregion
        
        #region Public Members

        [DefaultValue(null)]
        [Description("Selected Scheduling Periods")]
        [Category("Scheduling")]
        [Browsable(false)]
        public RCSchedule.Period[] SchedulePeriods
        {
            // Reading rebuilds the periods from the current checkbox states. Writing clears the
            // grid and applies the given periods. A write can throw InvalidOperationException when
            // a start or end cell is missing, for example before DrawTable has run.
            get
            {
                return GetPeriods();
            }
            set
            {
                ApplyPeriods(value);
            }
        }
#endregion

    }
}
