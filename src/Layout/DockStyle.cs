/*
 * The edge a control docks to; with None, the control's anchor places it instead.
 */
namespace Miyagi.Layout
{
    public enum DockStyle
    {
        None,
        Top,
        Bottom,
        Left,
        Right,
        Fill
    }
}
