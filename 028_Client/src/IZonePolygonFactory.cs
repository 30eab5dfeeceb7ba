using Gardalor.RealTimeFrameProviding;
using GUISDK;

/// <summary>
/// Фабрика для создания полигонов зон обзора
/// </summary>
interface IZonePolygonFactory
{

    /// <summary>
    /// Возвращает полигон для нового нарисованного зоны
    /// </summary>
    ZonePolygon CreateZonePolygon(int zonesCount, ZonePolygon selectedZone);
}
