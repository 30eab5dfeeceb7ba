/*
 * Serves as the plug-in entry point that the host drives through the IPlugin members. Initialize
 * must be called first, because it fills the static holders the rest of the plug-in reads. It
 * hands the host's camera log manager to LogHelper, reports the version, and registers each camera
 * built-in event type with the host. It then passes the host's plug-in host factory to
 * PluginHostContext and the localization manager to LocalizationHelper. Id, Name and Description
 * return fixed values.
 */
using System;
using Gardalor;
using Basic.Device;
using Basic.Device.Analysts.ThermalAlarm;
using Basic.Device.Analysts.BackgroundDetection;
using Basic.Device.Analysts.LineCrossing;
using Basic.Device.Analysts.PlateRecognition;
using Basic.Device.Analysts.AreaMonitoring;
using Basic.Device.Analysts.AudioDetection;
using Basic.Device.Analysts.Tampering;
using Basic.Device.Analysts.SmokeAndFogDetection;
using Basic.Device.Analysts.QueueMonitoring;
using Basic.Device.Analysts.ObjectDetection.Events;
using Basic.Device.Analysts.AccessControl;
using Basic.Device.Analysts.PeopleCounting;
using Basic.Device.Analysts.InformationStrings;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaPeopleCounting;
using Basic.Device.Analysts.LeftAndRemovedObjects;
using Basic.Device.Analysts.ObjectAttributesDetection;
using Basic.Device.Analysts.TrackingMetadata;
using Basic.Device.Analysts.FlameDetection;
using System.Xml.Serialization;
using Basic.Data;

public class BasicPlugin : Gardalor.IPlugin
{
	/// <summary>
	/// A fixed identifier, parsed once per instance, that the Id property returns unchanged on
	/// every call.
	/// </summary>
	private readonly System.Guid id = System.Guid.Parse("D3A7C77E-6B79-47BC-AD75-86FBC45B2E76");

	public System.Guid Id {
		get { return id; }
	}

	public string Name {
		get { return ("Basic"); }
	}

	public string Description {
		// The description is always empty.
		get { return (string.Empty); }
	}

	public void Initialize(Gardalor.IPluginHost host)
	{
		// Every LogHelper method calls through this manager, so it is assigned before any later
		// step that might log.
		LogHelper.LogManager = host.GetCamerasLogManager();

		VersionReporter.ReportVersion();

		// Each event type the plug-in raises is announced to the host here, one
		// RegisterExternalEvent call per type. A new event type needs its own line.
		host.RegisterExternalEvent(typeof(CameraBuiltInThermalAlarmEvent));
		// Written with its full namespace, unlike its neighbours, which rely on the using
		// directives.
		host.RegisterExternalEvent(typeof(Basic.Device.Analysts.LineCrossing.CameraLineCrossingDetectionEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInPlateRecognitionEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInIntrusionDetectionEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInAreaEntranceEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInAreaExitingEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInAreaAppearingEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInAreaLoiteringEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInAudioDetectionEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInTamperingEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInSmokeAndFogDetectionEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInQueueEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInFaceDetectionEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInPersonDetectionEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInPlateDetectionEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInVehicleDetectionEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInPeopleCountingAlarmEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInPeopleCountersUpdatedEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInObjectCounterAlarmEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInAreaPeopleCountingAlarmEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInLeftObjectDetectionEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInRemovedObjectDetectionEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInTrackingAlarmEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInTrackingMetadataEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInFlameDetectionEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInUpdatingInformationStringsEvent));
		host.RegisterExternalEvent(typeof(CameraBuiltInAccessControlEvent));

		// PluginHostContext does not keep this factory itself and forwards it to PluginHostHolder.
		PluginHostContext.SetPluginHostFactory(host.CreatePluginHostFabric());

		LocalizationHelper.Initialize(host.GetLocalizationManager());
	}
}
