/*
 * Picks the host, media path, ports and transport order for an RTSP camera stream from one address
 * string, with flags from its params part changing how the base provider connects. The constructor
 * reads the params once into _addressParams and sets stream options from them.
 * SelectConnectionTypes, IpAddress, GetMediaPath and GetPort read the same field again later. When
 * the stream is compressed and params are present, host, path and ports come from the alternate
 * helpers instead of the plain address parts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

using Basic.Utils.Network;
using Basic.Protocols.RtspRtp.Rtsp;
using CameraStreamBase4 = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

public class AddressRtspFrameProvider : CameraStreamBase4
{
  /// <summary>
  /// Params part of the address, empty rather than null when absent; flags are found by substring
  /// search, so a flag also matches inside any longer token that contains it.
  /// </summary>
  private readonly string _addressParams;

  public AddressRtspFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
    this.ConnectionTypes = new List<ConnectionType>
    {
      ConnectionType.HTTP,
      ConnectionType.TCP,
      ConnectionType.UDP
    };
    this._addressParams = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Params, string.Empty);
    this.StreamOptions4.BitOrder = GBitOrder.MSB;
    this.StreamOptions4.DisableRtspKeepAlive = true;
    // Only the first flag of this chain that is present takes effect: with "--nka --nrtcp"
    // keep-alive is turned off but RTCP reports stay on.
    if (this._addressParams.Contains("--nka"))
      this.StreamOptions4.UseKeepAlive = false;
    else if (this._addressParams.Contains("--nrtcp"))
      this.StreamOptions4.DisableRtcpReports = true;
    else if (this._addressParams.Contains("--enablertspka"))
      this.StreamOptions4.DisableRtspKeepAlive = false;
    this.StreamOptions4.PushDeviceChannel = conParams.PushDeviceChannel;
    this.StreamOptions4.ChannelId = conParams.Id;
    // With no params UseRtspTcp keeps whatever value the base gave it; otherwise it is true only
    // when "--orpc" is present.
    if (string.IsNullOrEmpty(this._addressParams))
      return;
    this.StreamOptions4.UseRtspTcp = this._addressParams.Contains("--orpc");
  }

  protected override bool SelectConnectionTypes()
  {
    // These checks are not exclusive, so the last matching flag wins: "--rh --ru" leaves UDP
    // first.
    if (!string.IsNullOrEmpty(this._addressParams) && this._addressParams.Contains("--rh"))
      this.ConnectionTypes = new List<ConnectionType>()
      {
        ConnectionType.HTTP,
        ConnectionType.TCP,
        ConnectionType.UDP
      };
    if (!string.IsNullOrEmpty(this._addressParams) && this._addressParams.Contains("--rt"))
      this.ConnectionTypes = new List<ConnectionType>()
      {
        ConnectionType.TCP,
        ConnectionType.HTTP,
        ConnectionType.UDP
      };
    if (!string.IsNullOrEmpty(this._addressParams) && this._addressParams.Contains("--ru"))
      this.ConnectionTypes = new List<ConnectionType>()
      {
        ConnectionType.UDP,
        ConnectionType.TCP,
        ConnectionType.HTTP
      };
    return base.SelectConnectionTypes();
  }

  protected override string IpAddress { get
  {
    string name = NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.Name, string.Empty);
    if (this.subParams.StreamType != Gardalor.StreamTypes.Compressed || string.IsNullOrEmpty(this._addressParams))
      return name;
    return NetworkAddressHelper.GetAlternateHost(this.conParams.Address, name);
  } }

  protected override string GetMediaPath()
  {
    string str = NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.Pass, string.Empty);
    if (this.subParams.StreamType != Gardalor.StreamTypes.Compressed || string.IsNullOrEmpty(this._addressParams))
      return str;
    return NetworkAddressHelper.GetMediaPath(this.conParams.Address, this.StreamOptions4.MediaPath);
  }

  protected override int GetTcpPort() { return GetPort(ConnectionType.TCP); }
  protected override int HttpPort { get { return GetPort(ConnectionType.HTTP); } }
  protected int GetPort(ConnectionType type)
  {
    string defaultHttpPort = (80).ToString(CultureInfo.InvariantCulture);
    string defaultRtspPort = (554).ToString(CultureInfo.InvariantCulture);
    // Both ports read the same Port part and differ only in the default: an address with no port
    // gives TCP 554 and HTTP 80, while ":8554" gives 8554 to both. A non-numeric port makes
    // int.Parse throw.
    int rtspPort = int.Parse(NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.Port, defaultRtspPort));
    int httpPort = int.Parse(NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.Port, defaultHttpPort));
    if (this.subParams.StreamType == Gardalor.StreamTypes.Compressed && !string.IsNullOrEmpty(this._addressParams))
    {
      rtspPort = int.Parse(NetworkAddressHelper.GetPort(this.conParams.Address, defaultRtspPort));
      httpPort = int.Parse(NetworkAddressHelper.GetPort(this.conParams.Address, defaultHttpPort));
    }
    if (type == ConnectionType.HTTP)
      return httpPort;
    return rtspPort;
  }
}
