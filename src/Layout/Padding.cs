/*
 * Holds margin sizes per edge as public mutable fields, and Horizontal and Vertical give the sums
 * of opposite edges. For example, Padding(5, 5, 5, 45) gives Horizontal 10 and Vertical 50.
 */
namespace Miyagi.Layout
{
    /// <summary>
    /// Space around a control, as a margin.
    /// </summary>
    public struct Padding
    {
        public Padding(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public int Horizontal
        {
            get { return Left + Right; }
        }

        public int Vertical
        {
            get { return Top + Bottom; }
        }
    }
}
