using System.Windows;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.IpDevices.Events
{
    /// <summary>An event of a camera's connection or inputs, as its stream reports it.</summary>
    public abstract class IpDeviceEvent : RawEvent
    {
    }

    /// <summary>An event that concerns some of a channel's streams; the provider fills the mask when the stream leaves it empty.</summary>
    public abstract class StreamTypeRelatedDeviceEvent : IpDeviceEvent
    {
        public ChannelStreamTypes StreamTypesMask { get; set; }
    }

    public class ConnectionAttemptDeviceEvent : IpDeviceEvent
    {
    }

    public class EstablishedPhysicalConnectionDeviceEvent : StreamTypeRelatedDeviceEvent
    {
    }

    public class DisconnectingDeviceEvent : StreamTypeRelatedDeviceEvent
    {
    }

    public class ConnectionAbortedDeviceEvent : StreamTypeRelatedDeviceEvent
    {
    }

    /// <summary>No data came; the mask names the streams that had been sending.</summary>
    public class NoDataConnectionDeviceEvent : StreamTypeRelatedDeviceEvent
    {
    }

    public class ConnectionUnknownErrorDeviceEvent : IpDeviceEvent
    {
    }

    public class ReceiveDataUnknownErrorDeviceEvent : StreamTypeRelatedDeviceEvent
    {
    }

    public class UnauthorizedErrorDeviceEvent : IpDeviceEvent
    {
    }

    public class NextConnectionAttemptWillBeDeviceEvent : IpDeviceEvent
    {
        public NextConnectionAttemptWillBeDeviceEvent(int seconds)
        {
            Seconds = seconds;
        }

        public int Seconds { get; }
    }

    public class ArchiveEndOfDataDeviceEvent : IpDeviceEvent
    {
    }

    public class MotionDetectedDeviceEvent : IpDeviceEvent
    {
        public MotionDetectedDeviceEvent(Rect[] rects)
        {
            Rects = rects;
        }

        /// <summary>The moving areas, in parts of the frame.</summary>
        public Rect[] Rects { get; }
    }

    public class NoMotionDetectedDeviceEvent : IpDeviceEvent
    {
    }

    /// <summary>A camera input changed its level (inputs counted from 1).</summary>
    public class InputSignalLevelChangedDeviceEvent : IpDeviceEvent
    {
        public InputSignalLevelChangedDeviceEvent(int inputNumber, int level)
        {
            InputNumber = inputNumber;
            Level = level;
        }

        public int InputNumber { get; }

        public int Level { get; }
    }

    /// <summary>A camera output was switched (outputs counted from 1).</summary>
    public class OutputSignalLevelChangedDeviceEvent : IpDeviceEvent
    {
        public OutputSignalLevelChangedDeviceEvent(int outputNumber, bool state)
        {
            OutputNumber = outputNumber;
            State = state;
        }

        public int OutputNumber { get; }

        public bool State { get; }
    }

    public class DoorphoneCallDeviceEvent : IpDeviceEvent
    {
    }

    public class DoorphoneEndOfCallDeviceEvent : IpDeviceEvent
    {
    }

    public class PacketLostEvent : IpDeviceEvent
    {
    }
}
