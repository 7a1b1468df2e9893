using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Miyagi.Collections;
using Miyagi.Core;
using Miyagi.Layout;

namespace Miyagi.Controls
{
    /// <summary>
    /// A control placed in a Gui or in another control. A new control is an orphan of the
    /// GuiManager until a control collection takes it.
    /// </summary>
    public class BaseControl
    {
        #region Fields

        private readonly LayoutEngine layoutEngine = new DefaultLayout();
        private Rectangle bounds;

        #endregion

        public BaseControl(string name)
        {
            Name = name;
            Controls = new ControlCollection(this);
            Visible = true;
            Anchor = AnchorStyles.Top | AnchorStyles.Left;
            GuiManager.Singleton.OrphanControls.Add(this);
        }

        #region Properties

        public string Name { get; private set; }
        public ControlCollection Controls { get; private set; }
        public BaseControl Parent { get; internal set; }
        public Gui Gui { get; internal set; }
        public bool Visible { get; set; }
        public bool AutoSize { get; set; }
        public AnchorStyles Anchor { get; set; }
        public DockStyle Dock { get; set; }
        public Padding Margin { get; set; }
        public UpdateTypes UpdateType { get; private set; }

        /// <summary>
        /// The distances from the right and bottom edges to the parent's, which anchoring keeps.
        /// </summary>
        public int DistRight { get; set; }
        public int DistBottom { get; set; }

        /// <summary>
        /// When set, the distances are measured again from the current bounds before the parent's
        /// next layout.
        /// </summary>
        public bool RecalculateDistances { get; set; }

        public LayoutType LayoutType
        {
            get { return Dock == DockStyle.None ? LayoutType.Anchor : LayoutType.Dock; }
        }

        public Point Position
        {
            get { return bounds.Location; }
        }

        public int Left
        {
            get { return bounds.Left; }
        }

        public int Top
        {
            get { return bounds.Top; }
        }

        public int Width
        {
            get { return bounds.Width; }
        }

        public int Height
        {
            get { return bounds.Height; }
        }

        public Size Size
        {
            get { return bounds.Size; }
        }

        public Rectangle DisplayRectangle
        {
            get { return new Rectangle(Point.Empty, bounds.Size); }
        }

        public BaseControl TopLevelControl
        {
            get { return Parent == null ? this : Parent.TopLevelControl; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A change of size lays the children out again.
        /// </summary>
        public void SetBounds(int left, int top, int width, int height)
        {
            Size oldSize = bounds.Size;
            bounds = new Rectangle(left, top, width, height);
            if (bounds.Size != oldSize)
            {
                PerformLayout(this, "Bounds");
            }
        }

        public void PerformLayout(BaseControl affectedControl, string affectedProperty)
        {
            foreach (BaseControl c in Controls.Where(c => c.RecalculateDistances))
            {
                c.DistRight = Width - c.bounds.Right;
                c.DistBottom = Height - c.bounds.Bottom;
                c.RecalculateDistances = false;
            }

            layoutEngine.Layout(this, new LayoutEventArgs(affectedControl, affectedProperty));
        }

        /// <summary>
        /// The size that holds the visible children, or the proposed size when there are none.
        /// </summary>
        public Size GetPreferredSize(Size proposedSize)
        {
            var visible = Controls.Where(c => c.Visible).ToList();
            if (visible.Count == 0)
            {
                return proposedSize;
            }

            return new Size(visible.Max(c => c.bounds.Right), visible.Max(c => c.bounds.Bottom));
        }

        /// <summary>
        /// Adds the flags, and marks the parent as having a dirty child in turn.
        /// </summary>
        public void SetUpdateFlags(UpdateTypes flags)
        {
            UpdateType |= flags;
            if (Parent != null)
            {
                Parent.SetUpdateFlags(UpdateTypes.DirtyChildControl);
            }
        }

        /// <summary>
        /// The names from the Gui down to this control.
        /// </summary>
        public string[] GetPath()
        {
            var path = new List<string>();
            for (BaseControl c = this; c != null; c = c.Parent)
            {
                path.Insert(0, c.Name);
            }

            if (Gui != null)
            {
                path.Insert(0, Gui.Name);
            }

            return path.ToArray();
        }

        #endregion
    }
}
