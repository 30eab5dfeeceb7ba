#region

using Gardalor.RealTimeFrameProviding;

#endregion

public class DetectionEventArgs
{
    /// <summary>
    ///     Исходное событие детектора.
    ///     Содержит информацию о координатах и времени, в которое сработал детектор.
    /// </summary>
    public readonly RawEvent DetectorEvent;

    /// <summary>
    ///     Признак того, что событие детектора является тревожным.
    /// </summary>
    public readonly bool IsAlarmEvent;

    #region Конструкторы

    /// <summary>
    /// Both values are fixed at construction and cannot change afterwards.
    /// </summary>
    public DetectionEventArgs(RawEvent detectorEvent, bool isAlarmEvent)
    {
        DetectorEvent = detectorEvent;
        IsAlarmEvent = isAlarmEvent;
    }

    #endregion
} // end class DetectionEventArgs.
