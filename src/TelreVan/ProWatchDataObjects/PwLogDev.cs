using System.Collections.Generic;

namespace TelreVan.ProWatchDataObjects
{
    /// <summary>
    /// Logical device as received from the access-control system. LogDevID is the key saved in
    /// channel settings and compared by the filter.
    /// </summary>
    internal class PwLogDev
    {
        #region Public Properties

        /// <summary>
        /// Уникальный идентификатор логического устройства.
        /// Должен начинаться с заглавной L. 
        /// </summary>
        public string LogDevID { get; set; }

        /// <summary>
        /// Описание (название) логического устройства.
        /// </summary>
        public string Description { get; set; }

        public string AltDescription { get; set; }

        /// <summary>
        /// Местоположение логического устройства.
        /// </summary>
        public string Location { get; set; }

        public object HWTemplate { get; set; }

        public object Panel { get; set; }

        /// <summary>
        /// Its Description names the hardware-type folder in the device tree.
        /// </summary>
        public PwHwClass HWClass { get; set; }

        /// <summary>
        /// Its Description names the site folder in the device tree.
        /// </summary>
        public PwSite Site { get; set; }

        public List<object> LogDevHardware { get; set; }

        #endregion
    }
}
