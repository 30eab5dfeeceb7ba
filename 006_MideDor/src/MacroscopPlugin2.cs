/*
 * Registers five camera series with the plugin host. The static constructor builds the
 * GUID-to-model-name table and the shared port descriptors, and registers every model with
 * DeviceTypeRegistry; Initialize then calls one method per series. Each series method fills a
 * DevType_RegInfo with brand, model name, capability flags, port descriptors and a
 * GetCameraService factory, registers it, and then registers one or two MediaStream_RegInfo
 * entries under the same GUID. The factories run later, once per connection, and choose from the
 * SubStreamParameters array which stream class serves each channel stream type. Only the V-series
 * and X-series registrations supply a discovery kit.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Torvizo.Models.V_Series;
using CaldabexVideoStream = DefaultSubStream;
using HttpDeviceFinder = UpnpFinder;
using NSeriesVideoStream = RtspStreamProviderPrimary;

public class MacroscopPlugin2 : IPlugin
{
   /// <summary>
   /// Assigned once in the static constructor and listed, next to the default port, in the X-series
   /// port descriptors.
   /// </summary>
   public static ExternalNetworkPortDescriptor CaldabexDetectionPort;
#region Guids
   /// <summary>
   /// Each string is parsed with new Guid wherever a series is registered, and also keys
   /// ModelNames. Keeping the value only here keeps the model table, the device type and the media
   /// stream entries for a series on the same GUID.
   /// </summary>
   public const string VSeriesGuid = "31DF3105-D88C-4820-9A64-EBD99BB6CF65";
   public const string RSeriesGuid = "5D156CF9-60C8-4884-8C29-660D3DD89E65";
   public const string TSeriesGuid = "30F3D1D1-A2FF-4414-8D96-5FE18E705378";
   public const string XSeriesGuid = "7402865B-9E4D-4DE8-AD02-7393349E5388";
   public const string NSeriesGuid = "9CCDE5B4-E4F3-479F-A0C7-B9945BF2782C";
#endregion Guids

   public const string BrandName = "Torvizo";

   /// <summary>
   /// Filled once in the static constructor. The Initialize methods read it through the indexer,
   /// which throws KeyNotFoundException if a series GUID was never added.
   /// </summary>
   public static System.Collections.Generic.Dictionary<System.Guid, string> ModelNames;
   /// <summary>
   /// Unanchored and case-insensitive, so it matches the three letters anywhere in the checked
   /// text, upper or lower case. It is handed to the ONVIF verificator in the X-series discovery
   /// kit.
   /// </summary>
   private readonly Regex KmcModelRegex = new Regex("KMC", RegexOptions.IgnoreCase);
   public static ExternalNetworkPortDescriptor TorvizoVSeriesPort;

   public Guid Id
   {
      // A new Guid is parsed on every read, but from the same string, so values from separate
      // reads compare equal.
      get { return new Guid("51820FF4-974A-465A-95B9-7A91AD101860"); }
   }

   public string Name
   {
      get { return BrandName; }
   }

   public string Manufacturer
   {
      get { return "Macroscop"; }
   }
	/// <summary>
	/// The runtime runs this once, before any static member is used or any instance is created, so
	/// ModelNames and both port fields are ready before Initialize reads them. An exception here,
	/// such as a duplicate key, leaves the type unusable and surfaces as
	/// TypeInitializationException.
	/// </summary>
	static MacroscopPlugin2()
   {
	   // The same number is passed for both port arguments.
	   CaldabexDetectionPort = new ExternalNetworkPortDescriptor(
		   34567,
		   34567,
		   "Caldabex6xxxDetectionPortName",
		   "Caldabex6xxxDetection",
		   NetworkPortType.Media,
		   System.Net.Sockets.ProtocolType.Tcp
	   );
      // Filled before the port descriptor below and the registry loop that reads it.
      ModelNames = new System.Collections.Generic.Dictionary<System.Guid, string>();
	    // The port comes from TorvizoDeviceFinder.DevicePort, so the port discovery uses and
	    // the one registered for the V-series stay the same.
	    TorvizoVSeriesPort = new ExternalNetworkPortDescriptor(
	       TorvizoDeviceFinder.DevicePort,
	       TorvizoDeviceFinder.DevicePort,
	       "TorvizoVSeriesVideoPortName",
	       "TorvizoVSeriesVideo",
	       NetworkPortType.Media,
	       System.Net.Sockets.ProtocolType.Tcp
	    );

	    // Dictionary.Add throws ArgumentException on a repeated key, so every series constant must
	    // hold a distinct GUID.
	    ModelNames.Add(new System.Guid(VSeriesGuid), "V-series");
	    ModelNames.Add(new System.Guid(RSeriesGuid), "R-series");
	    ModelNames.Add(new System.Guid(TSeriesGuid), "T-series");
	    ModelNames.Add(new System.Guid(XSeriesGuid), "X-series");
	    ModelNames.Add(new System.Guid(NSeriesGuid), "N-series");

	    // Calls RegisterModel once per dictionary entry, five times in all, pairing each GUID with
	    // its model name.
	    foreach (var guid in ModelNames.Keys)
	    {
		    DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
	    }
   }
   /// <summary>
   /// Calls the series methods in the order V, R, T, X, N. Each one reads only the static tables
   /// and the host it is given.
   /// </summary>
   public void Initialize
   (
	   IPluginHost host
   )
   {
	   //Torvizo V-series
	   InitializeVSeries(host);

	   //Torvizo R-series
	   InitializeRSeries(host);

	   //Torvizo T-series
	   InitializeTSeries(host);

	   //Caldabex X-series ptz
	   InitializeCaldabexPTZ(host);

	   //Torvizo N-series
	   InitializeNSeries(host);

   }

   private void InitializeVSeries(IPluginHost host)
   {
	   var regInfo = new DevType_RegInfo()
	                 {
		                 DeviceTypeGuid = new Guid(VSeriesGuid)
	                 };

	   // The lookup uses the GUID assigned just above, so the model name always matches the
	   // registered device type.
	   regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
	   regInfo.DevTypeBrandName = BrandName;

	   // The lambda builds a new finder and kit each time the host invokes it, with fixed default
	   // credentials attached.
	   regInfo.GetDiscoveryKit = () => new SingleFinderDiscoveryKit(new TorvizoDeviceFinder(), new NetworkCredential("admin", "admin"));
	   regInfo.Capabilities =
		   DevType_Capabilities.OutputSound |
		   DevType_Capabilities.SupportsSubStream |
		   DevType_Capabilities.PresetsSupport;

	   regInfo.ExternalNetworkPortDescriptors = new System.Collections.Generic.List<ExternalNetworkPortDescriptor>
		                                            {
			                                            TorvizoVSeriesPort
		                                            };

	   // The factory reads subParams[0] without a check, so the array must hold at least one
	   // element; an empty array throws IndexOutOfRangeException and null throws
	   // NullReferenceException.
	   regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		                              {
		                                 var res = new CameraService(conParam, subParams);

		                                 // The motion-detection stream class is set whatever the
		                                 // formats of the substreams.
		                                 res.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof (Port80TorvizoStream);

		                                 // Primary and PrimarySecondary are replaced only when the
		                                 // first substream is Jpeg; with any other format the
		                                 // entries are left as CameraService holds them.
		                                 if (subParams[0].StreamFormat == VideoStreamFormats.Jpeg)
		                                 {
			                                 res.SubStreamTypes[ChannelStreamTypes.Primary] = typeof (Port80TorvizoStream);
			                                 res.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof (Port80TorvizoStream);
		                                 }

		                                 // Example: with [H264, Jpeg], only the two extra entries
		                                 // are set. With [Jpeg, Jpeg], all five are set. With
		                                 // three elements, the extra entries are skipped because
		                                 // the check is for exactly two.
		                                 if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.Jpeg)
		                                 {
			                                 res.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof (Port80TorvizoStream);
			                                 res.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof (Port80TorvizoStream);
		                                 }

		                                 return res;
		                              };

	   host.RegisterDevType(regInfo);

	   // Capabilities = { ... } is a nested object initializer: it sets properties on the
	   // Capabilities object the new MediaStream_RegInfo already holds rather than assigning a new
	   // one. That object must therefore be non-null after construction.
	   host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
	                                {
		                                DeviceTypeGuid = new Guid(VSeriesGuid),
		                                StreamFormat   = VideoStreamFormats.Jpeg,
		                                ConnectionType = NetworkConnectionTypes.Udp,
		                                Capabilities =
		                                {
			                                SupportedStreamTypes = ChannelStreamTypes.Primary |
			                                                       ChannelStreamTypes.ExtraStream |
			                                                       ChannelStreamTypes.PrimarySecondary |
			                                                       ChannelStreamTypes.ExtraArchiveStream |
			                                                       ChannelStreamTypes.MdStream,
			                                SupportedExtraParameters = new DeviceParameters[2],
			                                SupportedDeviceParameters = new DeviceParameters[2]
		                                }
	                                });
   }
   private void InitializeRSeries(IPluginHost host)
   {
	   var devTypeRegInfo = new DevType_RegInfo
	                        {
		                        DeviceTypeGuid = new Guid(RSeriesGuid)
	                        };
	   devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
	   
	   devTypeRegInfo.DevTypeBrandName = BrandName;
	   devTypeRegInfo.Capabilities = DevType_Capabilities.OutputSound | DevType_Capabilities.SupportsSubStream | DevType_Capabilities.PresetsSupport;
	   // Only the catalog's default port is declared for this series.
	   devTypeRegInfo.ExternalNetworkPortDescriptors = new System.Collections.Generic.List<ExternalNetworkPortDescriptor>
	                                                   {
		                                                   NetworkPortCatalog.DefaultPortDescriptor
	                                                   };

	   devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) 
		                                     {
												 var res = new CameraService(conParam, subParams);

												 // Uses the same detection substream type as the
												 // T-series registration.
												 res.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(MideDor.DevCon.Torvizo.Models.T_Series.Detection.Torvizo_TSeries_DetectionSubStream);
		                                         if (subParams[0].StreamFormat == VideoStreamFormats.Jpeg)
		                                         {
			                                         // Unlike the other series, Primary and
			                                         // PrimarySecondary get different stream classes
			                                         // here, and the extra pair below mirrors that split.
			                                         res.SubStreamTypes[ChannelStreamTypes.Primary] = typeof (PathSelectingRtspStream);
			                                         res.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof (Channel3RtspStream);
		                                         }

		                                         if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.Jpeg)
		                                         {
			                                         res.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof (PathSelectingRtspStream);
			                                         res.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof (Channel3RtspStream);
		                                         }

		                                         return res;
		                                     };
	   host.RegisterDevType(devTypeRegInfo);
	   host.RegisterMediaStreamInfo(new MediaStream_RegInfo
	                                {
		                                DeviceTypeGuid = new Guid(RSeriesGuid),
		                                StreamFormat = VideoStreamFormats.Jpeg,
		                                ConnectionType = NetworkConnectionTypes.Udp,

		                                Capabilities =
		                                {
			                                SupportedStreamTypes = ChannelStreamTypes.Primary |
			                                                       ChannelStreamTypes.ExtraStream |
			                                                       ChannelStreamTypes.PrimarySecondary |
			                                                       ChannelStreamTypes.ExtraArchiveStream |
			                                                       ChannelStreamTypes.MdStream,

			                                SupportedExtraParameters = new DeviceParameters[2],
			                                SupportedDeviceParameters = new DeviceParameters[2]
		                                }
	                                });

   }
   //Torvizo N-series
   private void InitializeNSeries(IPluginHost host)
   {
	   var regInfo = new DevType_RegInfo()
	                 {
		                 DeviceTypeGuid = new Guid(NSeriesGuid)
	                 };

	   regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
	   regInfo.DevTypeBrandName = BrandName;

	   regInfo.Capabilities =       
		   DevType_Capabilities.OutputSound | 
		   DevType_Capabilities.SupportsSubStream |
		   DevType_Capabilities.PresetsSupport;

	   // The descriptor is a static field of another plugin class, so a change there also changes
	   // what this series registers.
	   regInfo.ExternalNetworkPortDescriptors =
		   new System.Collections.Generic.List<ExternalNetworkPortDescriptor>
		   {
			   BewardDevicePlugin.BewardBSeriesDataPort
		   };

	   regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
	                              {
		                              var res = new CameraService(conParam, subParams);
		   
		                              // Motion detection for this series is served by the
		                              // alarm-input substream type.
		                              res.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof (CameraStreaming.InputAlarmSubStream);

		                              // Set without looking at subParams[0]. The extra check below
		                              // short-circuits on Length, so this factory does not index
		                              // past an empty array.
		                              res.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(NSeriesVideoStream);
		                              res.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(NSeriesVideoStream);

		                              if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.Jpeg)
		                              {
			                              res.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(NSeriesVideoStream);
			                              res.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(NSeriesVideoStream);
		                              }

		                              return res;
	                              };

	   host.RegisterDevType(regInfo);

	   // Two entries are registered under one GUID. H264 declares only Primary, PrimarySecondary
	   // and MdStream, while Jpeg below declares all five stream types. Neither sets the parameter
	   // arrays the other series fill.
	   host.RegisterMediaStreamInfo(new MediaStream_RegInfo
	                                {
		                                DeviceTypeGuid = new Guid(NSeriesGuid),
		                                StreamFormat = VideoStreamFormats.H264,
		                                ConnectionType = NetworkConnectionTypes.Udp,
		                                Capabilities =
		                                {
			                                SupportedStreamTypes = ChannelStreamTypes.Primary |
			                                                       ChannelStreamTypes.PrimarySecondary |
			                                                       ChannelStreamTypes.MdStream
		                                }
	                                });

	   host.RegisterMediaStreamInfo(new MediaStream_RegInfo
	                                {
		                                DeviceTypeGuid = new Guid(NSeriesGuid),
		                                StreamFormat = VideoStreamFormats.Jpeg,
		                                ConnectionType = NetworkConnectionTypes.Udp,
		                                Capabilities =
		                                {
			                                SupportedStreamTypes = ChannelStreamTypes.Primary |
			                                                       ChannelStreamTypes.ExtraStream |
			                                                       ChannelStreamTypes.PrimarySecondary |
			                                                       ChannelStreamTypes.ExtraArchiveStream |
			                                                       ChannelStreamTypes.MdStream
		                                }
	                                });
   }
   //Torvizo T-series
   private void InitializeTSeries(IPluginHost host)
   {
	   var regInfo = new DevType_RegInfo()
	                 {
		                 DeviceTypeGuid = new Guid(TSeriesGuid)
	                 };

	   regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
	   regInfo.DevTypeBrandName = BrandName;
	   regInfo.Capabilities = DevType_Capabilities.OutputSound | DevType_Capabilities.SupportsSubStream | DevType_Capabilities.PresetsSupport;
	   regInfo.ExternalNetworkPortDescriptors = new System.Collections.Generic.List<ExternalNetworkPortDescriptor>
	   {
		   NetworkPortCatalog.DefaultPortDescriptor
	   };

	   regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
	                              {
		                              var res = new CameraService(conParam, subParams);
		                              // Uses the same detection substream type as the R-series.
		                              res.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof (MideDor.DevCon.Torvizo.Models.T_Series.Detection.Torvizo_TSeries_DetectionSubStream);
		                              if (subParams[0].StreamFormat == VideoStreamFormats.Jpeg)
		                              {
			                              // All four video stream entries use one class, and each
			                              // pair is set only when its substream is Jpeg, as in the
			                              // V-series factory.
			                              res.SubStreamTypes[ChannelStreamTypes.Primary] = typeof (PsiaMpeg4Stream2);
			                              res.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof (PsiaMpeg4Stream2);
		                              }

		                              if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.Jpeg)
		                              {
			                              res.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof (PsiaMpeg4Stream2);
			                              res.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof (PsiaMpeg4Stream2);
		                              }


		                              return res;
	                              };

	   host.RegisterDevType(regInfo);

	   host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
	                                {
		                                DeviceTypeGuid = new Guid(TSeriesGuid),
		                                StreamFormat = VideoStreamFormats.Jpeg,
		                                ConnectionType = NetworkConnectionTypes.Udp,
		                                Capabilities =
		                                {
			                                SupportedStreamTypes = ChannelStreamTypes.Primary |
			                                                       ChannelStreamTypes.ExtraStream |
			                                                       ChannelStreamTypes.PrimarySecondary |
			                                                       ChannelStreamTypes.ExtraArchiveStream |
			                                                       ChannelStreamTypes.MdStream,
			                                SupportedExtraParameters = new DeviceParameters[2],
			                                SupportedDeviceParameters = new DeviceParameters[2]
		                                }
	                                });
   }
   //Caldabex X-series PTZ
   private void InitializeCaldabexPTZ(IPluginHost host)
   {
	   // The whole registration is one object initializer. GetDiscoveryKit is bound as a method
	   // group, so the host gets a new kit each time it calls it.
	   host.RegisterDevType(new DevType_RegInfo
	                        {
		                        DeviceTypeGuid = new Guid(XSeriesGuid),
		                        DevTypeModelName = ModelNames[new Guid(XSeriesGuid)],
		                        DevTypeBrandName = BrandName,
		                        GetDiscoveryKit = GetCaldabexPTZDiscoveryKit,
		                        Capabilities = DevType_Capabilities.OutputSound |
		                                       DevType_Capabilities.SupportsSubStream |
		                                       DevType_Capabilities.PresetsSupport |
		                                       DevType_Capabilities.Ptz |
		                                       DevType_Capabilities.PresetsSupport |
		                                       DevType_Capabilities.Ptz,
		                        ExternalNetworkPortDescriptors = new System.Collections.Generic.List<ExternalNetworkPortDescriptor>
		                                                         {
			                                                         NetworkPortCatalog.DefaultPortDescriptor,
			                                                         CaldabexDetectionPort
		                                                         },
		                        GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		                                           {
			                                           var res = new CameraService(conParam, subParams);
			                                           // MdStream and IO map to the same detection
			                                           // substream type.
			                                           res.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof (MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream);
			                                           res.SubStreamTypes[ChannelStreamTypes.IO] = typeof (MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream);
			                                           // Primary and PrimarySecondary are set without
			                                           // reading subParams[0], so an empty array does not
			                                           // fault here.
			                                           res.SubStreamTypes[ChannelStreamTypes.Primary] = typeof (CaldabexVideoStream);
			                                           res.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof (CaldabexVideoStream);

			                                           // Only the count is checked, not the format.
			                                           // Example: [Jpeg, H264] still maps both extra
			                                           // entries, while a single-element array leaves them
			                                           // untouched.
			                                           if (subParams.Length == 2)
			                                           {
				                                           res.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof (CaldabexVideoStream);
				                                           res.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof (CaldabexVideoStream);
			                                           }

			                                           return res;
		                                           }
	                        });
	   // This entry uses an Http connection type where the other series use Udp, and it declares
	   // IO among its stream types.
	   host.RegisterMediaStreamInfo(new MediaStream_RegInfo
	                                {
		                                DeviceTypeGuid = new Guid(XSeriesGuid),
		                                StreamFormat = VideoStreamFormats.Jpeg,
		                                ConnectionType = NetworkConnectionTypes.Http,

		                                Capabilities =
		                                {
			                                SupportedStreamTypes = ChannelStreamTypes.Primary |
			                                                       ChannelStreamTypes.ExtraStream |
			                                                       ChannelStreamTypes.PrimarySecondary |
			                                                       ChannelStreamTypes.MdStream |
			                                                       ChannelStreamTypes.IO
		                                }
	                                });

   }

   /// <summary>
   /// Builds a fresh kit on every call with two finder/verifier pairs. Devices found through ONVIF
   /// are checked by a verificator holding KmcModelRegex and the VerifyServiceStatus flag; devices
   /// found by HttpDeviceFinder, an alias of UpnpFinder, are checked by TorvizoVerifier.
   /// </summary>
   private DiscoveryKit GetCaldabexPTZDiscoveryKit()
	{
		var dk = new DiscoveryKit();
		dk.AddTools(new OnvifDeviceFinder(),
			        new OnvifDeviceVerificator(KmcModelRegex, null, RegexVerificationFlags.VerifyServiceStatus));

		dk.AddTools(new HttpDeviceFinder(), new TorvizoVerifier());

		// Default credentials are set once on the kit itself rather than on either finder.
		dk.AuthInformation = new NetworkCredential("admin", "");

		return dk;
	}
}
