/*
 * Reports the outcome of one download step as Success (0) or NoMoreFiles (1). Success is also the
 * default value, so an unset status reads as success.
 */
using Basic.Parsing.TransportLevel.Rtsp;

using Basic.Parsing.ContentLevel;

using Basic.Understanding;


using Basic.Parsing.TransportLevel;

using System.Security.Policy;

using System.Security.Cryptography;

using Basic.Data;


using Basic.IO.IsoMedia;

using Gardalor.IpDevices;


using Basic.Device.Ptz;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

namespace Basic.Device.Storage.SD
{
  public enum DownloadStatus
  {
    Success,
    NoMoreFiles
  }
}
