namespace Alrelin.ZalraRo.Lib
{
  /// <summary>
  /// Which way the people counter of the tracker counts (set by its alert processor from the alert's settings).
  /// </summary>
  public static class RequestModeHolder
  {
    public static RequestMode RequestMode { get; set; }
  }
}
