/*
 * Options marked [Flags], each its own bit, so they combine with |; NONE is zero.
 */
using System;

namespace Galvoza.Core.Utilities
{
    [Flags]
    public enum TMBFLAGS : int
    {
        NONE = 0,
        MULTILINE = 1,
        IGNOREWS = 2,
        IGNOREEMPTY = 4,
        PEEKONLY = 8,
    }
}
