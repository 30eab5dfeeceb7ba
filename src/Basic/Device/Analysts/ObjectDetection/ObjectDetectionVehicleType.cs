/*
 * Vehicle classes for object detection, with None as 0 and each other member tied to a
 * localization key through its Description attribute.
 */
using Basic.Device.Analysts.Core;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

using System.ComponentModel;

namespace Basic.Device.Analysts.ObjectDetection
{
  /// <summary>
  /// These are plain sequential codes 1–6, not bit flags, so each value names one vehicle class.
  /// </summary>
  public enum ObjectDetectionVehicleType
  {
    /// <summary>
    /// None has no Description, so a Description lookup on it finds no attribute.
    /// </summary>
    None = 0,
    /// <summary>
    /// The Description keys use the ObjectDetectionType prefix, not ObjectDetectionVehicleType.
    /// Existing keys must stay as written.
    /// </summary>
    [Description("Plugins.Cameras.Analysts.ObjectDetectionType.Bicycle")]
    Bicycle = 1,
    [Description("Plugins.Cameras.Analysts.ObjectDetectionType.Car")]
    Car = 2,
    [Description("Plugins.Cameras.Analysts.ObjectDetectionType.Motorcycle")]
    Motorcycle = 3,
    [Description("Plugins.Cameras.Analysts.ObjectDetectionType.Bus")]
    Bus = 4,
    [Description("Plugins.Cameras.Analysts.ObjectDetectionType.Truck")]
    Truck = 5,
    [Description("Plugins.Cameras.Analysts.ObjectDetectionType.Other")]
    Other = 6
  }
}
