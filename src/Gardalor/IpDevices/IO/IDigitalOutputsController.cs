using System.Collections.Generic;

namespace Gardalor.IpDevices.IO
{
    /// <summary>
    /// A device's digital outputs: their count and states, and setting an output to a level or to a series of
    /// impulses.
    /// </summary>
    public interface IDigitalOutputsController
    {
        void Reinitialization();

        void CleanUp();

        DigitalOutputsCapabilities GetCapabilities();

        void SetOutput(int portId, int value);

        void SetOutput(int portId, DigitalImpulse[] pulses);

        List<DigitalPort> GetOutputsStates();
    }

    /// <summary>
    /// How many inputs and outputs a device has and whether it answers requests for the outputs' states.
    /// </summary>
    public class DigitalOutputsCapabilities
    {
        public int OutputsCount { get; set; }

        public int InputsCount { get; set; }

        public bool OutputsStatesRequestSupported { get; set; }

        public bool ImpulseModeSupports { get; set; }
    }

    /// <summary>
    /// One step of an impulse series: the output's level, held for Duration milliseconds.
    /// </summary>
    public class DigitalImpulse
    {
        public int Level { get; set; }

        public int Duration { get; set; }
    }
}
