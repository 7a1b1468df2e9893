namespace Miyagi.Layout
{
    /// <summary>
    /// Which of a control's settings places it: its anchor or its dock.
    /// </summary>
    public enum LayoutType
    {
        None,
        Anchor,
        Dock
    }
}
