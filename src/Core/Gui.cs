using System.Collections.Generic;
using Miyagi.Collections;
using Miyagi.Controls;

namespace Miyagi.Core
{
    /// <summary>
    /// A screen of controls. Every control in its tree is registered with it.
    /// </summary>
    public class Gui
    {
        public Gui(string name)
        {
            Name = name;
            Controls = new ControlCollection(this);
            RegisteredControls = new List<BaseControl>();
        }

        public string Name { get; private set; }
        public ControlCollection Controls { get; private set; }
        internal List<BaseControl> RegisteredControls { get; private set; }

        /// <summary>
        /// Registers the control and its children with this Gui.
        /// </summary>
        public void AddControl(BaseControl control)
        {
            if (!RegisteredControls.Contains(control))
            {
                RegisteredControls.Add(control);
            }
            control.Gui = this;
            foreach (BaseControl child in control.Controls)
            {
                AddControl(child);
            }
        }

        /// <summary>
        /// Takes the control and its children off this Gui.
        /// </summary>
        public void RemoveControls(BaseControl control)
        {
            RegisteredControls.Remove(control);
            control.Gui = null;
            foreach (BaseControl child in control.Controls)
            {
                RemoveControls(child);
            }
        }
    }
}
