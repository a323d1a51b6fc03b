using System;

namespace NetworkCommon
{
    /// <summary>
    /// Layer bits of a layered record. Each layer holds the bits of the ones below it, so a record
    /// sent at Detail carries its Default, Simple and Detail fields, and at Simple its Default and
    /// Simple fields (the Default key always comes first, where GetDefaultKey reads it).
    /// </summary>
    [Flags]
    public enum ePackableLayer : byte
    {
        None = 0,
        Default = 1,
        Simple = Default | 2,
        Detail = Simple | 4,
        Last = 8,
    }
}
