using System;
using StorageDescription = ArchiveMediaDescriptionKey; // the thinning layer key of a stream under its built name

//Входные параметры стрима
internal class ThrottleRequest
{
    //данные описывающие хранилище
    public readonly StorageDescription Segment;
    //признак равно ли начало отрезка индекса и стоп позиции
    public readonly bool skipThrottle;
    //данные о стоп позиции
    public readonly DateTime requestTime;

    /// <summary>
    /// When skipThrottle is true, LayerThrottle accepts the frame without throttling.
    /// </summary>
    public ThrottleRequest(StorageDescription storageDescription, bool minIndexEqualThinningStopPosition, DateTime thinningStopPosition)
    {
        Segment = storageDescription;
        skipThrottle = minIndexEqualThinningStopPosition;
        requestTime = thinningStopPosition;
    }
}
