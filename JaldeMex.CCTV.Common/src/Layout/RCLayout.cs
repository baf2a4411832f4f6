/*
 * Describes an area split into non-overlapping rectangles that together tile a width-by-height box
 * starting at the origin, with an optional display name and a selected spot index. The constructor
 * checks the tiling and derives the size. FromString rebuilds a layout from the text that
 * Serialise writes: one "X:Y:W:H" line per region, where the first line may carry a "Name@"
 * prefix. AreSame compares two layouts by size and by their regions in order.
 */
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using Galvoza.NetMedEx.Utility;
using System;


namespace JaldeMex.CCTV.Layout {
    [Serializable]
    public sealed class RCLayout {
        /// <summary>
        /// Starts at -1, and Spot falls back to -1 for any index not below Count.
        /// </summary>
        private int m_nSpot = -1;
        private Rectangle[] m_regions;
        /// <summary>
        /// Grows in the constructor to the largest Right and Bottom of the regions, so the bounding
        /// box always starts at (0,0).
        /// </summary>
        private Size m_size = new Size();
        private string m_displayName;

        ///////////////////////////////////////////////////////////////////////

        public static RCLayout FromString(string serial) {

            ParamCheck.NotNullOrEmpty(serial);

            // Only the first line is checked for a header; later lines must be plain regions.
            bool headerParsed = false;
            string layoutName = null;
            StringReader sr = new StringReader(serial);
            string line;
            List<Rectangle> rects = new List<Rectangle>();
            while ((line = sr.ReadLine()) != null) {

                if (!headerParsed) {

                    string[] parts = line.Split('@');
                    headerParsed = true;

                    // Format = "Name;Version@X:Y:W:H"
                    if (parts.Length == 2) {
                        // Anything after the first ';' is dropped, so the "Name@" form written by
                        // Serialise(true), which has no ';', parses to the same name.
                        string[] h = parts[0].Split(';');
                        layoutName = h[0];

                        // The text after '@' is the first region and falls through to the region
                        // parsing below.
                        line = parts[1];
                    }
                }

                // Every line must split into exactly four parts, so a blank line also throws;
                // Int32.Parse throws FormatException on non-numeric parts.
                string[] comps = line.Split(':');
                if (comps.Length != 4)
                    throw new ArgumentException("Not a valid serialised region");

                rects.Add(new Rectangle(
                    Int32.Parse(comps[0]),
                    Int32.Parse(comps[1]),
                    Int32.Parse(comps[2]),
                    Int32.Parse(comps[3])
                ));
            }

            // Both constructors run the tiling checks, so text whose regions overlap or leave gaps
            // still throws ArgumentException here.
            if (!String.IsNullOrEmpty(layoutName))
                return new RCLayout(layoutName, rects);
            else
                return new RCLayout(rects);
        }

        ///////////////////////////////////////////////////////////////////////

        public static bool AreSame(RCLayout one, RCLayout two) {

            // Two nulls count as the same and one null does not; DisplayName and Spot are never
            // compared.
            if (one == null && two == null)
                return true;

            if (one == null || two == null)
                return false;

            if (one.Regions.Count != two.Regions.Count)
                return false;

            if (one.Size != two.Size)
                return false;

            // Regions are compared position by position, so the same rectangles in a different
            // order make the layouts differ.
            for (int i = 0; i < one.Regions.Count; i++) {
                if (one.Regions[i] != two.Regions[i])
                    return false;
            }
            return true;
        }

        ///////////////////////////////////////////////////////////////////////

        private void SerializeLayouts(StringWriter sw) {

            foreach (Rectangle r in m_regions) {
                sw.WriteLine("{0}:{1}:{2}:{3}",
                    r.X, r.Y, r.Width, r.Height);
            }
        }

        ///////////////////////////////////////////////////////////////////////


        public RCLayout(ICollection<Rectangle> regions) {

            ParamCheck.NotNull(regions);
            ParamCheck.True(regions.Count > 0);

            // With no overlaps, the summed area equals the bounding area only when the regions
            // fill it: (0,0,2,2) and (2,0,2,1) give size 4x2 = 8 but area 6, so the check below
            // throws.
            int area = 0;

            foreach (Rectangle r in regions) {

                if (r.Right > this.m_size.Width)
                    m_size.Width = r.Right;

                if (r.Bottom > this.m_size.Height)
                    m_size.Height = r.Bottom;

                // Calc area to see if it matches the 
                // area reported as the maximum bounds.
                area += (r.Width * r.Height);

                // Check that regions don't overlap
                foreach (Rectangle r2 in regions) {
                    // This compares by rectangle value, so each rectangle is skipped against
                    // itself. The check is quadratic in the region count.
                    if (r2 != r) {
                        if (r2.IntersectsWith(r))
                            throw new ArgumentException("Rectangles must not intersect");
                    }
                }
            }

            // Check that the regions cover the whole area
            if (area != m_size.Width * m_size.Height)
                throw new ArgumentException("Layout doesn't cover whole area");

            // Copying the regions keeps the layout unaffected by later changes to the caller's
            // collection.
            m_regions = new Rectangle[regions.Count];
            regions.CopyTo(m_regions, 0);
        }

        public RCLayout(string name, ICollection<Rectangle> regions)
            : this(regions) {
            this.DisplayName = name;
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<Rectangle> Regions {
            // A new read-only wrapper over the internal array is built on each call, so callers
            // cannot replace regions.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<Rectangle>(m_regions); }
        }

        public int Count {
            get { return m_regions.Length; }
        }

        public Size Size {
            get { return m_size; }
        }

        public int Width {
            get { return m_size.Width; }
        }

        public int Height {
            get { return m_size.Height; }
        }

        /// <summary>
        /// Writes regions only, without the display name; each region line ends with a line break.
        /// </summary>
        public string Serialise() {

            System.IO.StringWriter sw = new System.IO.StringWriter();
            SerializeLayouts(sw);

            return sw.ToString();
        }

        public string Serialise(bool includeDisplayName) {

            System.IO.StringWriter sw = new System.IO.StringWriter();
            // The name shares the first line with the first region, which matches the '@' split in
            // FromString.
            if (includeDisplayName && !String.IsNullOrEmpty(m_displayName))
                sw.Write("{0}@", m_displayName);

            SerializeLayouts(sw);

            return sw.ToString();
        }

        public string DisplayName {
            get { return m_displayName; }
            set { m_displayName = value; }
        }

        public int Spot { 
            get { return m_nSpot; }
            set { 
                // Any value below Count is stored as given; Count or more resets it to -1.
                if (value < this.Count)
                    m_nSpot = value;
                else
                    m_nSpot = -1;
            }
        }

    }
}
