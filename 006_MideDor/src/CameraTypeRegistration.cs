/*
 * Registers one camera device type with the plugin host and returns the registration record it
 * built. The DevType_RegInfo takes the caller's guid, model and brand, and adds fixed capability
 * and storage values, archive playback speeds from ArchiveSubStream4, two port descriptors and a
 * G.711 A-law output codec. It also carries a factory delegate that builds a CameraService for
 * each connection, mapping each channel stream kind to a sub-stream class. After the device type,
 * two MediaStream_RegInfo entries for the same guid are registered; they differ only in
 * StreamFormat.
 */
using SingleSourceCameraSubStream = FrameStreamProvider;
using iTech_IPe_PTZ_DetectionSubStream = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream;
using Gardalor.Config;
using Gardalor.Config.Core;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.Network.Multicast;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.iTech.Models.iTech_IPe_PTZ.Detection;
using System;
using System.Collections.Generic;

	/// <summary>
	/// Stateless helper; every call builds and registers fresh records, so calling it twice with
	/// the same guid submits that guid to the host twice.
	/// </summary>
	public static class CameraTypeRegistration 
	{
		/// <summary>
		/// The host and the arguments are used as given; deviceTypeGuid is copied into the device
		/// record and both media stream records.
		/// </summary>
		public static Gardalor.IpDevices.Registration.DevType_RegInfo RegisterDeviceType(Gardalor.IPluginHost camServ, Guid deviceTypeGuid, string model, string brend){
			Gardalor.IpDevices.Registration.DevType_RegInfo planerTrack_Info = new Gardalor.IpDevices.Registration.DevType_RegInfo()				
				{
					DeviceTypeGuid = deviceTypeGuid,
					DevTypeModelName = model,
					DevTypeBrandName = brend,
					Capabilities = (DevType_Capabilities)90334,
					StorageType = (DeviceStorageType)2,

					ArchivePlaybackSpeeds = ArchiveSubStream4.SpeedSteps,
					ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
					{
						NetworkPortCatalog.DefaultPortDescriptor,
						CaldabexAlertPlugin.CaldabexPortDescriptor
					},
					SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711AOutputSoundCodec(320),
					GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
					{				
						// This body runs only when the delegate is invoked, not during
						// registration, and each invocation creates a separate CameraService for
						// the given connection and sub-stream parameters.
						CameraService t = new CameraService(conParam, subParams);

						// The analyst controller source is built from the same connection
						// parameters as the service itself.
						t.AnalystControllerSource = new ArchiveFragmentProvider11(conParam);
								
						// Motion detection, IO and event kinds all share one class; the alias
						// iTech_IPe_PTZ_DetectionSubStream resolves to the Caldabex 6xxx detection
						// sub-stream.
						t.StreamClasses[ChannelStreamTypes.MdStream] = typeof(iTech_IPe_PTZ_DetectionSubStream);
						t.StreamClasses[ChannelStreamTypes.IO] = typeof(iTech_IPe_PTZ_DetectionSubStream);
						t.StreamClasses[ChannelStreamTypes.Event] = typeof(iTech_IPe_PTZ_DetectionSubStream);
						// Both live video kinds use FrameStreamProvider through the
						// SingleSourceCameraSubStream alias.
						t.StreamClasses[ChannelStreamTypes.Primary] = typeof(SingleSourceCameraSubStream);
						t.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(SingleSourceCameraSubStream);
						// Both archive kinds use ArchiveSubStream4, the same class that supplies
						// ArchivePlaybackSpeeds above.
						t.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveSubStream4);
						t.StreamClasses[ChannelStreamTypes.SecondaryArchive] = typeof(ArchiveSubStream4);
						
						
						CameraService rs = t;
						// Extra stream entries are added only when exactly two sub-stream
						// parameter sets arrive; one or three leave them unmapped, and a null
						// array throws on Length.
						if (subParams.Length == 2)  // есть второй поток
						{
							rs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(SingleSourceCameraSubStream);
							rs.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(SingleSourceCameraSubStream);
						}

						return rs;
					}
				};
				
				// The device type is registered before either media stream record, and both
				// records reuse its DeviceTypeGuid.
				camServ.RegisterDevType(planerTrack_Info);

				Gardalor.IpDevices.Registration.MediaStream_RegInfo pt_MediaStreamInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo()
				{
					DeviceTypeGuid = planerTrack_Info.DeviceTypeGuid,
					StreamFormat = (Gardalor.Config.VideoStreamFormats)3,
					ConnectionType = (Gardalor.IpDevices.Registration.NetworkConnectionTypes)5
				};
				pt_MediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.Event | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.SecondaryArchive; // задаем поддерживаемые типы потоков
				
				Gardalor.IpDevices.Registration.MediaStream_RegInfo t_MediaStreamInfo = pt_MediaStreamInfo;
				
				camServ.RegisterMediaStreamInfo(t_MediaStreamInfo);

				// Same guid, connection type and stream kinds as the first record; only
				// StreamFormat differs (4 instead of 3).
				Gardalor.IpDevices.Registration.MediaStream_RegInfo pr_MediaStreamInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo()
				{
					DeviceTypeGuid = planerTrack_Info.DeviceTypeGuid,
					StreamFormat = (Gardalor.Config.VideoStreamFormats)4,
					ConnectionType = (Gardalor.IpDevices.Registration.NetworkConnectionTypes)5
				};
				pr_MediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.Event | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.SecondaryArchive;

				Gardalor.IpDevices.Registration.MediaStream_RegInfo r_MediaStreamInfo = pr_MediaStreamInfo;
				
				// Unlike the first record, this one is not passed to camServ directly but through
				// MediaStreamRegistrar.RegisterIfKnownFormat.
				MediaStreamRegistrar.RegisterIfKnownFormat(camServ, r_MediaStreamInfo);

				// The returned object is the instance already registered, so changes to it by the
				// caller affect that same object.
				return planerTrack_Info;
		}
	}
