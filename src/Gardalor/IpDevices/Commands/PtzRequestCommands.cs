using System;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

// The PTZ commands of the HTTP "ptz" request (PtzRequestProcessor) and its start/query kinds (PtzCommandExtensions2),
// each carrying what its call of the device's PTZ controller takes (014's IpDeviceCommandsService runs them); a query's
// answer is the channel's event below. A command is made for the channel it is run on, so it names no channel itself.
namespace Gardalor.IpDevices.Commands
{
	/// <summary>Stops the camera's move, zoom or focus.</summary>
	[Serializable]
	[GardalorSerializable]
	public class StopPtzCommand : PtzCommand
	{
		public StopPtzCommand() : base(Guid.Empty)
		{
		}
	}

	/// <summary>Moves the camera by the pan and tilt steps given (on a stream's picture).</summary>
	[Serializable]
	[GardalorSerializable]
	public class MovePtzCommand : PtzCommand
	{
		public MovePtzCommand(StreamTypes streamType, int panStep, int tiltStep) : base(Guid.Empty)
		{
			StreamType = streamType;
			PanStep = panStep;
			TiltStep = tiltStep;
		}

		public StreamTypes StreamType { get; private set; }

		public int PanStep { get; private set; }

		public int TiltStep { get; private set; }
	}

	/// <summary>Starts moving the camera at the pan and tilt speeds given, until it is stopped.</summary>
	[Serializable]
	[GardalorSerializable]
	public class StartMovePtzCommand : PtzCommand
	{
		public StartMovePtzCommand(StreamTypes streamType, int panSpeed, int tiltSpeed) : base(Guid.Empty)
		{
			StreamType = streamType;
			PanSpeed = panSpeed;
			TiltSpeed = tiltSpeed;
		}

		public StreamTypes StreamType { get; private set; }

		public int PanSpeed { get; private set; }

		public int TiltSpeed { get; private set; }
	}

	/// <summary>Starts zooming in (Speed above 0) or out (below 0), until it is stopped; 0 stops the zoom.</summary>
	[Serializable]
	[GardalorSerializable]
	public class StartZoomPtzCommand : PtzCommand
	{
		public StartZoomPtzCommand(int speed) : base(Guid.Empty)
		{
			Speed = speed;
		}

		public int Speed { get; private set; }
	}

	/// <summary>Starts moving the focus far (Speed above 0) or near (below 0), until it is stopped; 0 stops the focus.</summary>
	[Serializable]
	[GardalorSerializable]
	public class StartChangeFocusPtzCommand : PtzCommand
	{
		public StartChangeFocusPtzCommand(int speed) : base(Guid.Empty)
		{
			Speed = speed;
		}

		public int Speed { get; private set; }
	}

	/// <summary>Shows a rectangle of a stream's picture of the given size across the whole picture.</summary>
	[Serializable]
	[GardalorSerializable]
	public class ShowRectPtzCommand : PtzCommand
	{
		public ShowRectPtzCommand(StreamTypes streamType, System.Windows.Rect rect, System.Windows.Size frameSize) : base(Guid.Empty)
		{
			StreamType = streamType;
			Rect = rect;
			FrameSize = frameSize;
		}

		public StreamTypes StreamType { get; private set; }

		public System.Windows.Rect Rect { get; private set; }

		public System.Windows.Size FrameSize { get; private set; }
	}

	/// <summary>Turns the camera to its home position.</summary>
	[Serializable]
	[GardalorSerializable]
	public class GoHomePtzCommand : PtzCommand
	{
		public GoHomePtzCommand() : base(Guid.Empty)
		{
		}
	}

	/// <summary>Turns the camera to a preset, by its number (the first preset is 1).</summary>
	[Serializable]
	[GardalorSerializable]
	public class GoToPresetPtzCommand : PtzCommand
	{
		public GoToPresetPtzCommand(int presetNumber) : base(Guid.Empty)
		{
			PresetNumber = presetNumber;
		}

		public int PresetNumber { get; private set; }
	}

	/// <summary>Asks the camera's presets; answered by a PtzPresetRefreshEvent of the channel.</summary>
	[Serializable]
	[GardalorSerializable]
	public class PresetsQueryPtzCommand : PtzCommand
	{
		public PresetsQueryPtzCommand() : base(Guid.Empty)
		{
		}
	}

	/// <summary>Asks what the camera's PTZ can do; answered by a PtzCapabilitiesEvent of the channel.</summary>
	[Serializable]
	[GardalorSerializable]
	public class GetCapabilitiesPtzCommand : PtzCommand
	{
		public GetCapabilitiesPtzCommand() : base(Guid.Empty)
		{
		}
	}

	/// <summary>What the camera's PTZ can do (the answer to a GetCapabilitiesPtzCommand).</summary>
	[Serializable]
	[GardalorSerializable]
	public class PtzCapabilitiesEvent : RawEvent
	{
		public PtzCapabilitiesEvent(PtzCapabilities capabilities)
		{
			Capabilities = capabilities;
		}

		public PtzCapabilities Capabilities { get; private set; }
	}

	/// <summary>The names of the camera's presets (the answer to a PresetsQueryPtzCommand).</summary>
	[Serializable]
	[GardalorSerializable]
	public class PtzPresetRefreshEvent : RawEvent
	{
		public PtzPresetRefreshEvent(string[] presetsNames)
		{
			PresetsNames = presetsNames;
		}

		public string[] PresetsNames { get; private set; }
	}
}
