using System;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

// The PTZ commands a channel's device runs on its PTZ controller (014's IpDeviceCommandsService), as 081's
// PtzExecuteProcessor (Dortevik "execute") makes them; each carries what its controller call takes. A command is made
// for the channel it is run on (RealTimeCameraChannel.ExecCommand), so it names no channel itself.
namespace Gardalor.IpDevices.Commands.PTZ
{
	/// <summary>Zooms in (Step above 0) or out (below 0) by the step's size; 0 leaves the zoom as it is.</summary>
	[Serializable]
	[GardalorSerializable]
	public class ZoomPtzCommand : PtzCommand
	{
		public ZoomPtzCommand(int step) : base(Guid.Empty)
		{
			Step = step;
		}

		public int Step { get; private set; }
	}

	/// <summary>Centres the camera on a point of a stream's picture of the given size.</summary>
	[Serializable]
	[GardalorSerializable]
	public class MoveToPtzCommand : PtzCommand
	{
		public MoveToPtzCommand(StreamTypes streamType, System.Windows.Point point, System.Windows.Size frameSize) : base(Guid.Empty)
		{
			StreamType = streamType;
			Point = point;
			FrameSize = frameSize;
		}

		public StreamTypes StreamType { get; private set; }

		public System.Windows.Point Point { get; private set; }

		public System.Windows.Size FrameSize { get; private set; }
	}

	/// <summary>Moves the focus far (Step above 0) or near (below 0) by the step's size.</summary>
	[Serializable]
	[GardalorSerializable]
	public class ChangeFocusPtzCommand : PtzCommand
	{
		public ChangeFocusPtzCommand(int step) : base(Guid.Empty)
		{
			Step = step;
		}

		public int Step { get; private set; }
	}

	/// <summary>Hands the focus to the camera.</summary>
	[Serializable]
	[GardalorSerializable]
	public class SetAutoFoucsPtzCommand : PtzCommand
	{
		public SetAutoFoucsPtzCommand() : base(Guid.Empty)
		{
		}
	}
}

namespace Gardalor.IpDevices.Commands.PTZ.Iris
{
	/// <summary>Opens (Step above 0) or closes (below 0) the iris by the step's size.</summary>
	[Serializable]
	[GardalorSerializable]
	public class ChangeIrisPtzCommand : PtzCommand
	{
		public ChangeIrisPtzCommand(int step) : base(Guid.Empty)
		{
			Step = step;
		}

		public int Step { get; private set; }
	}

	/// <summary>Hands the iris to the camera.</summary>
	[Serializable]
	[GardalorSerializable]
	public class SetAutoIrisPtzCommand : PtzCommand
	{
		public SetAutoIrisPtzCommand() : base(Guid.Empty)
		{
		}
	}
}

namespace Gardalor.IpDevices.Commands.PTZ.Position
{
	/// <summary>Asks where the camera points; the device answers with a CameraAbsolutePositionPtzEvent of the channel.</summary>
	[Serializable]
	[GardalorSerializable]
	public class GetAbsolutePositionPtzCommand : PtzCommand
	{
		public GetAbsolutePositionPtzCommand() : base(Guid.Empty)
		{
		}
	}

	/// <summary>Points the camera at pan and tilt (degrees) with the zoom factor given.</summary>
	[Serializable]
	[GardalorSerializable]
	public class SetAbsolutePositionPtzCommand : PtzCommand
	{
		public SetAbsolutePositionPtzCommand(int pan, int tilt, int zoom) : base(Guid.Empty)
		{
			Pan = pan;
			Tilt = tilt;
			Zoom = zoom;
		}

		public int Pan { get; private set; }

		public int Tilt { get; private set; }

		public int Zoom { get; private set; }
	}

	/// <summary>Turns the camera by pan and tilt (degrees) and changes its zoom factor by the values given.</summary>
	[Serializable]
	[GardalorSerializable]
	public class SetRelativePositionPtzCommand : PtzCommand
	{
		public SetRelativePositionPtzCommand(int pan, int tilt, int zoom) : base(Guid.Empty)
		{
			Pan = pan;
			Tilt = tilt;
			Zoom = zoom;
		}

		public int Pan { get; private set; }

		public int Tilt { get; private set; }

		public int Zoom { get; private set; }
	}

	/// <summary>Where the camera points (the device's answer to a GetAbsolutePositionPtzCommand).</summary>
	[Serializable]
	[GardalorSerializable]
	public class CameraAbsolutePositionPtzEvent : RawEvent
	{
		public CameraAbsolutePositionPtzEvent(AbsoluteCameraPosition absoluteCameraPosition)
		{
			AbsoluteCameraPosition = absoluteCameraPosition;
		}

		public AbsoluteCameraPosition AbsoluteCameraPosition { get; private set; }
	}
}

namespace Gardalor.IpDevices.Commands.PTZ.Feature
{
	/// <summary>Turns the camera's back-light compensation on or off.</summary>
	[Serializable]
	[GardalorSerializable]
	public class BackLightModePtzCommand : PtzCommand
	{
		public BackLightModePtzCommand(bool isOn) : base(Guid.Empty)
		{
			IsOn = isOn;
		}

		public bool IsOn { get; private set; }
	}

	/// <summary>Turns the camera's black-and-white picture on or off.</summary>
	[Serializable]
	[GardalorSerializable]
	public class BlackAndWhiteModePtzCommand : PtzCommand
	{
		public BlackAndWhiteModePtzCommand(bool isOn) : base(Guid.Empty)
		{
			IsOn = isOn;
		}

		public bool IsOn { get; private set; }
	}

	/// <summary>Turns the camera's infrared light (its night mode) on or off.</summary>
	[Serializable]
	[GardalorSerializable]
	public class SwitchInfraredLightPtzCommandWithSettingState : PtzCommand
	{
		public SwitchInfraredLightPtzCommandWithSettingState(bool isOn) : base(Guid.Empty)
		{
			IsOn = isOn;
		}

		public bool IsOn { get; private set; }
	}
}
