/*
 * Flags that are OR-ed into a control's UpdateType; Never is zero, meaning no flag is set.
 */
using System;

namespace Miyagi.Core
{
    [Flags]
    public enum UpdateTypes
    {
        Never = 0,
        Always = 1,
        DirtyChildControl = 2
    }
}
