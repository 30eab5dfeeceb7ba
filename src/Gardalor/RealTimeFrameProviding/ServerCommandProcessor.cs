using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.PTZ;
using Gardalor.Tour;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// The command side of one of the server's real-time channels: the device commands service the channel's PTZ
	/// and digital outputs are controlled through.
	/// </summary>
	public class ServerCommandProcessor
	{
		private readonly RealTimeCameraChannel _channel;

		public ServerCommandProcessor(RealTimeCameraChannel channel)
		{
			if (channel == null)
				throw new ArgumentNullException("channel");

			_channel = channel;
			IpDeviceCommandsService = new IpDeviceCommandsService();
		}

		/// <summary>
		/// The command side of a channel another server serves (the gateway's channels): no device of this process
		/// is controlled through it.
		/// </summary>
		protected ServerCommandProcessor()
		{
			IpDeviceCommandsService = new IpDeviceCommandsService();
		}

		public IpDeviceCommandsService IpDeviceCommandsService { get; }
	}

	/// <summary>
	/// The device of a channel as its commands reach it: its PTZ controller (with the channel's tours, run by the PTZ
	/// service made over the controller, and the rotation of its streams), its digital outputs controller and the
	/// receiver of its events.
	/// </summary>
	public class IpDeviceCommandsService
	{
		private readonly object _syncRoot = new object();
		private IPtzController _ptzController;
		private List<PtzTour> _ptzTours;
		private RotationModes _mainStreamRotationMode;
		private RotationModes _altStreamRotationMode;
		private IPtzService _ptzService;
		private IDigitalOutputsController _digitalOutputsController;

		public EventReceiver EventReceiver { get; set; }

		public void SetPtzController(IPtzController ptzController, List<PtzTour> tours, RotationModes mainStreamRotationMode, RotationModes altStreamRotationMode)
		{
			var ptzService = new PtzTourService(ptzController);
			lock (_syncRoot)
			{
				_ptzController = ptzController;
				_ptzTours = tours;
				_mainStreamRotationMode = mainStreamRotationMode;
				_altStreamRotationMode = altStreamRotationMode;
				_ptzService = ptzService;
			}
		}

		/// <summary>
		/// The service running the channel's PTZ tours; null while no PTZ controller is set.
		/// </summary>
		public IPtzService GetPtzService()
		{
			lock (_syncRoot)
				return _ptzService;
		}

		public void SetDigitalOutputController(IDigitalOutputsController digitalOutputsController)
		{
			lock (_syncRoot)
				_digitalOutputsController = digitalOutputsController;
		}

		/// <summary>
		/// Applies a command to the device on the thread pool; a failure is logged.
		/// </summary>
		public void ExecuteCommandAsync(Gardalor.IpDevices.Commands.ChannelCommand command)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					ExecuteCommand(command);
				}
				catch (Exception ex)
				{
					ErrorLogger.LogException(ex, "IpDeviceCommandsService.ExecuteCommandAsync");
				}
			});
		}

		/// <summary>
		/// Applies a command to the device: a digital output set goes to the digital outputs controller; an event the
		/// channel is to raise (GenerateEventCommand) is distributed as the server's events are.
		/// </summary>
		public void ExecuteCommand(Gardalor.IpDevices.Commands.ChannelCommand command)
		{
			var generateEvent = command as GenerateEventCommand;
			if (generateEvent != null)
			{
				ServerContext.DistributeCoreEvent(generateEvent.CoreEvent);
				return;
			}
			var ptzCommand = command as Gardalor.IpDevices.Commands.PtzCommand;
			if (ptzCommand != null)
			{
				RunPtzCommand(ptzCommand);
				return;
			}
			var setOutput = command as Gardalor.IpDevices.Commands.SetDigitalOutputCommand;
			if (setOutput == null)
				throw new NotSupportedException("Command " + command.GetType().Name + " is not run by the device.");
			IDigitalOutputsController controller;
			lock (_syncRoot)
				controller = _digitalOutputsController;
			if (controller == null)
				throw new GardalorException("The channel's device has no digital outputs controller.");
			controller.SetOutput(setOutput.OutputIndex, setOutput.OutputValue);
		}

		/// <summary>
		/// Runs a PTZ command on the device's PTZ controller; the position asked for is answered as the channel's
		/// CameraAbsolutePositionPtzEvent (through its event receiver). A position, picture-mode or relative command
		/// needs a controller of version 3.2.
		/// </summary>
		private void RunPtzCommand(Gardalor.IpDevices.Commands.PtzCommand command)
		{
			IPtzController controller;
			lock (_syncRoot)
				controller = _ptzController;
			if (controller == null)
				throw new GardalorException("The channel's device has no PTZ controller.");
			var controllerV32 = controller as IPtzControllerV32;
			switch (command)
			{
				case Gardalor.IpDevices.Commands.PTZ.ZoomPtzCommand zoom:
					if (zoom.Step > 0) controller.StepZoomIn(zoom.Step);
					else if (zoom.Step < 0) controller.StepZoomOut(-zoom.Step);
					return;
				case Gardalor.IpDevices.Commands.PTZ.MoveToPtzCommand moveTo:
					controller.MoveTo(new System.Drawing.Point((int)moveTo.Point.X, (int)moveTo.Point.Y),
						new System.Drawing.Size((int)moveTo.FrameSize.Width, (int)moveTo.FrameSize.Height));
					return;
				case Gardalor.IpDevices.Commands.PTZ.ChangeFocusPtzCommand focus:
					if (focus.Step > 0) controller.FocusFar(focus.Step);
					else if (focus.Step < 0) controller.FocusNear(-focus.Step);
					return;
				case Gardalor.IpDevices.Commands.PTZ.SetAutoFoucsPtzCommand _:
					controller.SetAutoFocus();
					return;
				case Gardalor.IpDevices.Commands.PTZ.Iris.ChangeIrisPtzCommand iris:
					if (iris.Step > 0) controller.IrisOpen(iris.Step);
					else if (iris.Step < 0) controller.IrisClose(-iris.Step);
					return;
				case Gardalor.IpDevices.Commands.PTZ.Iris.SetAutoIrisPtzCommand _:
					controller.SetAutoIris();
					return;
				case Gardalor.IpDevices.Commands.PTZ.Feature.SwitchInfraredLightPtzCommandWithSettingState light:
					if (light.IsOn) controller.TurnOnInfraredLight(); else controller.TurnOffInfraredLight();
					return;
				// The commands of the HTTP "ptz" request (078's PtzRequestProcessor); a start runs until a stop (speed 0: the
				// controller stops that motion).
				case Gardalor.IpDevices.Commands.StopPtzCommand _:
					controller.Stop();
					return;
				case Gardalor.IpDevices.Commands.MovePtzCommand move:
					controller.StepMove(move.PanStep, move.TiltStep);
					return;
				case Gardalor.IpDevices.Commands.StartMovePtzCommand startMove:
					controller.ContiniousMove(startMove.PanSpeed, startMove.TiltSpeed);
					return;
				case Gardalor.IpDevices.Commands.StartZoomPtzCommand startZoom:
					if (startZoom.Speed >= 0) controller.ContiniousZoomIn(startZoom.Speed);
					else controller.ContiniousZoomOut(-startZoom.Speed);
					return;
				case Gardalor.IpDevices.Commands.StartChangeFocusPtzCommand startFocus:
					if (startFocus.Speed >= 0) controller.ContiniousFocusFar(startFocus.Speed);
					else controller.ContiniousFocusNear(-startFocus.Speed);
					return;
				case Gardalor.IpDevices.Commands.ShowRectPtzCommand showRect:
					controller.ShowRect(new System.Drawing.Rectangle((int)showRect.Rect.X, (int)showRect.Rect.Y, (int)showRect.Rect.Width, (int)showRect.Rect.Height),
						new System.Drawing.Size((int)showRect.FrameSize.Width, (int)showRect.FrameSize.Height));
					return;
				case Gardalor.IpDevices.Commands.GoHomePtzCommand _:
					controller.MoveToHome();
					return;
				case Gardalor.IpDevices.Commands.GoToPresetPtzCommand preset:
					// The command's preset number counts from 1, the controller's preset index from 0.
					controller.SetPresetPosition(preset.PresetNumber - 1);
					return;
				case Gardalor.IpDevices.Commands.PresetsQueryPtzCommand _:
					RaisePtzEvent(new Gardalor.IpDevices.Commands.PtzPresetRefreshEvent(controller.GetPresetsNames()));
					return;
				case Gardalor.IpDevices.Commands.GetCapabilitiesPtzCommand _:
					RaisePtzEvent(new Gardalor.IpDevices.Commands.PtzCapabilitiesEvent(controller.GetCapabilities()));
					return;
			}
			if (controllerV32 == null)
				throw new NotSupportedException("Command " + command.GetType().Name + " needs a PTZ controller of version 3.2.");
			switch (command)
			{
				case Gardalor.IpDevices.Commands.PTZ.Position.GetAbsolutePositionPtzCommand _:
					var receiver = EventReceiver as ServerEventReceiver;
					if (receiver == null)
						throw new GardalorException("The channel's device has no event receiver to answer with its position.");
					receiver.GenerateEvent(CoreEvent.CreateChannelEvent(receiver.ChannelId,
						new Gardalor.IpDevices.Commands.PTZ.Position.CameraAbsolutePositionPtzEvent(controllerV32.GetAbsolutePosition()),
						InitiatorProvider.GetInitiator(SystemInitiatorTypes.System), EventCategories.None));
					return;
				case Gardalor.IpDevices.Commands.PTZ.Position.SetAbsolutePositionPtzCommand position:
					controllerV32.SetAbsolutePosition(position.Pan, position.Tilt, position.Zoom);
					return;
				case Gardalor.IpDevices.Commands.PTZ.Position.SetRelativePositionPtzCommand relative:
					controllerV32.SetRelativeCamerasPosition(relative.Pan, relative.Tilt, relative.Zoom);
					return;
				case Gardalor.IpDevices.Commands.PTZ.Feature.BackLightModePtzCommand backLight:
					if (backLight.IsOn) controllerV32.TurnOnBackLightMode(); else controllerV32.TurnOffBackLightMode();
					return;
				case Gardalor.IpDevices.Commands.PTZ.Feature.BlackAndWhiteModePtzCommand blackAndWhite:
					if (blackAndWhite.IsOn) controllerV32.TurnOnBlackAndWhiteMode(); else controllerV32.TurnOffBlackAndWhiteMode();
					return;
			}
			throw new NotSupportedException("Command " + command.GetType().Name + " is not run by the device.");
		}

		/// <summary>A PTZ query's answer, raised as the channel's event (through its event receiver).</summary>
		private void RaisePtzEvent(RawEvent ptzEvent)
		{
			var receiver = EventReceiver as ServerEventReceiver;
			if (receiver == null)
				throw new GardalorException("The channel's device has no event receiver to answer the PTZ query.");
			receiver.GenerateEvent(CoreEvent.CreateChannelEvent(receiver.ChannelId, ptzEvent,
				InitiatorProvider.GetInitiator(SystemInitiatorTypes.System), EventCategories.None));
		}
	}
}
