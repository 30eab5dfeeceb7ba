using System.Windows;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.IpDevices.Events
{
    /// <summary>An event of a camera's connection or inputs, as its stream reports it.</summary>
    [System.Serializable, GardalorSerializable]
    public abstract class IpDeviceEvent : RawEvent
    {
    }

    /// <summary>An event that concerns some of a channel's streams; the provider fills the mask when the stream leaves it empty.</summary>
    [System.Serializable, GardalorSerializable]
    public abstract class StreamTypeRelatedDeviceEvent : IpDeviceEvent
    {
        public ChannelStreamTypes StreamTypesMask { get; set; }
    }

    [System.Serializable, GardalorSerializable]
    public class ConnectionAttemptDeviceEvent : IpDeviceEvent
    {
    }

    [System.Serializable, GardalorSerializable]
    public class EstablishedPhysicalConnectionDeviceEvent : StreamTypeRelatedDeviceEvent
    {
    }

    [System.Serializable, GardalorSerializable]
    public class DisconnectingDeviceEvent : StreamTypeRelatedDeviceEvent
    {
    }

    [System.Serializable, GardalorSerializable]
    public class ConnectionAbortedDeviceEvent : StreamTypeRelatedDeviceEvent
    {
    }

    /// <summary>No data came; the mask names the streams that had been sending.</summary>
    [System.Serializable, GardalorSerializable]
    public class NoDataConnectionDeviceEvent : StreamTypeRelatedDeviceEvent
    {
    }

    [System.Serializable, GardalorSerializable]
    public class ConnectionUnknownErrorDeviceEvent : IpDeviceEvent
    {
    }

    [System.Serializable, GardalorSerializable]
    public class ReceiveDataUnknownErrorDeviceEvent : StreamTypeRelatedDeviceEvent
    {
    }

    [System.Serializable, GardalorSerializable]
    public class UnauthorizedErrorDeviceEvent : IpDeviceEvent
    {
    }

    [System.Serializable, GardalorSerializable]
    public class NextConnectionAttemptWillBeDeviceEvent : IpDeviceEvent
    {
        public NextConnectionAttemptWillBeDeviceEvent(int seconds)
        {
            Seconds = seconds;
        }

        public int Seconds { get; }
    }

    [System.Serializable, GardalorSerializable]
    public class ArchiveEndOfDataDeviceEvent : IpDeviceEvent
    {
    }

    [System.Serializable, GardalorSerializable]
    public class MotionDetectedDeviceEvent : IpDeviceEvent
    {
        public MotionDetectedDeviceEvent(Rect[] rects)
        {
            Rects = rects;
        }

        /// <summary>The moving areas, in parts of the frame.</summary>
        public Rect[] Rects { get; }
    }

    [System.Serializable, GardalorSerializable]
    public class NoMotionDetectedDeviceEvent : IpDeviceEvent
    {
    }

    /// <summary>A camera input changed its level (inputs counted from 1).</summary>
    [System.Serializable, GardalorSerializable]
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
    [System.Serializable, GardalorSerializable]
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

    [System.Serializable, GardalorSerializable]
    public class DoorphoneCallDeviceEvent : IpDeviceEvent
    {
    }

    [System.Serializable, GardalorSerializable]
    public class DoorphoneEndOfCallDeviceEvent : IpDeviceEvent
    {
    }

    [System.Serializable, GardalorSerializable]
    public class PacketLostEvent : IpDeviceEvent
    {
    }
}
