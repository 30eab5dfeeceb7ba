/*
 * Declares the NVAPI thermal enums used by ThermalSensorDescriptor. The controller kinds count up
 * from GPU_INTERNAL = 1, and the target is a bit set whose ALL value combines four flags, giving
 * 15.
 */
using Decoders.Windows.Format.CodecWrapper.Gpu.NvidiaAPI;

namespace Decoders.Windows.Format.CodecWrapper.Gpu.NvidiaAPI
{
   /// <summary>
   /// Перечисления NVAPI
   /// </summary>
   enum NvThermalController
   {
      NONE = 0,

      GPU_INTERNAL,
      ADM1032,
      MAX6649,
      MAX1617,
      LM99,
      LM89,
      LM64,
      ADT7473,
      SBMAX6649,
      VBIOSEVT,
      OS,
      UNKNOWN = -1,
   };

   enum NvThermalTarget
   {
      NONE = 0,
      GPU = (1 << 0),
      MEMORY = (1 << 1),
      POWER_SUPPLY = (1 << 2),
      BOARD = (1 << 3),
      ALL = (GPU | MEMORY | POWER_SUPPLY | BOARD),
      UNKNOWN = -1
   };
}
