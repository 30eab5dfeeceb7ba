/*
 * Result of IFrameReader.ReadNextFrame: Success (0) or EndOfFile (1); default(ReadFrameStatus) is
 * Success.
 */
using Basic.Parsing.TransportLevel.Rtsp;

using Gardalor.IpDevices;

using Basic.Parsing.TransportLevel;

using Basic.Device.Storage;

using Basic.Device.IO;

using Basic.Device.Ptz;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

namespace Basic.Parsing.ContentLevel
{
  public enum ReadFrameStatus
  {
    Success,
    EndOfFile
  }
}
