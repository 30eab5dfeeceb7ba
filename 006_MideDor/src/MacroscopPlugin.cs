/*
 * Registers three camera models of one brand with the plugin host. The static constructor fills a
 * guid-to-model-name table and records each pair in DeviceTypeRegistry. Initialize then hands the
 * host's camera log manager to LogFacade and registers each model in turn. Each registration
 * describes the device type (name, brand, capability flags, ports), gives a factory delegate that
 * maps channel stream types to sub-stream classes, and adds one or more media stream descriptions.
 * The Register methods read ModelNames, so they depend on the static constructor having run first,
 * which the runtime guarantees before any member is used.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Beward;
using MideDor.DevCon.Beward.Models;
using MideDor.DevCon.Beward.Models.B_Series;
using MideDor.DevCon.Beward.Models.B_Series.IO;
using System;
using System.Collections.Generic;
using System.Net.Sockets;

public class MacroscopPlugin : IPlugin {
	/// <summary>
	/// Shared by the PTZ device registration and built once in the static constructor on port 5000,
	/// the same value as OdisIp717PtzController.PtzPort.
	/// </summary>
	private static readonly ExternalNetworkPortDescriptor ptzPortDescriptor;

	public const string WdrModelId = "D40C4D87-650A-4FC8-B980-C14296E52CBE";

	public const string SeriesModelId = "2F69EA09-0E7B-4656-9B8A-5FE477037FC7";

	public const string PtzModelId = "ACAECF67-7832-438E-AFAE-A94A4A6E37A6";

	public const string BrandName = "ODIS";

	/// <summary>
	/// Keyed by the three model guids. The Register methods look names up with the indexer, so a
	/// guid missing here would throw KeyNotFoundException during Initialize.
	/// </summary>
	public static Dictionary<Guid, string> ModelNames;

	/// <summary>
	/// Registers the PTZ model. Its port list is the only one that carries ptzPortDescriptor
	/// besides RTSP, and it adds RedirectByXml to the same flags the WDR model uses.
	/// </summary>
	private void RegisterPtzModel(IPluginHost host) {
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo();
		// The literal equals PtzModelId, so the ModelNames lookup below finds the PTZ entry.
		devType_RegInfo.DeviceTypeGuid = new Guid("ACAECF67-7832-438E-AFAE-A94A4A6E37A6");
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = "ODIS";
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortDescriptors.RtspPort,
			ptzPortDescriptor
		};
		devType_RegInfo.Capabilities = DevType_Capabilities.Vox | DevType_Capabilities.Getimageformac | DevType_Capabilities.Playback | DevType_Capabilities.RedirectByXml;
		// The host calls this for each camera. H264 and thumbnail streams always map to
		// OdisVideoSubStream, while the two JPEG stream types are mapped only when exactly two
		// sub-stream parameter sets arrive; a single set, for example, leaves JPEG unmapped.
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
			CameraServiceProvider provider = new CameraServiceProvider(conParam, subParams);
			provider.SubStreamTypes[ChannelStreamTypes.H264SubStream] = typeof(OdisVideoSubStream);
			provider.SubStreamTypes[ChannelStreamTypes.VideoThumbnailStream] = typeof(OdisVideoSubStream);
			if (subParams.Length == 2) {
				provider.SubStreamTypes[ChannelStreamTypes.JpegSubStream] = typeof(OdisVideoSubStream);
				provider.SubStreamTypes[ChannelStreamTypes.JpegImageStream] = typeof(OdisVideoSubStream);
			}
			return provider;
		};
		host.RegisterDevType(devType_RegInfo);
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo();
		mediaStream_RegInfo.DeviceTypeGuid = new Guid("ACAECF67-7832-438E-AFAE-A94A4A6E37A6");
		mediaStream_RegInfo.StreamFormat = VideoStreamFormats.H264;
		mediaStream_RegInfo.ConnectionType = NetworkConnectionTypes.RTSP;
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.H264SubStream | ChannelStreamTypes.JpegSubStream | ChannelStreamTypes.VideoThumbnailStream | ChannelStreamTypes.JpegImageStream;
		// Both parameter arrays hold two default-valued entries, and no element is filled in here.
		mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStream_RegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStream_RegInfo);
	}

	/// <summary>
	/// Runs once before any static or instance member is used, so ModelNames and the port
	/// descriptor are ready before Initialize. It also publishes every model name to
	/// DeviceTypeRegistry separately from host registration.
	/// </summary>
	static MacroscopPlugin() {
		ptzPortDescriptor = new ExternalNetworkPortDescriptor(5000, 5000, "PtzPortName", "PtzPortComment");
		ModelNames = new Dictionary<Guid, string>();
		ModelNames.Add(new Guid("ACAECF67-7832-438E-AFAE-A94A4A6E37A6"), "OD-PTZIP717HD18X");
		ModelNames.Add(new Guid("2F69EA09-0E7B-4656-9B8A-5FE477037FC7"), "OD-BIPxxxx, OD-WIPxxxx, OD-DIPxxxx");
		ModelNames.Add(new Guid("D40C4D87-650A-4FC8-B980-C14296E52CBE"), "OD-(D,W)IP1xHDV-WDR");
		// Iterating Keys is valid here because the loop only reads the dictionary; adding or
		// removing entries inside it would throw.
		foreach (Guid key in ModelNames.Keys) {
			DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
		}
	}

	public Guid Id => new Guid("304311C2-156B-4A93-8D37-022EF2023644");

	public string Name => "ODIS";

	public string VendorName => "Macroscop";

	/// <summary>
	/// Sets the log manager before any registration, so code that logs through LogFacade during or
	/// after registration uses the host's camera log. Models then register in the order series,
	/// WDR, PTZ.
	/// </summary>
	public void Initialize(IPluginHost host) {
		LogFacade.LogManager = host.GetCamerasLogManager();
		RegisterSeriesModel(host);
		RegisterWdrModel(host);
		RegisterPtzModel(host);
	}

	/// <summary>
	/// Unlike the other two models, WDR maps an alarm channel to the B-series alarm sub-stream,
	/// uses MacroscopVideoSubStream for video, sets no external port descriptors and registers two
	/// media stream entries.
	/// </summary>
	private void RegisterWdrModel(IPluginHost host) {
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo {
			DeviceTypeGuid = new Guid("D40C4D87-650A-4FC8-B980-C14296E52CBE")
		};
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = "ODIS";
		devType_RegInfo.Capabilities = DevType_Capabilities.Vox | DevType_Capabilities.Getimageformac | DevType_Capabilities.Playback;
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
			CameraServiceProvider provider = new CameraServiceProvider(conParam, subParams);
			// AlarmChannel is mapped regardless of the sub-stream count, matching the AlarmChannel
			// flag added to both media entries below.
			provider.SubStreamTypes[ChannelStreamTypes.AlarmChannel] = typeof(Beward_BSeries_AlarmSubStream);
			provider.SubStreamTypes[ChannelStreamTypes.H264SubStream] = typeof(MacroscopVideoSubStream);
			provider.SubStreamTypes[ChannelStreamTypes.VideoThumbnailStream] = typeof(MacroscopVideoSubStream);
			if (subParams.Length == 2) {
				provider.SubStreamTypes[ChannelStreamTypes.JpegSubStream] = typeof(MacroscopVideoSubStream);
				provider.SubStreamTypes[ChannelStreamTypes.JpegImageStream] = typeof(MacroscopVideoSubStream);
			}
			return provider;
		};
		host.RegisterDevType(devType_RegInfo);
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo();
		mediaStream_RegInfo.DeviceTypeGuid = new Guid("D40C4D87-650A-4FC8-B980-C14296E52CBE");
		mediaStream_RegInfo.StreamFormat = VideoStreamFormats.H264;
		mediaStream_RegInfo.ConnectionType = NetworkConnectionTypes.RTSP;
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.H264SubStream | ChannelStreamTypes.JpegSubStream | ChannelStreamTypes.VideoThumbnailStream | ChannelStreamTypes.JpegImageStream | ChannelStreamTypes.AlarmChannel;
		mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStream_RegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		// The H264 and JPEG entries differ only in StreamFormat; both advertise the same stream
		// types, including AlarmChannel.
		MediaStream_RegInfo h264StreamInfo = mediaStream_RegInfo;
		host.RegisterMediaStreamInfo(h264StreamInfo);
		// A fresh instance is created instead of editing the registered one, so the H264 entry
		// already handed to the host is not changed afterwards.
		mediaStream_RegInfo = new MediaStream_RegInfo();
		mediaStream_RegInfo.DeviceTypeGuid = new Guid("D40C4D87-650A-4FC8-B980-C14296E52CBE");
		mediaStream_RegInfo.StreamFormat = VideoStreamFormats.JPEG;
		mediaStream_RegInfo.ConnectionType = NetworkConnectionTypes.RTSP;
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.H264SubStream | ChannelStreamTypes.JpegSubStream | ChannelStreamTypes.VideoThumbnailStream | ChannelStreamTypes.JpegImageStream | ChannelStreamTypes.AlarmChannel;
		mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStream_RegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		MediaStream_RegInfo jpegStreamInfo = mediaStream_RegInfo;
		host.RegisterMediaStreamInfo(jpegStreamInfo);
	}

	/// <summary>
	/// The series model has only the RTSP port, no Getimageformac flag, and a single H264 media
	/// entry whose parameter arrays are left as MediaStream_RegInfo creates them.
	/// </summary>
	private void RegisterSeriesModel(IPluginHost host) {
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo();
		devType_RegInfo.DeviceTypeGuid = new Guid("2F69EA09-0E7B-4656-9B8A-5FE477037FC7");
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = "ODIS";
		devType_RegInfo.Capabilities = DevType_Capabilities.Vox | DevType_Capabilities.Playback | DevType_Capabilities.RedirectByXml;
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortDescriptors.RtspPort
		};
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
			CameraServiceProvider provider = new CameraServiceProvider(conParam, subParams);
			provider.SubStreamTypes[ChannelStreamTypes.H264SubStream] = typeof(OdisVideoSubStream);
			provider.SubStreamTypes[ChannelStreamTypes.VideoThumbnailStream] = typeof(OdisVideoSubStream);
			if (subParams.Length == 2) {
				provider.SubStreamTypes[ChannelStreamTypes.JpegSubStream] = typeof(OdisVideoSubStream);
				provider.SubStreamTypes[ChannelStreamTypes.JpegImageStream] = typeof(OdisVideoSubStream);
			}
			return provider;
		};
		host.RegisterDevType(devType_RegInfo);
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo {
			DeviceTypeGuid = new Guid("2F69EA09-0E7B-4656-9B8A-5FE477037FC7"),
			StreamFormat = VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.RTSP
		};
		// Capabilities is reached through the property after the initializer, so this relies on
		// MediaStream_RegInfo creating that object itself, as the other registrations also do.
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.H264SubStream | ChannelStreamTypes.JpegSubStream | ChannelStreamTypes.VideoThumbnailStream | ChannelStreamTypes.JpegImageStream;
		MediaStream_RegInfo streamInfo = mediaStream_RegInfo;
		host.RegisterMediaStreamInfo(streamInfo);
	}
}
