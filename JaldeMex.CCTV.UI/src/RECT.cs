/*
 * Interop rectangle whose four edges sit at byte offsets 0, 4, 8 and 12, the Win32 RECT layout. It
 * converts to and from System.Drawing.Rectangle.
 */
using System.Runtime.InteropServices;
using System.Drawing;

namespace JaldeMex.CCTV.UI
{
    [StructLayout(LayoutKind.Explicit)]
    struct RECT
    {
        [FieldOffset(0)]
        public int Left;
        [FieldOffset(4)]
        public int Top;
        [FieldOffset(8)]
        public int Right;
        [FieldOffset(12)]
        public int Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public RECT(Rectangle rect)
        {
            Left = rect.Left;
            Top = rect.Top;
            Right = rect.Right;
            Bottom = rect.Bottom;
        }

        public Rectangle ToRectangle()
        {
            // Edges are turned into a size. For example, Left 10, Top 5, Right 30, Bottom 25 gives
            // a Rectangle at (10,5) that is 20 by 20.
            return new Rectangle(Left, Top, Right - Left, Bottom - Top);
        }
    }
}
