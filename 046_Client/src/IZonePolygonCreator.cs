/// <summary>
/// Implementations decide the new polygon from the zone count and the current selection.
/// </summary>
internal interface IZonePolygonCreator
{
  /// <summary>
  /// Creates a zone polygon based on the current zones count and selected zone.
  /// </summary>
  /// <param name="zonesCount">The current number of zones</param>
  /// <param name="selectedZone">The currently selected zone polygon</param>
  /// <returns>A new zone polygon</returns>
  GUISDK.ZonePolygon CreateZonePolygon(int zonesCount, GUISDK.ZonePolygon selectedZone);
}
