namespace TelreVan.ProWatchDataObjects
{
    /// <summary>
    /// Hardware type of a logical device. Its Description names the second-level folder under a
    /// site in the device tree.
    /// </summary>
    internal class PwHwClass
    {
        #region Public Properties

        /// <summary>
        /// Уникальный идентификатор типа оборудования.
        /// </summary>
        public string HWClassID { get; set; }

        /// <summary>
        /// Описание типа оборудования.
        /// </summary>
        public string Description { get; set; }

        #endregion
    }
}
