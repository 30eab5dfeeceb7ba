using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

// The answers of the "command" request's server commands (getallregisteredevents, getchannelsstates, findarchive), taken
// out of the other versions' ConfigStorage.cs and _5gphBeXRx8oEEBRsw9HLVuJb0me.cs (both out) for the built processors.
namespace ConfigStorage.RequestProcessors.ServerSideCommandsProcessors
{
    using StreamState = Gardalor.RealTimeFrameProviding.StreamState;

    [Serializable]
    [GardalorSerializable]
    public class EventInfo
    {
        public Guid Id;
        public string GuiName;
        public List<Gardalor.HttpApi.HttpEventAvailabilityMode> AvailabilityModes;
    }

    [Serializable]
    [GardalorSerializable]
    public class ChannelState
    {
        public Guid Id;
        public bool IsRecordingOn;
        public Stream[] StreamsStates;
        [OptionalField]
        public bool IsAnalogCameraConnected;

        [NonSerialized]
        private object _rootLock = new object();

        public ChannelState()
        {
        }

        public ChannelState(Guid id, bool isRecordingOn, Stream[] streamsStates, bool isAnalogCameraConnected)
        {
            Id = id;
            IsRecordingOn = isRecordingOn;
            StreamsStates = streamsStates;
            IsAnalogCameraConnected = isAnalogCameraConnected;
        }
    }

    [Serializable]
    [GardalorSerializable]
    public class Stream
    {
        /// <summary>
        /// Тип стрима.
        /// </summary>
        public string Type;
        /// <summary>
        /// Состояние стрима в виде строки.
        /// </summary>
        public string State;

        public Stream()
        {
        }

        public Stream(ChannelStreamTypes streamType, StreamState streamState)
        {
            Type = streamType.ToString();
            State = streamState.ToString();
        }
    }
}

namespace ConfigStorage.RequestProcessors.ServerSideCommandsProcessors{
		[Serializable]
		[GardalorSerializable]
		public class CheckArchiveResult
		{
			public bool HasArchive;
			public DateTime? NearestFrameTimestamp;

			public CheckArchiveResult()
			{
			}
			public CheckArchiveResult(DateTime nearestFrameTimestamp)
			{
				HasArchive = true;
				NearestFrameTimestamp = nearestFrameTimestamp;
			}
		}
}
