#region


using Gardalor.Analysis;

#endregion

public class FrameContext
{
    #region Данные

    /// <summary>
    ///     Карта движения.
    /// </summary>
    public readonly MotionMap MotionMap;

    /// <summary>
    /// Unlike the other fields this one is writable after construction.
    /// </summary>
    public ImageBuffer Region;

    /// <summary>
    ///     Изображение для обработки.
    /// </summary>
    public readonly Gardalor.ImageData Frame;

    #endregion

    #region Конструкторы

    /// <summary>
    /// Arguments are stored as given, with no null checks.
    /// </summary>
    public FrameContext(MotionMap motionMap, ImageBuffer region, Gardalor.ImageData frame)
    {
        MotionMap = motionMap;
        Region = region;
        Frame = frame;
    }

    #endregion
} // end class FrameContext.
