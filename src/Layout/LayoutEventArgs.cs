/*
 * Tells a layout which control and property set it off; SetBounds passes the control itself with
 * the name "Bounds".
 */
using System;
using Miyagi.Controls;

namespace Miyagi.Layout
{
    public class LayoutEventArgs : EventArgs
    {
        public LayoutEventArgs(BaseControl affectedControl, string affectedProperty)
        {
            AffectedControl = affectedControl;
            AffectedProperty = affectedProperty;
        }

        public BaseControl AffectedControl { get; private set; }
        public string AffectedProperty { get; private set; }
    }
}
