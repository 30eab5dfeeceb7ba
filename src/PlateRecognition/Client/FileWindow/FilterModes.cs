namespace PlateRecognition.Client.FileWindow
{
    /// <summary>
    /// Режимы работы со списком машин
    /// </summary>
    public enum FilterModes
    {
        /// <summary>
        /// Numbering starts at one, so a default zero value matches no mode.
        /// </summary>
        RealTimeMode = 1,
        CatalogMode = 2,
        ArchiveMode = 3
    }
}
