using System;

namespace ActivityMonitoring.Common
{
    /// <summary>
    /// Информация об активности
    /// </summary>
    [Serializable]
    public enum Activity : int
    {
        /// <summary>
        /// Report events store these as integers, so the order is part of the saved data.
        /// </summary>
        Active,
        InActive
    }
}
