/*
 * Returns a PanoramicMode's name, looked up under property NewName or Name, cast to string.
 */
using Gardalor.RealTimeFrameProviding;

public static class PanoramicModeExtensions
{
  public static string GetName(this PanoramicMode panoramicMode)
  {
    return (string)ObjectPropertyHelper.GetPropertyValueByEitherName(panoramicMode, "NewName", "Name");
  }
}
