/*
 * Enumerates flag sets of alarm sources and the two directions a digital port can have.
 */
using Basic.Device.Load;

using Basic.Device.Limitations;

using System;

using Basic.Parsing.TransportLevel;

using Basic.Parsing.ContentLevel;

using Basic.Device.Storage;

using Basic.Device.Ptz;

using Basic.Device.Storage.SD;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

namespace Basic.Device.Alarm
{
  /// <summary>
  /// Flags combine here: MotionDetection (2) with DigitalInput (4) gives 6, printed as
  /// "MotionDetection, DigitalInput", and Empty (0) means no bit is set.
  /// </summary>
  [System.FlagsAttribute]
  public enum AlarmType
  {
    Empty = 0,
    Undefined = 1,
    MotionDetection = 2,
    DigitalInput = 4,
    DigitalOutput = 8
  }
  
  public enum DigitalPortType
  {
    Input = 0,
    Output = 1
  }
}
