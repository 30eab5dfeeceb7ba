using System;

namespace HardHatDetection.Common
{
    /// <summary>The base of the hard hat analyst's stored channel settings (serialized with them).</summary>
    [Serializable]
    public abstract class SettingsBase
    {
    }
}
