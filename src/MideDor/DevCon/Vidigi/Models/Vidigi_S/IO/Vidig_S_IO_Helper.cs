/*
 * Adapts the Axis I/O helper for Vidigi-S cameras by passing the input-signal callback to the base
 * class and converting port indexes to camera numbering unchanged, so 1 stays 1.
 */
namespace MideDor.DevCon.Vidigi.Models.Vidigi_S.IO
{
    using System;
    using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.IO;

    internal class Vidig_S_IO_Helper : Axis_MPQ_IO_Helper
    {
        public Vidig_S_IO_Helper(Action<int, int> processDigitalInputsSignal)
            : base(processDigitalInputsSignal)
        {
        }

        public override int ConvertToCamNumeration(int portIndex)
        {
            return portIndex; // Vidigi-S: 1 -> DI1/DO1, 2 -> DI2/DO2
        }
    }
}
