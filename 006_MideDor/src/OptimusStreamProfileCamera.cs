/*
 * Defines a camera that turns off wiper-control support and exposes two PTZ direction resolvers.
 * The main profile uses the high set of diagonal direction codes and the sub profile uses the low
 * set. HighStreamProfile and LowStreamProfile differ only in the four diagonal codes they return.
 */
using System;
using System.IO;
using Gardalor.IO;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Protocols.Http;
using Basic.Protocols.RtspRtp.Rtsp;

internal class OptimusStreamProfileCamera : CameraBase
{
	/// <summary>
	/// Each resolver is created once per camera, and the MainProfile and SubProfile properties
	/// return the same instances.
	/// </summary>
	private readonly PtzDirectionResolver mainProfile = new HighStreamProfile();
	private readonly PtzDirectionResolver subProfile = new LowStreamProfile();

	public OptimusStreamProfileCamera(Func<Stream> streamFactory, string address)
		: base(streamFactory, address)
	{
		base.PtzCapabilities2.WipersControlSupports = false;
	}

	public override PtzDirectionResolver MainProfile
	{
		get
		{
			return this.mainProfile;
		}
	}

	public override PtzDirectionResolver SubProfile
	{
		get
		{
			return this.subProfile;
		}
	}
}

internal class HighStreamProfile : PtzDirectionResolver
{
	public override int UpLeftCode
	{
		get
		{
			return 41;
		}
	}

	public override int UpRightCode
	{
		get
		{
			return 42;
		}
	}

	public override int DownLeftCode
	{
		get
		{
			return 37;
		}
	}

	public override int DownRightCode
	{
		get
		{
			return 38;
		}
	}
}

/// <summary>
/// Each code here is the matching HighStreamProfile code minus 32, for example 41 becomes 9 and 38
/// becomes 6.
/// </summary>
internal class LowStreamProfile : PtzDirectionResolver
{
	public override int UpLeftCode
	{
		get
		{
			return 9;
		}
	}

	public override int UpRightCode
	{
		get
		{
			return 10;
		}
	}

	public override int DownLeftCode
	{
		get
		{
			return 5;
		}
	}

	public override int DownRightCode
	{
		get
		{
			return 6;
		}
	}
}
