/*
 * Edge flags that can be combined; None, which is zero, anchors to no edge.
 */
using System;

namespace Miyagi.Layout
{
    [Flags]
    public enum AnchorStyles
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left = 4,
        Right = 8,
        HorizontalCenter = 16,
        VerticalCenter = 32
    }
}
