namespace AutoZoom
{
    /// <summary>
    /// Zoom modes the detector can run in.
    /// </summary>
    enum AutoZoomModes
    {
        /// <summary>
        /// No zoom is applied.
        /// </summary>
        NoZoom, 		///< Без зума
        FullScreen,	///< Зум на всю область кадра
        MultipleAreas	///< Зум областей
    }
}
