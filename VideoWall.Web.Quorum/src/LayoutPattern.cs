/*
 * Renders an MPDLayout as a table of image buttons, one per region, scaled to a fixed pixel size,
 * and remembers which monitor index each button stands for. PopulateTable fills the table and the
 * button map; SelectMonitor later uses that map to move the highlighted image to a clicked button.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace VideoWall.Web.Quorum
{
    public class LayoutPattern
    {
        string m_imageMonitor;
        string m_imageSelected;
        int m_tabWidth;
        int m_tabHeight;

        Dictionary<ImageButton, int> m_monitors = new Dictionary<ImageButton, int>();

        public LayoutPattern(string imageMonitor, string imageSelected, int tabWidth, int tabHeight)
        {
            m_imageMonitor = imageMonitor;
            m_imageSelected = imageSelected;
            m_tabWidth = tabWidth;
            m_tabHeight = tabHeight;
        }

        /// <summary>
        /// An unknown button returns -1 and changes nothing; a known one resets every mapped button
        /// to the normal image, highlights this one and returns its index.
        /// </summary>
        public int SelectMonitor(ImageButton button)
        {
            if (m_monitors.ContainsKey(button))
            {
                foreach (ImageButton btn in m_monitors.Keys)
                {
                    btn.ImageUrl = m_imageMonitor;
                }

                button.ImageUrl = m_imageSelected;
                return m_monitors[button];
            }

            return -1;
        }

        public void PopulateTable(Table tab, MPDLayout layout, int currentMon, ImageClickEventHandler clickHandler)
        {
            // Integer division: an 800-pixel-wide table over 3 columns gives 266-pixel cells, so
            // buttons can total slightly less than the table width.
            int cellWidth = m_tabWidth / layout.Width;
            int cellHeight = m_tabHeight / layout.Height;

            tab.Rows.Clear();

            // One empty row per grid row is created first, so regions can be placed by their Y
            // coordinate.
            for (int i = 0; i < layout.Height; i++)
            {
                TableRow row = new TableRow();
                tab.Rows.AddAt(i, row);
            }

            int monNumber = 0;
            foreach (Rectangle region in layout.Regions)
            {
                TableCell cell = new TableCell();
                cell.ColumnSpan = region.Width;
                cell.RowSpan = region.Height;

                // X is used as a position among the cells already in that row, not as a grid
                // column; when the row has fewer than X cells, the cell is appended instead.
                if (tab.Rows[region.Y].Cells.Count >= region.X)
                {
                    tab.Rows[region.Y].Cells.AddAt(region.X, cell);
                }
                else
                {
                    tab.Rows[region.Y].Cells.Add(cell);
                }

                ImageButton button = new ImageButton();
                // Regions are numbered 0, 1, 2 and on in enumeration order; the one equal to
                // currentMon gets the selected image.
                if (currentMon != monNumber)
                {
                    button.ImageUrl = m_imageMonitor;
                }
                else
                {
                    button.ImageUrl = m_imageSelected;
                }
                button.Width = cellWidth * region.Width;
                button.Height = cellHeight * region.Height;
                button.Click += clickHandler;
                button.ToolTip = "Index = " + monNumber;
                // Every button carries the whole serialised layout as its command argument.
                button.CommandArgument = layout.Serialise();

                cell.Controls.Add(button);
                m_monitors[button] = monNumber++;
            }
        }
    }
}
