/*
 * Keeps a boolean grid marking which cells of an image are masked, and paints those cells over a
 * copy of an image. InitGrid must create the grid and SetRectangles must build the map of cell
 * rectangles before MaskImage runs. MaskImage walks that map and checks each cell's flag.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Drawing;
using System.Xml;

namespace JaldeMex.CCTV.UI
{
    [Serializable]
    [XmlRoot("RCRegionMask")]
    public class RCRegionMask
    {
        [XmlAttribute("Size")]
        Size m_size = new Size(10, 10);
        [XmlAttribute("GridElementSize")]
        Size m_gridElementSize = new Size();
        [XmlAttribute("GridSize")]
        Size m_gridSize = new Size();
        [XmlElement("Data")]
        Boolean[,] m_dataGrid;

        [XmlIgnore]
        Dictionary<Point, Rectangle> m_rect = null;

        public RCRegionMask()
        {
        }

        public RCRegionMask(Size size, Size GridElementSize)
        {
            m_size = size;
            m_gridElementSize = GridElementSize;
        }

        public void InitGrid(Size gridSize)
        {
            InitGrid(gridSize.Width, gridSize.Height);
        }

        public void InitGrid(int width, int height)
        {
            m_gridSize = new Size(width, height);
            // Replaces any earlier grid with a new one that starts all false, so every cell begins
            // unmasked; width indexes x and height indexes y.
            m_dataGrid = new Boolean[width, height];
        }

        public Boolean GetGridValue(Point pt)
        {
            return GetGridValue(pt.X, pt.Y);
        }

        public Boolean GetGridValue(int x, int y)
        {
            return m_dataGrid[x, y];
        }

        public void SetGridValue(Point pt, Boolean val)
        {
            SetGridValue(pt.X, pt.Y, val);
        }

        public void SetGridValue(int x, int y, Boolean val)
        {
            m_dataGrid[x, y] = val;
        }

        /// <summary>
        /// Builds the map from the current GridSize and GridElementSize, so call it again after
        /// either changes. For example, cell (2,1) with 16x12 elements maps to a 16x12 rectangle at
        /// (32,12).
        /// </summary>
        public void SetRectangles()
        {
            m_rect = new Dictionary<Point, Rectangle>();
            for (int x = 0; x < GridSize.Width; x++)
            {
                for (int y = 0; y < GridSize.Height; y++)
                {
                    m_rect[new Point(x, y)] =
                        new Rectangle(GridElementSize.Width * x, GridElementSize.Height * y, GridElementSize.Width, GridElementSize.Height);
                }
            }
        }

        public Bitmap MaskImage(Image srcBmp)
        {
            return MaskImage(srcBmp, Brushes.Black);
        }

        public Bitmap MaskImage(Image srcBmp, Brush brush)
        {
            // Painting happens on a new Bitmap copied from srcBmp, so the source image is left as
            // it was.
            Bitmap bmp = new Bitmap(srcBmp);
            using (Graphics g = Graphics.FromImage(bmp))
            //use the rects to paint the masked regions with the brush
            foreach (KeyValuePair<Point, Rectangle> pair in m_rect)
            {
                if (GetGridValue(pair.Key))
                {
                    g.FillRectangle(brush, pair.Value);
                }
            }
            return bmp;
        }

        public Size Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public Size GridElementSize
        {
            get { return m_gridElementSize; }
            set { m_gridElementSize = value; }
        }

        public Size GridSize
        {
            get { return m_gridSize; }
            set { m_gridSize = value; }
        }

        /// <summary>
        /// Returns the map itself, which is null until SetRectangles runs.
        /// </summary>
        public Dictionary<Point, Rectangle> Rectangles { get { return m_rect; } }
    }
}
