/*
 * Bit flags naming the detectors; they combine with |, None is 0, and All is 1|2|4|8|16 = 31.
 */
using System;

namespace Tampering.Common
{
    [Flags]
    public enum TamperingType
    {
        None = 0,
        Defocusing = 1,
        MovedCamera = 2,
        Lightering = 4,
        CoveredCamera = 8,
        SwitchLight = 16,
        All = Defocusing | MovedCamera | Lightering | CoveredCamera | SwitchLight
    }
}
