/*
 * Arranges a control's children in four passes, each working on the result of the last. Docked
 * children are placed from the edges of the display rectangle inward. Anchored children are then
 * moved or stretched using their stored DistRight and DistBottom distances, and auto-sized
 * children are resized to their preferred size. Finally an auto-sized top-level control resizes
 * itself. The anchor helpers and the auto-size pass also write back those stored distances, so
 * each layout depends on what earlier layouts left there.
 */
using System.Drawing;
using Miyagi.Controls;
using Miyagi.Core;

namespace Miyagi.Layout
{
    public class DefaultLayout : LayoutEngine
    {
        public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
        {
            var control = container as BaseControl;

            LayoutDockedChildren(control);
            LayoutAnchoredChildren(control);
            LayoutAutoSizedChildren(control);
            LayoutTopLevelControl(control);

            return false;
        }

        private void HorizontalAnchor(Rectangle space, BaseControl control, AnchorStyles anchor, ref int left, ref int width)
        {
            // Centre wins over the other horizontal flags: a 100 wide control in a 300 wide space
            // gets left 100. Left alone matches no branch and leaves left and width unchanged.
            if ((anchor & AnchorStyles.HorizontalCenter) == AnchorStyles.HorizontalCenter)
            {
                left = (space.Width - width) / 2;
            }
            else if ((anchor & AnchorStyles.Right) == AnchorStyles.Right)
            {
                if ((anchor & AnchorStyles.Left) == AnchorStyles.Left)
                {
                    // With both sides anchored, left stays and width fills the rest: space 300,
                    // left 20 and DistRight 30 give width 250.
                    width = space.Width - control.DistRight - left;
                }
                else
                {
                    // With only Right anchored, width stays and left is measured back from the
                    // right edge: 300 - 30 - 100 = 170.
                    left = space.Width - control.DistRight - width;
                }
            }
            else if ((anchor & AnchorStyles.Left) != AnchorStyles.Left)
            {
                // With neither side anchored, the spare space is split evenly. Example: left 20,
                // width 100 and DistRight 80 in 300 give left 20 + 100 / 2 = 70, and DistRight
                // becomes 130.
                left = left + ((space.Width - (left + width + control.DistRight)) / 2);
                control.DistRight = space.Width - (left + width);                
            }
        }

        private void LayoutAnchoredChildren(BaseControl parent)
        {
            Rectangle space = parent.DisplayRectangle;
            foreach (BaseControl c in parent.Controls)
            {
                if (!c.Visible || c.LayoutType == LayoutType.Dock)
                    continue;

                // pretty dirty - but easy.
                AnchorStyles anchor = c.Anchor;
                int left = c.Position.X;
                int top = c.Position.Y;
                int width = c.Width;
                int height = c.Height;

                HorizontalAnchor(space, c, anchor, ref left, ref width);
                VerticalAnchor(space, c, anchor, ref top, ref height);

                // A space smaller than the stored distances can produce negative sizes, which are
                // clamped to zero here.
                if (width < 0)
                    width = 0;
                if (height < 0)
                    height = 0;

                c.SetBounds(left, top, width, height);
            }
        }

        private void LayoutAutoSizedChildren(BaseControl parent)
        {
            foreach (BaseControl control in parent.Controls)
            {
                if (!control.Visible || control.LayoutType == LayoutType.Dock)
                    continue;

                if (control.AutoSize)
                {
                    AnchorStyles anchor = control.Anchor;
                    Size preferredSize = control.GetPreferredSize(control.Size);


                    // When the right edge moves, DistRight takes up the size change so the next
                    // anchor pass stays consistent. This happens when the control is held on the
                    // left or not anchored horizontally. Example: width 100 shrinking to preferred
                    // 80 adds 20.
                    if ((anchor & (AnchorStyles.Left)) != 0 || (anchor & (AnchorStyles.Right)) == 0)
                    {
                        control.DistRight += control.Width - preferredSize.Width;
                    }

                    if ((anchor & (AnchorStyles.Top)) != 0 || (anchor & (AnchorStyles.Bottom)) == 0)
                    {
                        control.DistBottom += control.Height - preferredSize.Height;
                    }

                    // Position is kept; only the size changes.
                    control.SetBounds(control.Left, control.Top, preferredSize.Width, preferredSize.Height);
                }
            }
        }

        private void LayoutDockedChildren(BaseControl parent)
        {
            Rectangle space = parent.DisplayRectangle;


            // we use the reverse enumerator because we want to process the controls
            // in the order in which they were added. The collection stores
            // them in reverse because of ZOrder
            foreach (BaseControl c in parent.Controls.GetReverseEnumerator())
            {
                if (!c.Visible || c.LayoutType == LayoutType.None)
                    continue;

                // Auto-sized docked controls use their preferred size along the docking axis; the
                // cross axis is still stretched to the remaining space.
                Size size = c.AutoSize ? c.GetPreferredSize(c.Size) : c.Size;

                int left = space.Left + c.Margin.Left;
                int top = space.Top + c.Margin.Top;
                int right = space.Right - c.Margin.Right;
                int bottom = space.Bottom - c.Margin.Bottom;
                int width = space.Width - c.Margin.Horizontal;
                int height = space.Height - c.Margin.Vertical;
                switch (c.Dock)
                {
                    // AutoSize should be set to false - otherwise the calculations here get continuously wrong.
                    case DockStyle.Left:
                        c.SetBounds(left, top, size.Width, height);
                        // Each Left or Top dock moves the remaining space's origin past itself.
                        // Example: margin 5 and width 50 place the control at x 5, and the space
                        // then starts at 60 with width reduced by 60.
                        space.X += size.Width + c.Margin.Horizontal;
                        space.Width -= size.Width + c.Margin.Horizontal;
                        break;
                    case DockStyle.Top:
                        c.SetBounds(left, top, width, size.Height);
                        space.Y += size.Height + c.Margin.Vertical;
                        space.Height -= size.Height + c.Margin.Vertical;
                        break;
                    case DockStyle.Right:
                        c.SetBounds(right - size.Width, top, size.Width, height);
                        // Right and Bottom docks only shrink the width or height, since the origin
                        // of the remaining space does not move.
                        space.Width -= size.Width + c.Margin.Horizontal;
                        break;
                    case DockStyle.Bottom:
                        c.SetBounds(left, bottom - size.Height, width, size.Height);
                        space.Height -= size.Height + c.Margin.Vertical;
                        break;
                    case DockStyle.Fill:
                        // Fill takes the whole remaining space without reducing it, so any later
                        // docked child is placed over the same area.
                        c.SetBounds(left, top, width, height);
                        break;
                }
            }
        }

        private void LayoutTopLevelControl(BaseControl control)
        {
            // Runs only when the control is its own top-level control.
            if (control.TopLevelControl != control)
            {
                return;
            }

            if (!control.Visible || control.LayoutType == LayoutType.Dock || !control.AutoSize)
            {
                return;
            }

            Size requested = control.GetPreferredSize(control.Size);

            control.SetBounds(control.Left, control.Top, requested.Width, requested.Height);
        }

        private void VerticalAnchor(Rectangle space, BaseControl control, AnchorStyles anchor, ref int top, ref int height)
        {
            // Mirrors HorizontalAnchor, using top, height and DistBottom in place of left, width
            // and DistRight.
            if ((anchor & AnchorStyles.VerticalCenter) == AnchorStyles.VerticalCenter)
            {
                top = (space.Height - height) / 2;
            }
            else if ((anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
            {
                if ((anchor & AnchorStyles.Top) == AnchorStyles.Top)
                {
                    height = space.Height - control.DistBottom - top;
                }
                else
                {
                    top = space.Height - control.DistBottom - height;
                }
            }
            else if ((anchor & AnchorStyles.Top) != AnchorStyles.Top)
            {
                top = top + ((space.Height - (top + height + control.DistBottom)) / 2);
                control.DistBottom = space.Height - (top + height);                
            }

        }
    }
}
