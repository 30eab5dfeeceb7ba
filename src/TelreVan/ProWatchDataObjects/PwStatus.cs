namespace TelreVan.ProWatchDataObjects
{
    /// <summary>
    /// Transaction result as returned by the access-control system.
    /// </summary>
    internal class PwStatus
    {
        #region Public Properties

        /// <summary>
        /// Статус транзакции.
        /// </summary>
        public PwTransStatus TransStatus { get; set; }

        /// <summary>
        /// Описание статуса транзакции.
        /// </summary>
        public string TransStatusText { get; set; }

        /// <summary>
        /// Только для служебного пользования!
        /// </summary>
        public short TransNumber { get; set; }

        #endregion
    }
}
