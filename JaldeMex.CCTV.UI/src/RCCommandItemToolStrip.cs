/*
 * Hosts tool strip items in a table-layout strip and turns their clicks, check changes and mouse
 * presses into command events that carry a command string, caller data and the item's cell
 * position. Each item added through Add or Insert gets a private ItemTag in its Tag property. That
 * tag holds an RCCommandItemArgs, a usable flag and optional commands for the checked and
 * unchecked states. SetCommandArgs rebuilds the tag whenever the command changes, and
 * GetCommandArgs refreshes the stored column, row and spans from the layout before handing the
 * args out. Item Click, MouseDown, MouseUp and, for checkable buttons, CheckedChanged pass through
 * private handlers to the protected On methods and then to the public events, so an item must be
 * added before SetCheckedItemCommands is called on it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;

using Galvoza.NetMedEx.Utility;



namespace JaldeMex.CCTV.UI {
    /// <summary>
    /// RCCommandItemToolStrip
    /// </summary>
    public class RCCommandItemToolStrip : ToolStrip {
        #region member variable
        /// <summary>
        /// Table settings cached in the constructor; every cell position and span read or write in
        /// this class goes through this object.
        /// </summary>
        private TableLayoutSettings m_tableLayout;
        private System.ComponentModel.IContainer components;



        /// <summary>
        /// Per-item state kept in ToolStripItem.Tag. The strip recognizes its own items only by
        /// finding this type there, so code that overwrites Tag removes the item from command
        /// events, SetCommandUsable and NumUsableCommands.
        /// </summary>
        private class ItemTag {
            public ItemTag(RCCommandItemArgs args) {
                ParamCheck.NotNull(args);
                m_args = args;
            }
            /// <summary>
            /// Used when the command changes: it carries over the state commands and the usable
            /// flag from the previous tag, so check behaviour and visibility state survive the new
            /// args.
            /// </summary>
            public ItemTag(ItemTag tag, RCCommandItemArgs args) {
                CommandWhenChecked = tag.CommandWhenChecked;
                CommandWhenUnchecked = tag.CommandWhenUnchecked;
                IsUsable = tag.IsUsable;
                m_args = args;
            }
            public RCCommandItemArgs Args {
                get { return m_args; }
            }
            public bool IsUsable {
                get { return m_isUsable; }
                set { m_isUsable = value; }
            }
            public bool IsCheckable {
                // An item counts as checkable once either state command is non-null. OnItemClick
                // then ignores its Click, and OnItemCheckedChanged raises the command instead.
                get { return m_cmdChecked != null || m_cmdUnchecked != null; }
            }
            public string CommandWhenChecked {
                get { return m_cmdChecked; }
                set { m_cmdChecked = value; }
            }
            public string CommandWhenUnchecked {
                get { return m_cmdUnchecked; }
                set { m_cmdUnchecked = value; }
            }
            private RCCommandItemArgs m_args;
            private string m_cmdChecked;
            private string m_cmdUnchecked;
            /// <summary>
            /// Starts true, so a newly added item with a non-null command counts in
            /// NumUsableCommands until SetCommandUsable turns it off.
            /// </summary>
            private bool m_isUsable = true;
        }
        #endregion

        #region public events

        /// <summary>
        /// delegater Event RCCommandItemClicked
        /// </summary>
        [Browsable(true)]
        [Category("Command Items")]
        public event RCCommandItemHandler CommandItemClicked {
            add {
                m_itemClickedEvent += value;
            }
            remove {
                m_itemClickedEvent -= value;
            }
        }
        /// <summary>
        /// delegater Event CommandItemMouseDown
        /// </summary>
        [Browsable(true)]
        [Category("Command Items")]
        public event RCCommandItemHandler CommandItemMouseDown {
            add {
                m_itemMouseDownEvent += value;
            }
            remove {
                m_itemMouseDownEvent -= value;
            }
        }
        /// <summary>
        /// delegater Event CommandItemMouseUp
        /// </summary>
        [Browsable(true)]
        [Category("Command Items")]
        public event RCCommandItemHandler CommandItemMouseUp {
            add {
                m_itemMouseUpEvent += value;
            }
            remove {
                m_itemMouseUpEvent -= value;
            }
        }

        /// <summary>
        /// Backing delegates for the public events. The Fire methods invoke them with the strip as
        /// sender and skip the call when no handler is attached.
        /// </summary>
        private event RCCommandItemHandler m_itemClickedEvent;
        private event RCCommandItemHandler m_itemMouseDownEvent;
        private event RCCommandItemHandler m_itemMouseUpEvent;


        #endregion

        #region constructors
        /// <summary>
        /// Contructor
        /// </summary>
        public RCCommandItemToolStrip() {
            InitializeComponent();

            // This must run before LayoutSettings is read, because ToolStrip returns
            // TableLayoutSettings only while LayoutStyle is Table; otherwise the cast below yields
            // null and every cell call would fail.
            LayoutStyle = ToolStripLayoutStyle.Table;
            m_tableLayout = this.LayoutSettings as TableLayoutSettings;
        }
        #endregion

        #region public functions
        /// <summary>
        /// Add : Add to Collection
        /// </summary>
        public void Add(ToolStripItem item, string command, object data) {
            // A column and row of -1 skip SetCellPosition in PrivInsert, which leaves placement to
            // the table layout, and spans of 1 make the item occupy a single cell.
            PrivInsert(-1, -1, 1, 1, item, command, data);
        }
        /// <summary>
        /// Insert : Insert to Collection
        /// </summary>
        /// <param name="column"></param>
        /// <param name="row"></param>
        /// <param name="item"></param>
        /// <param name="command"></param>
        /// <param name="data"></param>
        public void Insert(int column, int row, ToolStripItem item, string command, object data) {
            Insert(column, row, 1, 1, item, command, data);
        }
        /// <summary>
        /// Insert : Insert to Collection
        /// </summary>
        /// <param name="column"></param>
        /// <param name="row"></param>
        /// <param name="colSpan"></param>
        /// <param name="rowSpan"></param>
        /// <param name="item"></param>
        /// <param name="command"></param>
        /// <param name="data"></param>
        public void Insert(int column, int row, int colSpan, int rowSpan, ToolStripItem item, string command, object data) {
            PrivInsert(column, row, colSpan, rowSpan, item, command, data);
        }

        /// <summary>
        /// Insert : Insert to Collection
        /// </summary>
        public void Insert(RCCommandItemArgs commandItem) {
            // Only the values are unpacked: the passed args object itself is never stored, since
            // SetCommandArgs builds a new args object for the item.
            Insert(commandItem.Column, commandItem.Row, commandItem.ColumnSpan, commandItem.RowSpan, commandItem.Item, commandItem.Command, commandItem.Data);
        }
        /// <summary>
        /// RemoveAt
        /// </summary>
        /// <param name="column"></param>
        /// <param name="row"></param>
        public void RemoveAt(int column, int row) {
            // Looks the item up by its stored cell position. The Click and mouse handlers attached
            // in PrivInsert stay attached to the removed item.
            ToolStripItem itemToRemove = GetItemInCell(column, row);
            Items.Remove(itemToRemove);
        }
        /// <summary>
        /// SetToolTip
        /// </summary>
        /// <param name="item"></param>
        /// <param name="text"></param>
        public void SetToolTip(ToolStripItem item, string text) {
            // A null tooltip is stored as empty text; SetCommandArgs calls this with the item's
            // current text to normalise it. item must not be null.
            if (text == null) {
                text = string.Empty;
            }
            item.ToolTipText = text;
        }
        /// <summary>
        /// SetCommandUsable
        /// </summary>
        /// <param name="command"></param>
        /// <param name="usable"></param>
        public void SetCommandUsable(string command, bool usable) {
            // Every item whose Command equals command is affected, not just the first. Visible and
            // IsUsable change together, so a hidden item also drops out of NumUsableCommands.
            foreach (ToolStripItem item in Items) {
                ItemTag tag = item.Tag as ItemTag;
                if (tag == null || tag.Args == null || tag.Args.Command != command) {
                    continue;
                }
                item.Visible = usable;
                tag.IsUsable = usable;
            }
        }

        /// <summary>
        /// SetCheckedItemCommands
        /// </summary>
        /// <param name="item"></param>
        /// <param name="commandWhenChecked"></param>
        /// <param name="commandWhenUnchecked"></param>
        /// <param name="isChecked"></param>
        public void SetCheckedItemCommands(ToolStripButton item, string commandWhenChecked, string commandWhenUnchecked, bool isChecked) {
            item.CheckedChanged -= OnItemCheckedChanged;
            item.Checked = isChecked;
            // CheckOnClick makes each click toggle Checked, and once the handler is attached that
            // toggle is what raises the command.
            item.CheckOnClick = true;
            ItemTag tag = item.Tag as ItemTag;
            // The item must have gone through Add or Insert first. Checked and CheckOnClick above
            // are already applied when this throws.
            if (tag == null || tag.Args == null) {
                throw new ArgumentException("Cannot set commands on item without command arguments");
            }
            tag.CommandWhenChecked = commandWhenChecked;
            tag.CommandWhenUnchecked = commandWhenUnchecked;

            // Careful here; we don't want to fire additional events
            if (item.Checked) {
                // The stored command is the one the next toggle will fire. With commandWhenChecked
                // "A", commandWhenUnchecked "B" and isChecked false, Command becomes "A"; a click
                // checks the item, fires "A", and OnItemCheckedChanged then stores "B".
                SetCommandArgs(item, tag.CommandWhenUnchecked, tag.Args.Data);
            } else {
                SetCommandArgs(item, tag.CommandWhenChecked, tag.Args.Data);
            }
            // Attach the handler last so the Checked change made above raises no command event.
            // It is detached at the start, so calling this method twice on one item attaches it once.
            item.CheckedChanged += OnItemCheckedChanged;
        }
        #endregion

        #region private functions
        private void PrivInsert(int column, int row, int colSpan, int rowSpan, ToolStripItem item, string command, object data) {
            // The tag is set up before the handlers are attached and the item is added, so any
            // event raised already finds its ItemTag. Each call attaches another set of handlers,
            // even for an item that is already in the strip.
            SetCommandArgs(item, command, data);
            item.Click += OnItemClick;
            item.MouseDown += OnItemMouseDown;
            item.MouseUp += OnItemMouseUp;
            Items.Add(item);
            // The cell position is set only when both indexes are non-negative. A span below 1 is
            // ignored and the layout keeps its current span.
            if (column >= 0 && row >= 0) {
                m_tableLayout.SetCellPosition(item, new TableLayoutPanelCellPosition(column, row));
            }
            if (colSpan >= 1) {
                m_tableLayout.SetColumnSpan(item, colSpan);
            }
            if (rowSpan >= 1) {
                m_tableLayout.SetRowSpan(item, rowSpan);
            }
        }
        #endregion

        #region protected properties
        /// <summary>
        /// RowCount
        /// </summary>
        [Browsable(true)]
        [Category("Appearance")]
        protected virtual int RowCount {
            // Reads and writes pass straight through to the cached table settings.
            get {
                return m_tableLayout.RowCount;
            }
            set {
                m_tableLayout.RowCount = value;
            }
        }
        /// <summary>
        /// ColumnCount
        /// </summary>
        [Browsable(true)]
        [Category("Appearance")]
        protected virtual int ColumnCount {
            get {
                return m_tableLayout.ColumnCount;
            }
            set {
                m_tableLayout.ColumnCount = value;
            }
        }
        /// <summary>
        /// IsInDesign
        /// </summary>
        protected bool IsInDesign {
            // DesignMode is still false while a constructor runs, so the license usage mode is
            // also checked to catch design-time construction.
            get { return DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
        }
        #endregion

        #region protected functions
        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            // base.Dispose sits in finally, so the strip is still released if disposing components
            // throws.
            try {
                if (disposing && this.components != null) {
                    this.components.Dispose();
                }
            } finally {
                base.Dispose(disposing);
            }
        }
        /// <summary>
        /// GetCommandArgs
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected RCCommandItemArgs GetCommandArgs(ToolStripItem item) {
            // Returns the args instance held in the tag itself after overwriting its Column, Row
            // and spans with the layout's current values. Event handlers therefore see live
            // positions, and changes they make to the returned object land in the stored args.
            // Returns null when the item has no ItemTag.
            ItemTag tag = item.Tag as ItemTag;
            if (tag == null) {
                return null;
            }
            RCCommandItemArgs args = tag.Args;
            if (args == null) {
                return null;
            }
            args.Column = m_tableLayout.GetColumn(item);
            args.Row = m_tableLayout.GetRow(item);
            args.ColumnSpan = m_tableLayout.GetColumnSpan(item);
            args.RowSpan = m_tableLayout.GetRowSpan(item);
            return args;
        }
        /// <summary>
        /// SetCommandArgs
        /// </summary>
        /// <param name="item"></param>
        /// <param name="command"></param>
        /// <param name="data"></param>
        protected void SetCommandArgs(ToolStripItem item, string command, object data) {
            if (item == null) {
                return;
            }
            // GetCommandArgs runs first so the previous args carry up-to-date cell and span values
            // into the new args object.
            RCCommandItemArgs args = GetCommandArgs(item);
            ItemTag origTag = item.Tag as ItemTag;
            if (args == null) {
                args = new RCCommandItemArgs(item);
            } else {
                args = new RCCommandItemArgs(args);
            }
            // Command and Data are set on a freshly constructed object, so args already passed to
            // event handlers keep the command they were raised with.
            args.Command = command;
            args.Data = data;
            ItemTag tag;
            if (origTag == null) {
                tag = new ItemTag(args);
            } else {
                tag = new ItemTag(origTag, args);
            }
            // Replacing Tag makes the change take effect; the item no longer references the
            // previous tag.
            item.Tag = tag;
            SetToolTip(item, item.ToolTipText);
        }
        /// <summary>
        /// GetItemInCell
        /// </summary>
        /// <param name="column"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        protected ToolStripItem GetItemInCell(int column, int row) {
            TableLayoutPanelCellPosition pos;

            pos = new TableLayoutPanelCellPosition(column, row);
            for (int itemIndex = 0; itemIndex < Items.Count; itemIndex++) {
                ToolStripItem item = Items[itemIndex];
                // Returns the first item in Items order whose stored cell position equals (column,
                // row), or null when none does.
                if (pos == m_tableLayout.GetCellPosition(item)) {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// OnCommandItemClicked
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnCommandItemClicked(RCCommandItemArgs args) {
            // The guard covers items whose Tag is not an ItemTag, for which GetCommandArgs returns
            // null; the mouse variants below rely on the same guard.
            if (args == null) {
                return;
            }
            FireCommandItemClicked(args);
        }

        /// <summary>
        /// OnCommandItemMouseDown
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnCommandItemMouseDown(RCCommandItemArgs args) {
            if (args == null) {
                return;
            }
            FireCommandItemMouseDown(args);
        }
        /// <summary>
        /// OnCommandItemMouseUp
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnCommandItemMouseUp(RCCommandItemArgs args) {
            if (args == null) {
                return;
            }
            FireCommandItemMouseUp(args);
        }
        /// <summary>
        /// FireCommandItemClicked
        /// </summary>
        /// <param name="args"></param>
        protected void FireCommandItemClicked(RCCommandItemArgs args) {
            // Protected, so a subclass can raise the event directly without going through the
            // overridable On method.
            if (m_itemClickedEvent != null) {
                m_itemClickedEvent(this, args);
            }
        }
        /// <summary>
        /// FireCommandItemMouseDown
        /// </summary>
        /// <param name="args"></param>
        protected void FireCommandItemMouseDown(RCCommandItemArgs args) {
            if (m_itemMouseDownEvent != null) {
                m_itemMouseDownEvent(this, args);
            }
        }
        /// <summary>
        /// FireCommandItemMouseUp
        /// </summary>
        /// <param name="args"></param>
        protected void FireCommandItemMouseUp(RCCommandItemArgs args) {
            if (m_itemMouseUpEvent != null) {
                m_itemMouseUpEvent(this, args);
            }
        }
        #endregion

        #region private functions
        private void OnItemClick(object sender, System.EventArgs e) {
            ToolStripItem item = sender as ToolStripItem;
            if (item == null) {
                return;
            }
            ItemTag tag = item.Tag as ItemTag;
            if (tag == null) {
                return;
            }
            // Checkable buttons report through CheckedChanged instead, so returning here keeps one
            // click from raising CommandItemClicked twice.
            if (tag.IsCheckable) {
                return;
            }
            OnCommandItemClicked(GetCommandArgs(item));
        }

        /// <summary>
        /// Also runs when code sets Checked directly after SetCheckedItemCommands, so programmatic
        /// toggles fire commands too.
        /// </summary>
        private void OnItemCheckedChanged(object sender, System.EventArgs e) {
            ToolStripButton item = sender as ToolStripButton;
            if (item == null) {
                return;
            }
            ItemTag tag = item.Tag as ItemTag;
            if (tag == null) {
                return;
            }
            if (!tag.IsCheckable) {
                return;
            }
            // Fires with the command stored before the toggle, then stores the command for the
            // next toggle. The local tag still refers to the old tag, whose Args.Data is carried
            // forward.
            OnCommandItemClicked(GetCommandArgs(item));
            if (item.Checked) {
                SetCommandArgs(item, tag.CommandWhenUnchecked, tag.Args.Data);
            } else {
                SetCommandArgs(item, tag.CommandWhenChecked, tag.Args.Data);
            }
        }

        private void OnItemMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            ToolStripItem item = sender as ToolStripItem;
            if (item == null) {
                return;
            }
            // Mouse events fire for checkable and plain items alike.
            OnCommandItemMouseDown(GetCommandArgs(item));
        }
        private void OnItemMouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            ToolStripItem item = sender as ToolStripItem;
            if (item == null) {
                return;
            }
            OnCommandItemMouseUp(GetCommandArgs(item));
        }
        /// <summary>
        /// NumUsableCommands
        /// </summary>
        public int NumUsableCommands {
            get {
                // Counts items with an ItemTag, a non-null Command and IsUsable set. Items hidden
                // by any means other than SetCommandUsable still count.
                int toReturn = 0;
                foreach (ToolStripItem item in Items) {
                    ItemTag tag = item.Tag as ItemTag;
                    if (tag != null && tag.Args != null && tag.Args.Command != null && tag.IsUsable) {
                        ++toReturn;
                    }
                }
                return toReturn;
            }
        }
        #endregion

        #region InitializeComponent
        /// <summary>
        /// Only sets layout and render style; ResumeLayout(false) skips an immediate layout pass,
        /// and the constructor sets LayoutStyle again before caching the settings.
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();

            this.LayoutStyle = ToolStripLayoutStyle.Table;
            this.RenderMode = ToolStripRenderMode.System;
            this.ResumeLayout(false);
        }
        #endregion
    }

}
