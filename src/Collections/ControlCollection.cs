/*
 * Keeps the children of an owner, which is either a Gui or a BaseControl, and wires each child
 * into that owner as it is added or removed. Add and Insert first ask GuiManager to drop the
 * control from its orphan list, then ignore null or already contained items. Otherwise SetupChild
 * sets the parent, runs layout and registers the control with the owning Gui. Remove undoes this
 * only when the item was actually in the collection.
 */
using System;
using Miyagi.Controls;
using Miyagi.Core;

namespace Miyagi.Collections
{
    public sealed class ControlCollection : BaseCollection<BaseControl>
    {
        public ControlCollection(object owner)
        {
            // Owner is fixed after construction; GetGui and SetupChild both branch on its runtime
            // type.
            Owner = owner;
        }

        public Object Owner { get; private set; }

        public override void Add(BaseControl item)
        {
            GuiManager.Singleton.RemoveOrphanControl(item);

            if (item == null || Contains(item))
                return;

            base.Add(item);
            SetupChild(item);
        }

        public override void Insert(int index, BaseControl item)
        {
            GuiManager.Singleton.RemoveOrphanControl(item);

            if (item == null || Contains(item))
                return;

            base.Insert(index, item);
            SetupChild(item);
        }

        public override bool Remove(BaseControl item)
        {
            var removed = base.Remove(item);
            if (removed)
            {
                var gui = GetGui();
                if (gui != null)
                {
                    gui.RemoveControls(item);
                }

                // Only a control owner clears the parent and reruns layout; a Gui owner just
                // unregisters the control above.
                var ownerControl = Owner as BaseControl;
                if (ownerControl != null)
                {
                    item.Parent = null;
                    ownerControl.PerformLayout(item, "Removed");
                }
            }

            return removed;
        }

        private Gui GetGui()
        {
            if (Owner is Gui)
            {
                return (Gui)Owner;
            }

            if (Owner is BaseControl)
            {
                return ((BaseControl)Owner).Gui;
            }

            return null;
        }

        private void SetupChild(BaseControl item)
        {
            var ownerControl = Owner as BaseControl;
            if (ownerControl != null)
            {
                item.Parent = ownerControl;
                item.RecalculateDistances = true;
                ownerControl.PerformLayout(item, "Added");
            }

            var gui = GetGui();
            if (gui != null)
            {
                gui.AddControl(item);
            }

            // Parent is only set when the owner is a control, so a child added directly to a Gui
            // raises no dirty flag on anything.
            if (item.UpdateType != UpdateTypes.Never && item.Parent != null)
            {
                item.Parent.SetUpdateFlags(UpdateTypes.DirtyChildControl);
            }
        }
    }
}
