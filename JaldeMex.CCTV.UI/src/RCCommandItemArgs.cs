/*
 * Event arguments for a tool strip item. Besides the item, they carry a command string, an
 * arbitrary data object and a grid cell given by row and column (both 0 by default) and by spans
 * (both 1 by default).
 */
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;

namespace JaldeMex.CCTV.UI
{
    public class RCCommandItemArgs
        : ToolStripItemEventArgs
    {
        private string m_command;
        private object m_data;
        private int m_row;
        private int m_column;
        /// <summary>
        /// Both spans start at 1, so new arguments cover a single cell until they are changed.
        /// </summary>
        private int m_rowSpan = 1;
        private int m_colSpan = 1;

        public RCCommandItemArgs(ToolStripItem item)
            : base(item)
        {
        }

        /// <summary>
        /// Copies the item and all six values from another instance; Data is assigned by reference,
        /// so both instances share the same object.
        /// </summary>
        public RCCommandItemArgs(RCCommandItemArgs args)
            : base(args.Item)
        {
            Row = args.Row;
            Column = args.Column;
            RowSpan = args.RowSpan;
            ColumnSpan = args.ColumnSpan;
            Command = args.Command;
            Data = args.Data;
        }

        public int Row
        {
            get { return m_row; }
            set { m_row = value; }
        }

        public int Column
        {
            get { return m_column; }
            set { m_column = value; }
        }

        public int RowSpan
        {
            get { return m_rowSpan; }
            set { m_rowSpan = value; }
        }

        public int ColumnSpan
        {
            get { return m_colSpan; }
            set { m_colSpan = value; }
        }

        public string Command
        {
            get { return m_command; }
            set { m_command = value; }
        }

        public object Data
        {
            get { return m_data; }
            set { m_data = value; }
        }
    }
}
