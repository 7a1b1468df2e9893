namespace Miyagi.Layout
{
    /// <summary>
    /// Places the children of a container.
    /// </summary>
    public abstract class LayoutEngine
    {
        public abstract bool Layout(object container, LayoutEventArgs layoutEventArgs);
    }
}
