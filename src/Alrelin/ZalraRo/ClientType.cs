/*
 * Defines two client kinds, each with an explicit integer value.
 */
namespace Alrelin.ZalraRo
{
  public enum ClientType
  {
    /// <summary>
    /// Explicit numbers keep each value stable even if members are reordered.
    /// </summary>
    TrackerClient = 0,
    PeopleCounerClient = 1
  }
}
