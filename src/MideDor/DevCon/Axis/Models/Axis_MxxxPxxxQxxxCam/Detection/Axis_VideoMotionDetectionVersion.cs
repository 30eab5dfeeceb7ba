namespace MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.Detection
{
    /// <summary>
    /// Версия детектора движения.
    /// </summary>  
    public enum Axis_VideoMotionDetectionVersion
    {
        /// <summary>
        /// Детекция движения не доступна. Присутствует поддержка внешнего детектора.
        /// </summary>
        ExternalMotionDetector,

        /// <summary>
        /// 3-я версия.
        /// Детектор не выдает информацию о тревогах по потоку событий, тревоги выдаются в Motion Triggers.
        /// </summary>
        Vmd3 = 3,

        /// <summary>
        /// 4-я версия.
        /// Детектор не выдает информацию о тревогах по потоку событий, тревоги выдаются в Motion Triggers.
        /// </summary>
        Vmd4 = 4,
    }
}
