using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Plug-in entry point: registers the single camera model with the host and picks a stream handler
/// per stream format.
/// </summary>
public class MacroscopPlugin18 : Gardalor.IPlugin
{
	#region DeviceTypeGuidText

	public const string DeviceTypeGuidText = "F149B57C-424E-4490-A4EC-D645D52B646C";
	public const string BrandName = "Unic";

	public static Dictionary<Guid, string>				DeviceModelNames;

	/// <summary>
	/// Runs once per AppDomain, before any instance member is used, so the model is known to
	/// DeviceTypeRegistry even before Initialize is called.
	/// </summary>
	static MacroscopPlugin18()
	{
		DeviceModelNames = new Dictionary<Guid, string>();
		DeviceModelNames.Add(new Guid(DeviceTypeGuidText), "UIP-250HD");

		// Iterates keys and reads back by key; adding a model to the dictionary is enough to have
		// it registered here too.
		foreach (Guid vForIter in DeviceModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(vForIter, DeviceModelNames[vForIter]);
		}
	}

	#endregion
	#region Public Members

	/// <summary>
	/// A new Guid is parsed on every read, but the value is fixed, so callers always see the same
	/// Id.
	/// </summary>
	public Guid								Id { get { return new Guid("FDEEC569-7564-4B0E-928C-99645B5E2647"); } }

	public string							Name { get { return BrandName; } }

	public string Vendor														{ get { return "Macroscop"; } }

    #endregion

    #region Public Methods

	public void Initialize(Gardalor.IPluginHost host)
	{
		// The log manager is set before registration so that logging from the callbacks registered
		// below already has a target.
		LogFacade.LogManager = host.GetCamerasLogManager();
		RegisterDeviceTypes(host);
	}

    #endregion

    #region Private Methods

	private void RegisterDeviceTypes(IPluginHost host)
	{
		{
			DevType_RegInfo			vRegInfo				= new DevType_RegInfo();
			vRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
			vRegInfo.DevTypeModelName = DeviceModelNames[vRegInfo.DeviceTypeGuid];
			vRegInfo.DevTypeBrandName = BrandName;
			vRegInfo.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.Sound;
			// subParams[0] is always read, so the host must pass at least one entry; an index 1
			// entry is used only when exactly two are passed.
			vRegInfo.GetCameraService =
				(conParam, subParams) =>
				{
					CameraService vCamera =
						new CameraService(conParam, subParams);
					// A format other than MJPEG, MPEG-4 or H.264 leaves the main stream entry
					// unset.
					if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
						vCamera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(
							MjpegFrameProvider4);
					else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
						vCamera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(
							Mpeg4FrameProvider3);
					else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
						vCamera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(IpCamHttpStream);

					if (subParams.Length == 2)
					{
						if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
							vCamera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(
								MjpegFrameProvider4);
						else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
							vCamera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(
								Mpeg4FrameProvider3);
						else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
							vCamera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(
								IpCamHttpStream);
					}

					return vCamera;
				};

			// Returns true whatever the format, including formats that none of the branches
			// handle.
			vRegInfo.SetDeviceParameters =
			(conParams, subParams) =>
			{
				if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
					MjpegFrameProvider4.SetCameraSettings(conParams, subParams);
				else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
					Mpeg4FrameProvider3.SetCameraSettings(conParams, subParams);
				else if (subParams.StreamFormat == VideoStreamFormats.H264)
					IpCamHttpStream.SetCameraSettings(conParams, subParams);
				

				return true;
			};
			host.RegisterDevType(vRegInfo);
		}

		{
			// One MediaStream_RegInfo is registered per format; all three offer main and sub
			// streams over a simple connection.
			MediaStream_RegInfo			vRegInfo					= new MediaStream_RegInfo();
			vRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
			vRegInfo.StreamFormat		= VideoStreamFormats.MJPEG;
			vRegInfo.ConnectionType		= NetworkConnectionTypes.Http;
			vRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		    // Two-element arrays whose entries stay at the DeviceParameters default.
		    vRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            vRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            host.RegisterMediaStreamInfo(vRegInfo);
		}
		{
			MediaStream_RegInfo vRegInfo = new MediaStream_RegInfo();
			vRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
			vRegInfo.StreamFormat = VideoStreamFormats.MPEG4;
			vRegInfo.ConnectionType = NetworkConnectionTypes.Http;
			vRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
			vRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            vRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            host.RegisterMediaStreamInfo(vRegInfo);
		}
		{
			MediaStream_RegInfo vRegInfo = new MediaStream_RegInfo();
			vRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
			vRegInfo.StreamFormat = VideoStreamFormats.H264;
			vRegInfo.ConnectionType = NetworkConnectionTypes.Http;
			vRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
			vRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            vRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            host.RegisterMediaStreamInfo(vRegInfo);
		}
	}

    #endregion
}
