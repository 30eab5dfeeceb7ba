/*
 * Declares two two-valued enums, an internal connect or disconnect request and a public Disabled
 * or Enabled channel state. Their defaults are Connect and Disabled.
 */
using Basic.Device.Server;


using Basic.Parsing.TransportLevel;

using Basic.Parsing.ContentLevel;

using Basic.Device.Storage;

using Basic.Device.Ptz;

using Basic.Device.Load;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

namespace Basic.Device.MultiChanneling
{
  internal enum ChannelRequestType
  {
    Connect = 0,
    Disconnect,
  }

  public enum ChannelState
  {
    Disabled = 0,
    Enabled,
  }
}
