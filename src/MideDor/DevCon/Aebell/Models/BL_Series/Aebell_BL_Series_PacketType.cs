/*
 * Packet kinds numbered 1 to 4, with Unknown as the last value.
 */
namespace MideDor.DevCon.Aebell.Models.BL_Series
{
  public enum Aebell_BL_Series_PacketType
  {
    VideoData = 1,
    AuthData = 2,
    ConfigData = 3,
    Unknown = 4
  }
}
