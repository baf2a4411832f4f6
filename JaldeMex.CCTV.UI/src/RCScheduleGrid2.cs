using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// This class represents a contiguous collection of Schedules, whereby
    /// a Schedule is a collection of contiguous true or false values.
    /// A ScheduleGrid provides a visual means of updating/viewing Schedules through
    /// the use of a bitmap, whereby a bit represents whether a schedule is true at a certain
    /// index (represented by bold block at a certain (x,y) coordinate).
    /// 
    /// One can use the RCScheduleGrid to check when a particular schedule is True given a bit
    /// representation of the grid.
    /// </summary>
    public class RCScheduleGrid2 : RCAsyncControl
    {
        #region respective limits        
        /// <summary>
        /// As a minute is the smallest means to represent a granular unit and
        /// since a user would prefer to use quarterly increments
        /// </summary>
        public const int MIN_GRANULARITY = 15;
        /// <summary>
        /// In theory there are 1440 minutes in a day...
        /// </summary>
        public const int MAX_GRANULARITY = 1440;
        /// <summary>
        /// Currently there is a maximum of 96 blocks a granular number of units
        /// can fit into a rowconstraint relationship.
        /// OUTDATED COMMENT: based on granularity of minutes where min granularity is 15 minutes, MAX_GRANULARITY / MIN_GRANULARITY
        /// </summary>
        public const int MAX_NUM_OF_SCHEDULE_BLOCKS = 96;
        /// <summary>
        /// The minimum amount of schedules permissable
        /// </summary>
        public const int MIN_NUM_OF_SCHEDULES = 0;
        /// <summary>
        /// The max amount of schedules permissable
        /// </summary>
        public const int MAX_NUM_OF_SCHEDULES = 50;
        /// <summary>
        /// This constant represents the minimum height in pixels of a schedule block
        /// </summary>
        public const int MIN_BLOCK_HEIGHT = 4;
        /// <summary>
        /// This represents the max height in pixels of a schedule block
        /// </summary>
        public const int MAX_BLOCK_HEIGHT = 40;
        /// <summary>
        /// The Minimum width in pixels of a schedule block
        /// </summary>
        public const int MIN_BLOCK_WIDTH = 4;
        /// <summary>
        /// The Maximum width in pixels of a schedule block
        /// </summary>
        public const int MAX_BLOCK_WIDTH = 12;
        /// <summary>
        /// Default granularity of 1 hours
        /// </summary>
        private const int DEF_GRANULARITY = 60;
        /// <summary>
        /// Default numOfSchedules = 0
        /// </summary>
        private const int DEFAULT_NUM_OF_SCHEDULES = 0;
        /// <summary>
        /// Default block height of 12 pixels
        /// </summary>
        private const int DEFAULT_BLOCK_HEIGHT = 12;
        /// <summary>
        /// Default block width of 6 pixels
        /// </summary>
        private const int DEFAULT_BLOCK_WIDTH = 6;
        //min and max for dimension pixel values for different parts of the control, these are not
        //variable and are fixed in dimensions
        private const int MIN_SCHEDULE_HEIGHT = 0;
        private const int MAX_SCHEDULE_HEIGHT = 2000;
        private const int MIN_SCHEDULE_WIDTH = 384;
        private const int MAX_SCHEDULE_WIDTH = 1152;
        /// <summary>
        /// Default block border color = Black
        /// </summary>
        private const string DEF_BORDER = "Black";
        /// <summary>
        /// Default block fill color = Green
        /// </summary>
        private const string DEF_FILL = "Green";
        /// <summary>
        /// Default clear color = Yellow
        /// </summary>
        private const string DEF_CLEAR = "Yellow";
        /// <summary>
        /// Default no schedule color = Gray
        /// </summary>
        private const string DEF_NO_SCHEDULE = "Gray";
        //min and max border widths in pixels
        private const int MIN_BORDER_WIDTH = 1;
        private const int MAX_BORDER_WIDTH = 4;
        //Default block border width = 1 pixel
        private const int DEFAULT_BORDER_WIDTH = 1;
        /// <summary>
        /// Minimum width of the label column
        /// </summary>
        private const int MIN_MIN_LABEL_WIDTH = 0;
        /// <summary>
        /// Max width of label column
        /// </summary>
        private const int MAX_MIN_LABEL_WIDTH = 1000;
        /// <summary>
        /// Default minimum width of the label column
        /// </summary>
        private const int DEF_MIN_LABEL_WIDTH = 0;
        #region header/label text color
        /// <summary>
        /// Default text color of the header is black
        /// </summary>
        private const string DEF_HDR_TEXT_CLR = "Black";
        /// <summary>
        /// Default text color of the labels = Black
        /// </summary>
        private const string DEF_LABEL_TEXT_CLR = "Black";
        #endregion
        #endregion
               
        #region members         
        /// <summary>
        /// Dimensions for the grid area, containing schedule blocks
        /// </summary>
        private Size m_gridDim;
        /// <summary>
        /// number of schedules = number of rows
        /// </summary>
        private int m_numOfRows;
        /// <summary>
        /// Number of columns. Defines the number of blocks per row
        /// </summary>
        private int m_numOfCols;
        /// <summary>
        /// This bitmap contains the graphical representation of the schedule block set
        /// </summary>
        private Bitmap m_grid;
        /// <summary>
        /// Dimensions for the header area, containing time range highrange -> nextday lowrange.
        /// For example 0-23 (23, 75x0)
        /// </summary>
        private Size m_headerDim;
        /// <summary>
        /// This bitmap contains the bitmap representing the header area
        /// </summary>
        private Bitmap m_header;
        /// <summary>
        /// This constaints the dimensions for the labels that refer to the different
        /// schedule blocks in each row
        /// </summary>
        private Size m_labelDim;
        /// <summary>
        /// This bitmap represent the label names for each schedule block
        /// </summary>
        private Bitmap m_label;

        /// <summary>
        /// Minimum width that the label listing needs to be in pixels
        /// </summary>
        private int m_minLabelWidth;

        /// <summary>
        /// Ensures threadsafe access into the below grid state
        /// </summary>
        private object m_gridLock = new object();
        /// <summary>
        /// This 2D multi dimensional array houses the state for each schedule
        /// dimensions: row(schedule) x columnIndex(block state)
        /// </summary>
        private Boolean[,] m_gridState;
        /// <summary>
        /// Stores the schedules
        /// </summary>
        private List<Schedule> m_scheduleList = new List<Schedule>();

        /// <summary>
        /// Ensures thread safe access into the section of code that performs updates
        /// based on user mouse inputs
        /// </summary>
        private Object m_mouseLock = new object();
        /// <summary>
        /// This attribute determines the grid mouse state
        /// </summary>
        private Boolean m_mouseDown;
        /// <summary>
        /// DownPoint indicates the grid coordinate where the mousedown activity occured (initial point)
        /// </summary>
        private Point m_downPoint = new Point(0, 0);
        /// <summary>
        /// NewPoint indicates the state of the point at the m_downPoint
        /// </summary>
        private Boolean m_newPointState;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region define local constants/read strings from resource file based on language
        private String Local_ScheduleLabel = Properties.Resources.SchedGridTitle;
        #endregion

        #region member field that must be declared after the Local resource string
        #region default dimension values
        /// <summary>
        /// Height of a schedule block in pixels
        /// </summary>
        private Int32 m_blockHeight = DEFAULT_BLOCK_HEIGHT;
        /// <summary>
        /// Minimum height of a schedule block in pixels
        /// </summary>
        private Int32 m_minBlockHeight = MIN_BLOCK_HEIGHT;
        /// <summary>
        /// Minimum width of a schedule block in pixels
        /// </summary>
        private Int32 m_minBlockWidth = DEFAULT_BLOCK_WIDTH;
        /// <summary>
        /// Granularity, default is one hour
        /// </summary>
        private int m_granularity = DEF_GRANULARITY;
        /// <summary>
        /// Width of a schedule block
        /// </summary>
        private int m_colWidth = DEFAULT_BLOCK_WIDTH;
        /// <summary>
        /// This coordinate indicates where the grid starts coordinates (0,0)
        /// NOTE* this has nothing to do with the controls coordinates directly.
        /// This has to do specifically with the grid's bitmap compared to the
        /// label's bitmap coordinates.
        /// </summary>
        private Point m_gridOrigin = new Point(0, 0);
        #endregion
        #region default fill colour values
        /// <summary>
        /// Default color for the border surrounding a schedule block is black
        /// </summary>
        private Color m_blockBorder = System.Drawing.Color.FromName(DEF_BORDER);
        /// <summary>
        /// default color for a respective true schedule block = green
        /// </summary>
        private Color m_blockFill = System.Drawing.Color.FromName(DEF_FILL);
        /// <summary>
        /// Default color for a respective false schedule block = yellow
        /// </summary>
        private Color m_blockClear = Color.FromName(DEF_CLEAR);
        /// <summary>
        /// Default color scheme for when there are no schedules
        /// </summary>
        private Color m_blockNoScheduleColor = Color.FromName(DEF_NO_SCHEDULE);
        #region block border width
        private int m_blockBorderWidth = DEFAULT_BORDER_WIDTH;
        #endregion        
        #endregion
        #region header properties
        /// <summary>
        /// Header coordinates (0,0)
        /// </summary>
        private Point m_headerOrigin = new Point(0, 0);
        /// <summary>
        /// Header text color = black
        /// </summary>
        private Color m_headerTextColor = System.Drawing.Color.FromName(DEF_HDR_TEXT_CLR);
        #endregion
        #region label properties
        /// <summary>
        /// Labels coordinates (0,0)
        /// </summary>
        private Point m_labelOrigin = new Point(0, 0);
        /// <summary>
        /// Label text color = black
        /// </summary>
        private Color m_labelTextColor = System.Drawing.Color.FromName(DEF_LABEL_TEXT_CLR);
        #endregion
        #endregion

        #region constructor 
        /// <summary>
        /// Default empty constructor
        /// </summary>
        public RCScheduleGrid2()
        {
            InitializeComponent();
        }
        #endregion

        #region public access methods
        #region controls appearance and data access methods
        /// <summary>
        /// Checks to see whether the current schedule contained within the grid is valid
        /// </summary>
        [Browsable(false)]
        public Boolean IsValidSchedule
        {
            get
            {
                // Grid edits are written into the schedules first, so validation sees the current
                // on-screen state.
                UpdateScheduleWithGridState();
                foreach (Schedule schedule in m_scheduleList)
                {
                    if (!schedule.IsValidSchedule)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        #region control appearance        
        /// <summary>
        /// Color for the border surrounding each schedule block
        /// </summary>
        [Category("Appearance"), Browsable(true),
        DefaultValue(typeof(Color), DEF_BORDER)]
        public Color BlockBorderColor
        {
            get { return this.m_blockBorder; }
            set
            {
                this.m_blockBorder = value;
                this.UpdateControlAppearance();
            }
        }

        /// <summary>
        /// Color of the block to be displayed when it is True
        /// </summary>
        [Category("Appearance"), Browsable(true),
        DefaultValue(typeof(Color), DEF_FILL)]
        public Color BlockFillColor
        {
            get { return this.m_blockFill; }
            set
            {
                this.m_blockFill = value;
                this.UpdateControlAppearance();
            }
        }

        /// <summary>
        /// Color of the block when it is false
        /// </summary>
        [Category("Appearance"), Browsable(true),
         DefaultValue(typeof(Color), DEF_CLEAR)]
        public Color BlockClearColor
        {
            get { return this.m_blockClear; }
            set
            {
                this.m_blockClear = value;
                this.UpdateControlAppearance();
            }
        }

        /// <summary>
        /// Color of the block that is displayed when there is no schedule available.
        /// </summary>
        [Category("Appearance"), Browsable(true),
         DefaultValue(typeof(Color), DEF_NO_SCHEDULE)]
        public Color BlockNoScheduleColor
        {
            get { return m_blockNoScheduleColor; }
            set
            {
                this.m_blockNoScheduleColor = value;
                this.UpdateControlAppearance();
            }
        }        

        /// <summary>
        /// Determines the header text color
        /// </summary>
        [Category("Appearance"), Browsable(true),
        DefaultValue(typeof(Color), DEF_HDR_TEXT_CLR)]
        public Color HeaderTextColor
        {
            get { return this.m_headerTextColor; }
            set
            {
                this.m_headerTextColor = value;
                this.UpdateControlAppearance();
            }
        }

        #region dimensions
        /// <summary>
        /// Minimum width of the label column (possilby the right half of the control) in pixels, a constant value in pixels.
        /// This defines the width of the label column.
        /// NOTE* There are still a few unpreventable cases where some labels might be cut off when displayed by 1 pixel.
        /// </summary>
        [Category("Dimensions"), Browsable(true),
        DefaultValue(DEF_MIN_LABEL_WIDTH)]
        public int MinLabelWidth
        {
            get
            {
                return this.m_minLabelWidth;
            }
            set
            {
                // Unlike the other dimension setters, this one neither range-checks nor relayouts.
                // The value takes effect at the next dimension update.
                this.m_minLabelWidth = value;
            }
        }
        #endregion

        #region borders
        /// <summary>
        /// Thickness of the border defined by an integer value.
        /// 1-2 works well.
        /// </summary>
        [Category("Appearance"), Browsable(true),
        DefaultValue(DEFAULT_BORDER_WIDTH)]
        public int BorderWidth
        {
            get
            {
                return this.m_blockBorderWidth;
            }
            set
            {
                if (value >= MIN_BORDER_WIDTH && value <= MAX_BORDER_WIDTH)
                {
                    this.m_blockBorderWidth = value;
                    this.UpdateControlAppearance();
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException(String.Format("Invalid Border Width. Must be in range: [{0}:{1}]",
                        MIN_BORDER_WIDTH, MAX_BORDER_WIDTH));
                }
            }
        }
        #endregion

        #region block dimensions
        /// <summary>
        /// Gets/sets the minimum block height for the overal grid/label table structre.
        /// The block height will be the maximum font height in ththe label table or the
        /// minimum block height value where the font height does not exceed the minimum block height value.
        /// </summary>
        [Category("Dimensions"), Browsable(true),
        DefaultValue(DEFAULT_BLOCK_HEIGHT)]
        public int MinBlockHeight
        {
            get
            {
                return this.m_minBlockHeight;
            }
            set
            {
                if (value >= MIN_BLOCK_HEIGHT && value <= MAX_BLOCK_HEIGHT)
                {
                    this.UpdateScheduleWithGridState();
                    this.m_minBlockHeight = value;
                    this.UpdateControlDimensions();
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException(String.Format("Invalid Block Height. Must be in range: [{0}:{1}]",
                        MIN_BLOCK_HEIGHT, MAX_BLOCK_HEIGHT));
                }
            }
        }

        [Category("Dimensions"), Browsable(true),
        DefaultValue(DEFAULT_BLOCK_WIDTH)]
        public int MinBlockWidth
        {
            get
            {
                return this.m_minBlockWidth;
            }
            set
            {
                if (value >= MIN_BLOCK_WIDTH && value <= MAX_BLOCK_WIDTH)
                {
                    this.UpdateScheduleWithGridState();
                    this.m_minBlockWidth = value;
                    this.UpdateControlDimensions();
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException(String.Format("Invalid Minium Block Width. Must be in range: [{0}:{1}]",
                        MIN_BLOCK_WIDTH, MAX_BLOCK_WIDTH));
                }
            }
        }
        #endregion

        /// <summary>
        /// granularity is a value in minutes, where 60 minutes is one hour, and 1440 is a full day.
        /// </summary>
        [Category("Dimensions"), Browsable(true),
        DefaultValue(DEF_GRANULARITY)]
        public int Granularity
        {
            get
            {
                return this.m_granularity;
            }
            set
            {
                if (verifyGranularity(value))
                {
                    this.UpdateScheduleWithGridState();
                    this.m_granularity = value;
                    this.UpdateControlDimensions();
                }
                else
                {
                    throw new System.ArgumentException(String.Format("Invalid Granularity. Must be in range: " +
                    "[{0}:{1}] and be a multiple of {2} and a factor of {3}.", MIN_GRANULARITY, MAX_GRANULARITY,
                    MIN_GRANULARITY, MAX_GRANULARITY));
                }
            }
        }
        #endregion
        #region control data
        /// <summary>
        /// Indicates the number of schedules contained in this element.
        /// </summary>
        [Browsable(false)]
        public int NumOfSchedules
        {
            get
            {
                return m_numOfRows;
            }
        }

        /// <summary>
        /// Gets or sets the current schedule set contained in the grid.
        /// The schedule are cloned upon get and set.
        /// </summary>
        [Browsable(false)]
        public Schedule[] ScheduleList
        {
            get
            {                
                // Pending clicks and drags are pushed back into the schedules before they are
                // cloned, so the result reflects what is on screen.
                UpdateScheduleWithGridState();
                List<Schedule> cloneList = new List<Schedule>();
                foreach (Schedule schedule in m_scheduleList)
                {
                    cloneList.Add((Schedule)schedule.Clone());
                }
                return cloneList.ToArray();
            }
            set
            {
                // Lengths from 0 to 50 are accepted. The list is replaced with clones, so later
                // edits in the grid do not alter the caller's objects.
                if (value.Length >= MIN_NUM_OF_SCHEDULES && value.Length <= MAX_NUM_OF_SCHEDULES)
                {
                    m_scheduleList.Clear();
                    foreach (Schedule schedule in value)
                    {
                        this.m_scheduleList.Add((Schedule)schedule.Clone());
                    }

                    if (HasSchedules())
                    {
                        // A new row count, block height, label size or grid size requires a full
                        // rebuild. Otherwise only the state and the drawing are refreshed.
                        if (UpdateDimensionsRequired(value))
                        {
                            this.UpdateControlDimensions();
                        }
                        else
                        {
                            this.UpdateControlContents();
                        }
                    }
                    else
                    {
                        // With zero schedules the dimensions are always recomputed, so the grid
                        // shrinks to its one-row placeholder.
                        this.UpdateControlDimensions();
                    }
                }
                else
                {
                    throw new System.ArgumentException(String.Format("Invalid number of schedules. Must be in range: [{0},{1}]",
                        MIN_NUM_OF_SCHEDULES, MAX_NUM_OF_SCHEDULES));
                }//end else block
            }//end set
        }

        #endregion
        #endregion

        #region inherited overrides
        /// <summary>
        /// By overriding the font property we can then update the controls dimensions
        /// to match the given font
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                UpdateScheduleWithGridState();
                base.Font = value;
                // Any font change remeasures labels and the header, so the whole layout is
                // rebuilt.
                UpdateControlDimensions();
            }
        }
        #endregion        
        #endregion

        #region abstract class Schedule
        /// <summary>
        /// This abstract class provides a common interfact to implement different
        /// schedule types.
        /// </summary>
        public abstract class Schedule : ICloneable
        {
            #region members
            /// <summary>
            /// Title associated with this schedule
            /// </summary>
            private String m_title;
            #endregion

            #region constructors
            public Schedule(String title) : this(title, null) { }

            public Schedule(String title, Object scheduleInfo)
            {
                this.m_title = title;
                this.m_scheduleInfo = scheduleInfo;
            }
            #endregion

            #region properties
            /// <summary>
            /// The title of the schedule
            /// </summary>
            public String ScheduleTitle
            {
                get { return this.m_title; }
                set { this.m_title = value; }
            }

            /// <summary>
            /// Protect accessor that hides whether this schedule is true or false
            /// </summary>
            protected object m_scheduleInfo;

            /// <summary>
            /// Indicates whether the underlying schedule is complete or not
            /// </summary>
            public bool HasScheduleInfo
            {
                get
                {
                    if (m_scheduleInfo != null)
                        return true;
                    else
                        return false;
                }
            }
            #endregion

            #region abstract operations
            /// <summary>
            /// This method must be implemented by all subclasses of this abstract class.
            /// performs the task of converting a schedule into a bitmap representation
            /// that shall be displayed in the grid.
            /// </summary>
            /// <returns>A bitmap representation of the schedule</returns>
            public abstract Boolean[] GetBitmapRepresentation();

            /// <summary>
            /// This method must be implemented by all subclasses of this abstract class.
            /// Performs the task of converting a bitmap representation of a grid row
            /// into a valid schedule.
            /// </summary>
            /// <param name="bitmap">A bitmap representation of a grid row</param>
            public abstract void UpdateWithBitmapRepresentation(Boolean[] bitmap);

            /// <summary>
            /// Clones the current schedule based on the subclass implementations.
            /// </summary>
            /// <returns></returns>
            public abstract object Clone();

            /// <summary>
            /// Checks to see if this is a valid schedule
            /// </summary>
            public abstract bool IsValidSchedule
            {
                get;
            }
            #endregion
        }
        #endregion

        #region private attributes

        #region verification methods
        /// <summary>
        /// Performs verification on the given granularity based on user defined minimum constraints
        /// </summary>
        /// <param name="granularity"></param>
        /// <returns></returns>
        private static bool verifyGranularity(System.Int32 granularity)
        {
            // Accepted values must be multiples of 15 that also divide 1440, for example 15, 30,
            // 45, 60, 90, 120, 180, 240, 360, 480, 720 and 1440. Any other value would leave a
            // partial column at the end of the day.
            if (granularity >= MIN_GRANULARITY && granularity <= MAX_GRANULARITY &&
                granularity % RCScheduleGrid2.MIN_GRANULARITY == 0 &&
                RCScheduleGrid2.MAX_GRANULARITY % granularity == 0)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region painting and rendering methods     
        /// <summary>
        /// Calculates the dimensions required to draw a string based on the defined font/family
        /// </summary>
        /// <param name="font"></param>
        /// <param name="testStr"></param>
        /// <returns></returns>
        private static Size CalcFontSize(Font font, String testStr)
        {
            Bitmap bitmap = null;
            Graphics graph = null;
            Size stringDim = new Size(0, 0);
            try
            {
                bitmap = new Bitmap(1, 1);
                graph = Graphics.FromImage(bitmap);
                graph.PageUnit = GraphicsUnit.Pixel;

                //calculate the size of the string
                stringDim = graph.MeasureString(testStr, font).ToSize();
            }
            catch (Exception) { }
            finally
            {
                if (graph != null)
                {
                    graph.Dispose();
                }
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }
            return stringDim;
        }

        /// <summary>
        /// This method takes the given coordinate of the grids control area
        /// and translates it into a valid grid coordinate (the index of a given block).
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        private Point GetGridCoordinate(Point location, int colWidth, int rowHeight)
        {
            // The division is floored, so positions left of or above the grid origin produce
            // negative indices, and positions past the grid produce out-of-range indices. The
            // grid-state accessors catch and log those rather than throwing.
            int col = (int)Math.Floor((double)(location.X - this.m_gridOrigin.X) / colWidth);
            int row = (int)Math.Floor((double)(location.Y - this.m_gridOrigin.Y) / rowHeight);
            return new Point(col, row);
        }

        /// <summary>
        /// Calculates the number of schedule blocks based on the current granularity and
        /// other block settings/defaults.
        /// NOTE* All values must be updated prior to use in the dimension updater methods.
        /// </summary>
        /// <param name="granularity"></param>
        private void InitGridRow(int granularity)
        {
            this.m_numOfCols = MAX_GRANULARITY / granularity;
            // Same width formula as SetDimensions. The multiplication happens before the division,
            // so 6*96/24 yields 24 and no precision is lost to integer truncation.
            this.m_colWidth = this.m_minBlockWidth * MAX_NUM_OF_SCHEDULE_BLOCKS / this.m_numOfCols;
            this.m_granularity = granularity;
        }

        /// <summary>
        /// Creates a block that represents a grid coordinate addressible by a column index and a 
        /// row index (the schedule)
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private Rectangle DeriveRec(int x, int y)
        {
            // One pixel is taken off each dimension so neighbouring blocks do not share their
            // outline edge.
            return new Rectangle(x * m_colWidth, y * m_blockHeight, m_colWidth - 1, m_blockHeight - 1);
        }

        #region painting implementation
        /// <summary>
        /// Draws the grid based on the set of schedules
        /// </summary> 
        private void DrawGrid(Bitmap bitmap, int rowCount, int columnCount)
        {
            Graphics gr = null;
            try
            {
                gr = Graphics.FromImage(bitmap);
                if (HasSchedules())
                {
                    //ignoring the steps for the hour values draw the schedule in the grid.
                    for (int y = 0; y < rowCount; y++)
                    {
                        for (int x = 0; x < columnCount; x++)
                        {
                            DrawScheduleBlock(gr, x, y, this.GetGridState(x, y));
                        }
                    }
                }
                else
                {
                    gr.PageUnit = GraphicsUnit.Pixel;
                    // With no schedules, only a 5-pixel strip at the top of the grid bitmap is
                    // filled. The grid bitmap itself is still one block high.
                    gr.FillRectangle(new System.Drawing.SolidBrush(this.m_blockNoScheduleColor), new System.Drawing.Rectangle(0, 0, bitmap.Width, 5));
                    this.Invalidate();
                }

            }
            catch (Exception) { }
            finally
            {
                if (gr != null)
                {
                    gr.Dispose();
                }
            }
        }

        /// <summary>
        /// Constructs the bitmap representing the grid and then draws its state
        /// on the control
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="size"></param>
        private void BuildGrid(Point origin, Size size, int rowCount, int columnCount)
        {
            this.m_gridOrigin = origin;
            this.m_grid = new Bitmap(size.Width, size.Height);

            DrawGrid(m_grid, rowCount, columnCount);
        }

        /// <summary>
        /// Constructs the bitmap representing the grid and the draws its state
        /// on to the control
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="size"></param>
        /// <param name="scheduleList"></param>
        private void BuildGrid(Point origin, Size size, int rowCount, int columnCount,
            Schedule[] scheduleList)
        {
            this.m_gridOrigin = origin;
            this.m_grid = new Bitmap(size.Width, size.Height);

            //if there are some schedules, update the grid state
            if (scheduleList != null && scheduleList.Length > 0)
            {
                UpdateGridState(scheduleList);
            }

            DrawGrid(m_grid, rowCount, columnCount);
        }

        /// <summary>
        /// This method updates the locally maintained grid bitmap
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="state"></param>
        private void UpdateGrid(int x, int y, Boolean state)
        {
            Graphics gr = null;
            try
            {
                gr = Graphics.FromImage(this.m_grid);
                DrawScheduleBlock(gr, x, y, state);
            }
            catch (Exception e)
            {
                LOG.ERROR(true, "Could not obtain a Graphics object for the Grid bitmap:", e.ToString());
            }
            finally
            {
                if (gr != null)
                {
                    gr.Dispose();
                }
            }
        }

        /// <summary>
        /// Draws the schedule
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="state"></param>
        private void DrawScheduleBlock(Graphics graph, int x, int y, Boolean state)
        {
            graph.PageUnit = GraphicsUnit.Pixel;
            Rectangle blockRegion = DeriveRec(x, y);
            if (state)
            {
                graph.FillRectangle(new SolidBrush(this.m_blockFill), blockRegion);
                graph.DrawRectangle(new Pen(this.m_blockBorder, this.m_blockBorderWidth), blockRegion);
            }
            else
            {
                SolidBrush brush = new SolidBrush(this.m_blockClear);
                graph.FillRectangle(brush, blockRegion);
                graph.DrawRectangle(new Pen(this.m_blockBorder, this.m_blockBorderWidth), blockRegion);
            }
            this.Invalidate();
        }
        #endregion

        #region grid state initialization/updates/accessor methods
        /// <summary>
        /// Resizes the 2D array to have the required number of schedule blocks 
        /// </summary>
        /// <param name="numOfSchedules"></param>
        private void InitGridState(int numOfRows, int numOfColumns)
        {
            lock (m_gridLock)
            {
                // The array is indexed [column, row], the reverse of the parameter order. Every
                // reader and writer of m_gridState uses x (column) first and y (row) second, so
                // this ordering must be kept consistent everywhere.
                this.m_gridState = new bool[numOfColumns, numOfRows];
            }
        }

        /// <summary>
        /// This method takes a list of schedules and updates the underlying
        /// 2D array state.
        /// </summary>
        /// <param name="scheduleList"></param>
        private void UpdateGridState(Schedule[] scheduleList)
        {
            lock (m_gridLock)
            {
                // This iterates m_numOfRows rather than scheduleList.Length. The list is expected
                // to hold at least that many schedules, and each schedule's bitmap must have at
                // least m_numOfCols entries.
                for (int row = 0; row < m_numOfRows; row++)
                {
                    // A schedule without info shows as an all-false row instead of asking it for a
                    // bitmap.
                    if (scheduleList[row].HasScheduleInfo)
                    {
                        Boolean[] schedule = scheduleList[row].GetBitmapRepresentation();
                        for (int col = 0; col < m_numOfCols; col++)
                        {
                            this.m_gridState[col, row] = schedule[col];
                        }
                    }
                    else
                    {
                        for (int col = 0; col < m_numOfCols; col++)
                        {
                            this.m_gridState[col, row] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles updating the grids state. If not successfully updated
        /// state is not changed.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="state"></param>
        private void SetGridState(int x, int y, Boolean state)
        {
            lock (m_gridLock)
            {
                try
                {
                    m_gridState[x, y] = state;
                }
                catch (Exception e)
                {
                    LOG.ERROR(true, "Exception when updating grid state, grid ref({0},{1}):{2}",
                        x.ToString(), y.ToString(), e.ToString());
                }
            }
        }

        /// <summary>
        /// Toggles the state of a grid state given an index.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        private void ToggleGridState(int x, int y)
        {
            lock (m_gridLock)
            {
                try
                {
                    this.m_gridState[x, y] = !this.m_gridState[x, y];
                }
                catch (Exception e)
                {
                    LOG.ERROR(true, "Exception when updating grid state, grid ref({0},{1}):{2}",
                        x.ToString(), y.ToString(), e.ToString());
                }
            }
        }

        /// <summary>
        /// Retrieves a particular index on in the grid bitmap
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private Boolean GetGridState(int x, int y)
        {
            lock (this.m_gridLock)
            {
                try
                {
                    // An out-of-range index is logged and read as false. Because of this, a click
                    // outside the grid still reaches ToggleGridState and UpdateGrid with the same
                    // index.
                    return this.m_gridState[x, y];
                }
                catch (Exception e)
                {
                    LOG.ERROR(true, "Exception when getting grid state, grid ref({0},{1}):{2}",
                        x.ToString(), y.ToString(), e.ToString());
                }
                return false;
            }
        }
        #endregion

        #region header operations
        /// <summary>
        /// Draws the header given the bitmap to draw on, and a font
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="font"></param>
        /// <param name="origin"></param>
        /// <param name="size"></param>
        private void DrawHeader(Bitmap bitmap, Font font, Color textColour)
        {
            Graphics graph = null;
            try
            {
                SolidBrush brush = new SolidBrush(textColour);
                StringFormat strformat = new StringFormat();
                strformat.FormatFlags = StringFormatFlags.DisplayFormatControl;

                // The header always shows 24 hour marks, whatever the granularity. Each label sits
                // at a fixed fraction of the width: 576 pixels gives one label every 24 pixels.
                int stepWidth = (bitmap.Width / 24);
                graph = Graphics.FromImage(bitmap);
                for (int i = 0; i <= 23; i++)
                {
                    graph.DrawString(i.ToString(), font, brush, i * stepWidth, 0, strformat);
                }
            }
            catch (Exception e)
            {
                LOG.ERROR(true, "Could not draw header: {0}", e.ToString());
            }
            finally
            {
                if (graph != null)
                {
                    graph.Dispose();
                }
            }
        }

        /// <summary>
        /// This method constructs and re-draws the header area
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="size"></param>
        /// <param name="font"></param>
        private void BuildHeader(Point origin, Size size, Font font, Color textColour)
        {
            this.m_headerOrigin = origin;
            this.m_header = new Bitmap(size.Width, size.Height);
            DrawHeader(this.m_header, font, textColour);
        }
        #endregion

        #region labels operations
        /// <summary>
        /// Draws the supplied labels
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="headerHeight"></param>
        /// <param name="font"></param>
        private void DrawLabels(Bitmap bitmap, int headerHeight, Font font, Color textColour, String[] labels)
        {
            Graphics graph = null;
            try
            {
                SolidBrush brush = new SolidBrush(textColour);
                StringFormat strformat = new StringFormat();
                strformat.FormatFlags = StringFormatFlags.DisplayFormatControl;

                graph = Graphics.FromImage(bitmap);
                graph.Clear(Color.Transparent);

                graph.DrawString(this.Local_ScheduleLabel, font, brush, 0, 0, strformat);
                if (HasSchedules())
                {
                    // This divides by labels.Length. It runs only when HasSchedules is true, and
                    // SetDimensions sizes the label bitmap as header height plus rows times block
                    // height, so each label lands on its own row.
                    int rowHeight = (bitmap.Height - headerHeight) / labels.Length;
                    for (int row = 0; row < labels.Length; row++)
                    {
                        graph.DrawString(labels[row], font, brush, 0, headerHeight + rowHeight * row, strformat);
                    }
                }
            }
            catch (Exception e)
            {
                LOG.ERROR(true, "Could not draw labels: {0}", e.ToString());
            }
            finally
            {
                if (graph != null)
                {
                    graph.Dispose();
                }
            }
        }

        /// <summary>
        /// This method builds the bitmap and draws the labels
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="size"></param>
        /// <param name="headerHeight"></param>
        /// <param name="font"></param>
        private void BuildLabels(Point origin, Size size, int headerHeight, Font font, Color textColour, String[] labels)
        {
            this.m_labelOrigin = origin;
            this.m_label = new Bitmap(size.Width, size.Height);
            DrawLabels(this.m_label, headerHeight, font, textColour, labels);
        }
        #endregion
        #endregion

        #region mouse event handlers
        /// <summary>
        /// This method handles mouse down events.
        /// Both mouse move/down set the mouse state and anchor event to
        /// mouse down event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            lock (this.m_mouseLock)
            {
                if (HasSchedules())
                {
                    this.m_mouseDown = true;
                    // Mouse events give control coordinates. The translation subtracts
                    // m_gridOrigin, which is offset by the label width and the header height.
                    this.m_downPoint = GetGridCoordinate(e.Location, this.m_colWidth, this.m_blockHeight);
                    // The new state is captured before the toggle. The whole drag then paints
                    // every block it crosses with this one value rather than toggling each block.
                    this.m_newPointState = !GetGridState(m_downPoint.X, m_downPoint.Y);
                    ToggleGridState(this.m_downPoint.X, this.m_downPoint.Y);
                    UpdateGrid(this.m_downPoint.X, this.m_downPoint.Y, this.m_newPointState);
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// This method handles mouseup events.
        /// mouseup changes the state of the mouse and updates grid
        /// state with last point having one block granularity.
        /// For example, the intent is: Aligns sweep to move one block
        /// at a time.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            lock (this.m_mouseLock)
            {
                if (HasSchedules())
                {
                    this.m_mouseDown = false;
                    Point nextPoint = this.GetGridCoordinate(e.Location, this.m_colWidth, this.m_blockHeight);
                    // If the release lands on the block that was pressed, that block was already
                    // toggled on mouse down. Setting it again here would be harmless but
                    // redundant, so it is skipped.
                    if (nextPoint != this.m_downPoint)
                    {
                        this.SetGridState(nextPoint.X, nextPoint.Y, this.m_newPointState);
                        this.UpdateGrid(nextPoint.X, nextPoint.Y, this.m_newPointState);
                    }
                }
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Mouse move listener. If the mouse is moved down it will check to see if the -
        /// coordinate where the mouse is currently located is not changed from the previous
        /// move, via the m_downPoint attribute.
        /// This ensures that when hovering on the same block, it does not iteratively fire grid state updates,
        /// but only when a new block has been covered, and the state of the new block covered is not equal
        /// to the old block.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            lock (this.m_mouseLock)
            {
                if (HasSchedules())
                {
                    if (this.m_mouseDown)
                    {
                        Point nextPoint = this.GetGridCoordinate(e.Location, this.m_colWidth, this.m_blockHeight);
                        Boolean newPointState = this.GetGridState(nextPoint.X, nextPoint.Y);

                        // Only blocks that differ from the drag's target state are written.
                        // Hovering over a block that already has that state causes no redraw.
                        if (newPointState != this.m_newPointState)
                        {
                            this.SetGridState(nextPoint.X, nextPoint.Y, this.m_newPointState);
                            this.m_downPoint = nextPoint;
                            this.UpdateGrid(nextPoint.X, nextPoint.Y, this.m_newPointState);
                        }
                    }
                }
            }
            base.OnMouseMove(e);
        }
        #endregion

        #region inherited processors
        /// <summary>
        /// Overridden to initialize the control on load since we are aware of
        /// our font dimensions.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Layout is done after load because it depends on font measurements of the control's
            // actual Font.
            InitializeControl();
        }

        /// <summary>
        /// On event paint we redraw each bitmap
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Nothing is drawn until all three bitmaps exist, which happens from OnLoad onwards.
            if (m_grid != null && m_header != null
                && m_label != null)
            {
                e.Graphics.DrawImage(m_header, m_headerOrigin);
                e.Graphics.DrawImage(m_label, m_labelOrigin);
                e.Graphics.DrawImage(m_grid, m_gridOrigin);
            }
            else
            {
                LOG.WARN(true, "Could not paint control, one or more components are null!");
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region method calculators        
        /// <summary>
        /// This method determines the maximum width of the
        /// schedule label region.
        /// </summary>
        /// <param name="labels"></param>
        /// <param name="font"></param>
        /// <returns></returns>
        private Size CalcMaximumLabelSize(int minWidth, String[] labels, Font font)
        {
            if (labels != null && labels.Length != 0)
            {
                int maxWidth = minWidth;
                int maxHeight = 0;

                Bitmap bitmap = null;
                Graphics graph = null;

                Size strDim = new Size(0, 0);

                try
                {
                    bitmap = new Bitmap(1, 1);
                    graph = Graphics.FromImage(bitmap);
                    graph.PageUnit = System.Drawing.GraphicsUnit.Pixel;

                    foreach (String label in labels)
                    {
                        strDim = graph.MeasureString(label, font).ToSize();
                        if (strDim.Width > maxWidth)
                        {
                            maxWidth = strDim.Width;
                        }
                        if (strDim.Height > maxHeight)
                        {
                            maxHeight = strDim.Height;
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.ERROR(true, "Could not determine maximum label size: {0}", e.ToString());
                }
                finally
                {
                    if (graph != null)
                    {
                        graph.Dispose();
                    }
                }
                return new Size(maxWidth, maxHeight);
            }
            else
            {
                return new Size(0, 0);
            }
        }

        /// <summary>
        /// This method indicates whether the grid has contents or not
        /// </summary>
        /// <returns></returns>
        private bool HasSchedules()
        {
            if (m_numOfRows > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method determines the block height given a default minimum block height
        /// and a set of user entered labels.
        /// </summary>
        /// <param name="labels"></param>
        /// <param name="minBlockHeight"></param>
        /// <returns></returns>
        private int DetermineBlockHeight(Font font, String[] labels, int minBlockHeight)
        {
            // Rows grow to fit the tallest label. With a minimum of 12 and a font whose text
            // measures 15 pixels high, each row becomes 15 pixels.
            Size maxLabelSize = CalcMaximumLabelSize(this.m_minLabelWidth, labels, font);
            if (maxLabelSize.Height > minBlockHeight)
            {
                return maxLabelSize.Height;
            }
            return minBlockHeight;
        }

        /// <summary>
        /// Calculates the dimensions of the labels
        /// </summary>
        /// <param name="headerHeight"></param>
        /// <param name="blockHeight"></param>
        /// <returns></returns>
        private Size DetermineLabelDim(Font font, String[] labels,
            int blockHeight, int headerHeight, int numOfRows)
        {
            return new Size(CalcMaximumLabelSize(this.m_minLabelWidth, labels, font).Width,
                blockHeight * numOfRows + headerHeight);
        }

        /// <summary>
        /// returns a string array of a list of schedules.
        /// </summary>
        /// <param name="scheduleList"></param>
        /// <returns></returns>
        private String[] GetLabelsFromScheduleList(Schedule[] scheduleList)
        {
            if (scheduleList.Length != 0)
            {
                String[] labels = new String[scheduleList.Length];
                for (int i = 0; i < scheduleList.Length; i++)
                {
                    labels[i] = scheduleList[i].ScheduleTitle;
                }
                return labels;
            }
            else
            {
                return new String[0];
            }
        }
        #endregion

        #region dimension operations              
        /// <summary>
        /// This method updates the dimensions of the overall control
        /// </summary>
        private void SetDimensions(int granularity,
            int minBlockWidth, int minBlockHeight, List<Schedule> scheduleList,
            Font font, String headerTitle)
        {
            #region generate grid dimensions
            // Granularity always divides 1440 because of verifyGranularity. The column count is
            // therefore exact: 60 gives 24 columns, 15 gives 96, and 1440 gives 1.
            this.m_numOfCols = MAX_GRANULARITY / granularity;
            // Column width scales so that the whole grid keeps the pixel width of 96 minimum-width
            // blocks. For example, a minimum block width of 6 at 60-minute granularity gives 24
            // columns of 6*96/24 = 24 pixels, or 576 pixels in total. At 15 minutes it gives 96
            // columns of 6 pixels, the same total width.
            this.m_colWidth = minBlockWidth * MAX_NUM_OF_SCHEDULE_BLOCKS / this.m_numOfCols;
            this.m_numOfRows = scheduleList.Count;
            #endregion

            #region generate header dimensions
            // Header height is measured using the digits together with the title text, so it is
            // tall enough for both the hour numbers and the title.
            int headerHeight = RCScheduleGrid2.CalcFontSize(font, ("0123456789" + headerTitle)).Height;
            this.m_headerDim = new Size(m_numOfCols * m_colWidth, headerHeight);
            #endregion

            #region generate label dimensions
            //block height will be maximum between the given minBlockHeight and the maximum
            //of all the labels at least there is a value to work with if no labels are given
            this.m_blockHeight = DetermineBlockHeight(font, GetLabelsFromScheduleList(scheduleList.ToArray()),
                minBlockHeight);

            //determine the label dimensions based on the block height * numOfRows and the maximum
            //of the labels + schedule label
            String[] labels = GetLabelsFromScheduleList(scheduleList.ToArray());
            String[] newLabels;
            if (labels.Length > 0)
            {
                newLabels = new String[labels.Length + 1];
                // The title is included in the label width measurement because DrawLabels draws it
                // at the top of the same label bitmap.
                newLabels[0] = headerTitle;
                labels.CopyTo(newLabels, 1);
            }
            else
            {
                newLabels = new String[1];
                newLabels[0] = headerTitle;
            }
            // The label column width is the widest of the title, the schedule titles and
            // m_minLabelWidth. Its height covers the header plus every row.
            this.m_labelDim = DetermineLabelDim(this.Font, newLabels,
                m_blockHeight, headerHeight, m_numOfRows);
            #endregion

            #region generate grid dimensions
            if (HasSchedules())
            {
                this.m_gridDim = new Size(m_numOfCols * m_colWidth, m_numOfRows * this.m_blockHeight);
            }
            else
            {
                // Even with zero schedules the grid keeps one block of height, so the control
                // never collapses to the header alone.
                this.m_gridDim = new Size(m_numOfCols * m_colWidth, this.m_blockHeight);
            }
            #endregion
        }

        /// <summary>
        /// This method makes the calls to update the control
        /// </summary> 
        private void InitializeControl()
        {
            //update the dimension values
            this.SetDimensions(this.m_granularity, this.m_minBlockWidth, this.m_minBlockHeight,
                this.m_scheduleList, this.Font, this.Local_ScheduleLabel);

            // The state array must be reallocated before BuildGrid copies the schedules into it,
            // since the row and column counts may have changed.
            this.InitGridState(m_numOfRows, m_numOfCols);

            this.BuildLabels(new Point(0, 0), m_labelDim, m_headerDim.Height, this.Font, this.m_labelTextColor,
                GetLabelsFromScheduleList(this.m_scheduleList.ToArray()));

            this.BuildHeader(new Point(m_labelDim.Width, 0), m_headerDim, this.Font, this.m_headerTextColor);

            // The grid starts to the right of the label bitmap and below the header. This origin
            // is what GetGridCoordinate subtracts from mouse positions.
            this.BuildGrid(new Point(m_label.Width, m_headerDim.Height), m_gridDim, m_numOfRows, m_numOfCols,
                this.m_scheduleList.ToArray());
            //update the control dimensions to match the new bitmap dimensions
            this.Width = m_labelDim.Width + m_gridDim.Width;
            this.Height = m_headerDim.Height + m_gridDim.Height;
        }

        /// <summary>
        /// This method disposes of the bitmap and resets the bitmap origin
        /// and width/height
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="origin"></param>
        /// <param name="dim"></param>
        private void ClearBitmap(Bitmap bitmap, Point origin, Size dim)
        {
            if (bitmap != null)
            {
                bitmap.Dispose();
            }
            // These assignments change only the local copies of the parameters. The callers'
            // fields keep their values.
            origin = new Point(0, 0);
            dim = new Size(0, 0);
        }

        /// <summary>
        /// This method disposes of the grids bitmaps
        /// </summary>
        private void ClearBitmaps()
        {
            ClearBitmap(m_header, m_headerOrigin, m_headerDim);
            ClearBitmap(m_label, m_labelOrigin, m_labelDim);
            ClearBitmap(m_grid, m_gridOrigin, m_gridDim);
        }

        /// <summary>
        /// This method updates the dimensions of the control and
        /// the respective bitmaps.
        /// </summary>
        private void UpdateControlDimensions()
        {
            // Before OnLoad builds the bitmaps, property setters only store their values. The
            // layout is computed once on load.
            if (IsInitialized())
            {
                //dispose of the current bitmaps
                ClearBitmaps();
                //reinitialize
                InitializeControl();
            }
        }

        /// <summary>
        /// This method updates the contents of the grid
        /// </summary>       
        private void UpdateControlContents()
        {
            // Only the contents are refreshed here. This path is used when the row count and every
            // measured dimension are unchanged, so the existing bitmaps still fit.
            if (IsInitialized())
            {
                //update the grid state
                UpdateGridState(this.m_scheduleList.ToArray());

                //update the grid colors and pixels               
                UpdateControlAppearance();
            }
        }

        /// <summary>
        /// This method examines whether the control is initialized which
        /// requires bitmaps to be initialized.
        /// </summary>
        /// <returns></returns>
        private bool IsInitialized()
        {
            if (m_header != null
                && m_label != null
                && m_grid != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the appearance of the contro
        /// </summary>
        private void UpdateControlAppearance()
        {
            if (IsInitialized())
            {
                DrawHeader(m_header, this.Font, this.m_headerTextColor);
                DrawLabels(m_label, m_header.Height, this.Font, this.m_labelTextColor,
                    GetLabelsFromScheduleList(this.m_scheduleList.ToArray()));
                this.DrawGrid(m_grid, m_numOfRows, m_numOfCols);
            }
        }

        /// <summary>
        /// This method determines whether the control should update its dimensions
        /// </summary>
        /// <returns></returns>
        private Boolean UpdateDimensionsRequired(Schedule[] scheduleList)
        {
            //determine number of rows
            if (m_numOfRows != scheduleList.Length)
            {
                return true;
            }

            //determine block height
            if (m_blockHeight != DetermineBlockHeight(this.Font, GetLabelsFromScheduleList(scheduleList),
                m_minBlockHeight))
            {
                return true;
            }

            //determine label dimensions
            String[] labels = GetLabelsFromScheduleList(scheduleList);
            String[] newLabels;
            if (labels.Length > 0)
            {
                newLabels = new String[labels.Length + 1];
                newLabels[0] = Local_ScheduleLabel;
                labels.CopyTo(newLabels, 1);
            }
            else
            {
                newLabels = new String[1];
                newLabels[0] = this.Local_ScheduleLabel;
            }
            Size newLabelDim = DetermineLabelDim(this.Font, newLabels,
                m_blockHeight, m_headerDim.Height, m_numOfRows);
            if (newLabelDim != m_labelDim)
            {
                return true;
            }

            //determine grid dimensions
            Size newGridDim = new Size(0, 0);
            if (HasSchedules())
            {
                newGridDim = new Size(m_numOfCols * this.m_colWidth, this.m_numOfRows * this.m_blockHeight);
            }
            else
            {
                newGridDim = new Size(m_numOfCols * this.m_colWidth, m_blockHeight);
            }
            if (newGridDim != m_gridDim)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region update schedule state
        /// <summary>
        /// Given a particular row this method extract the current contents
        /// of the grid state (not the schedule state).
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private Boolean[] GetRowState(int row)
        {
            Boolean[] rowState = new bool[this.m_numOfCols];
            for (int col = 0; col < m_numOfCols; col++)
            {
                rowState[col] = m_gridState[col, row];
            }
            return rowState;
        }

        /// <summary>
        /// Iterates through the grid state and updates each of the schedules
        /// respectively.
        /// </summary>
        private void UpdateScheduleWithGridState()
        {
            lock (m_gridLock)
            {
                for (int i = 0; i < m_numOfRows; i++)
                {
                    // Each schedule receives a fresh array of m_numOfCols entries taken from its
                    // own row.
                    m_scheduleList[i].UpdateWithBitmapRepresentation(GetRowState(i));
                }
            }
        }
        #endregion
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // RCScheduleGrid2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RCScheduleGrid2";
            this.Size = new System.Drawing.Size(140, 11);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
