/*
 * Bit flags for tampering kinds, so values can be combined; All is the union of every kind except
 * None.
 */
using System;
namespace Tampering
{
    [Flags]
    public enum TamperingType
    {
        None = 0,
        Defocusing = 1 << 0,
        MovedCamera = 1 << 1,
        Lightering = 1 << 2,
        CoveredCamera = 1 << 3,
        SwitchLight = 1 << 4,
        All = TamperingType.Defocusing | TamperingType.MovedCamera | TamperingType.Lightering | TamperingType.CoveredCamera | TamperingType.SwitchLight,

    }
}
