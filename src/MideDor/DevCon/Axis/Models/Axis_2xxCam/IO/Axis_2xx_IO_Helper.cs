/*
 * Reuses the base input/output helper and replaces only the input-state pattern: "input1=0" yields
 * port 1 and value 0, and no spaces are allowed around '='.
 */
using System;

using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.IO;

namespace MideDor.DevCon.Axis.Models.Axis_2xxCam.IO {
    public class Axis_2xx_IO_Helper : Axis_MPQ_IO_Helper {
        public Axis_2xx_IO_Helper(Action<int, int> processDigitalInputsSignal) : base(processDigitalInputsSignal) {
        }

        protected override string InputsStatesRegexPattern {
            get { return @"input(?<portNum>\d+)=(?<portVal>\d+)"; }
        }
    }
}
