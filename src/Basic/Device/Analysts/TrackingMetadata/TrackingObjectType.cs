/*
 * Codes tracked object kinds as Person (1) and Vehicle (2). None (0) takes the Default key, which
 * TrackingObjectSubType.None shares, so both carry the same Description.
 */
using Basic.Device.Analysts.Core;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

using System.ComponentModel;

namespace Basic.Device.Analysts.TrackingMetadata
{
  public enum TrackingObjectType
  {
    [Description("Plugins.Cameras.Analysts.TrackingObjectType.Default")]
    None = 0,
    [Description("Plugins.Cameras.Analysts.TrackingObjectType.Person")]
    Person = 1,
    [Description("Plugins.Cameras.Analysts.TrackingObjectType.Vehicle")]
    Vehicle = 2
  }
}
