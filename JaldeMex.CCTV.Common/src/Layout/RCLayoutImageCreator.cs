/*
 * Draws a layout onto an image by scaling every region from layout units to image pixels,
 * optionally filling it with a brush and then outlining it with a pen. The GetImage overloads
 * create a new bitmap for the drawing, and the colour overload also creates the pen and brush it
 * needs.
 */
using Galvoza.NetMedEx.Utility;
using System.Drawing;

namespace JaldeMex.CCTV.Layout {
    public static class RCLayoutImageCreator {

        public static void DrawLayoutImage(RCLayout layout, Image image,
            Pen pen, Brush brush) {

            ParamCheck.NotNull(image);
            ParamCheck.NotNull(layout);
            ParamCheck.NotNull(pen);
            // brush is optional...

            double widthRatio = image.Width / (double)layout.Width;
            // For a 4x2 layout on a 200x100 image, both ratios are 50, so region (2,0,2,2) becomes
            // (100,0,100,100).
            double heightRatio = image.Height / (double)layout.Height;

            using (Graphics g = Graphics.FromImage(image)) {

                foreach (Rectangle r in layout.Regions) {
                    RectangleF rf = new RectangleF(
                        (float)(r.Left * widthRatio),
                        (float)(r.Top * heightRatio),
                        (float)(r.Width * widthRatio),
                        (float)(r.Height * heightRatio));
                    // The fill is drawn before the outline so that the border stays on top.
                    if (brush != null)
                        g.FillRectangle(brush, rf);
                    g.DrawRectangle(pen, rf.Left, rf.Top, rf.Width, rf.Height);
                }
            }
        }

        public static Image GetImage(RCLayout layout,
            int width, int height, Pen pen, Brush brush) {

            // The caller owns the returned bitmap and must dispose it.
            Bitmap image = new Bitmap(width, height);

            DrawLayoutImage(layout, image, pen, brush);

            return image;
        }

        public static Image GetImage(RCLayout layout, Size size,
            Color backColour, Color foreColour, float lineWidth) {

            // The pen and brush are disposed when this returns, after drawing has finished; the
            // returned image is left for the caller.
            using (Pen penBorder = new Pen(foreColour, lineWidth)) {
                using (Brush brushBack = new SolidBrush(backColour)) {
                    return GetImage(layout, size.Width, size.Height,
                        penBorder, brushBack);
                }
            }
        }

    }
}
