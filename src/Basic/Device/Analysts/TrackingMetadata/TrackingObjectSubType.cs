/*
 * Codes object sub-kinds Car, Bike and Truck as 1 to 3. None (0) uses the key
 * TrackingObjectType.Default, the same key that TrackingObjectType.None uses.
 */
using Basic.Device.Analysts.Core;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

using System.ComponentModel;

namespace Basic.Device.Analysts.TrackingMetadata
{
  public enum TrackingObjectSubType
  {
    [Description("Plugins.Cameras.Analysts.TrackingObjectType.Default")]
    None = 0,
    [Description("Plugins.Cameras.Analysts.TrackingObjectType.Car")]
    Car = 1,
    [Description("Plugins.Cameras.Analysts.TrackingObjectType.Bike")]
    Bike = 2,
    [Description("Plugins.Cameras.Analysts.TrackingObjectType.Truck")]
    Truck = 3
  }
}
