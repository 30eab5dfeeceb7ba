/*
 * Lists obsolete key-field choices for a shared dictionary, marked as a warning only. The values
 * 1, 2 and 4 are powers of two but have no Flags attribute, so a combination such as 3 prints as a
 * number.
 */
using System;

using Basic.Device.Analytics.VideoDetection;

using Basic.Parsing.TransportLevel;

using Basic.Parsing.ContentLevel;

using Basic.Device.Storage;

using Basic.Device.Ptz;

using Basic.Device.Load;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

namespace Basic.Deprecated.SharedPlace
{
  [System.ObsoleteAttribute("Устарело от 01.10.2014. Следует использовать SubStream для расшаривания ресурсов между различными кон" +
    "троллерами и другими сущностями", false)]
  public enum SharedDictionaryKeyFieldType
  {
    ChannelId = 1,
    StreamType = 2,
    AdressHash = 4
  }
}
