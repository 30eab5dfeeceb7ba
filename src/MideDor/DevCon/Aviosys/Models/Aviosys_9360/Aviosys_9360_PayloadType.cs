/*
 * Payload kinds, with video as 0 and audio as 1.
 */
namespace MideDor.DevCon.Aviosys.Models.Aviosys_9360
{
  internal enum Aviosys_9360_PayloadType
  {
    Video = 0,
    Audio = 1
  }
}
