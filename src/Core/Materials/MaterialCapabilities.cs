/*
 * Flags naming a material controller's kind; each value is a power of two, so they combine.
 */
using System;

namespace Miyagi.Core.Materials
{
    [Flags]
    public enum MaterialCapabilities
    {
        Simple = 1,
        Animated = 2,
        Mask = 4,
        Coloured = 8
    }
}
