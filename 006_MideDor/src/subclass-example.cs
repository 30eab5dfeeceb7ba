/*
 * Defines four RTSP frame providers and a capability reader. Each provider builds a
 * StreamPathResolver from its connection and sub-stream parameters and gets its TCP port from it.
 * The three video providers enable keep-alive and use fixed media paths. The audio provider sets
 * big-endian bit order and takes its media path from the resolver. ProfileCapabilityReader fetches
 * a monitoring CGI page through CgiClient in the background, then extracts profile names from it;
 * EndGetCapabilities must receive the IAsyncResult returned by BeginGetCapabilities.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

public class H264StreamProvider6 : RtspFrameProvider
{
    private readonly StreamPathResolver _pathResolver;

    public H264StreamProvider6 (Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.UseKeepAlive = true;
        _pathResolver = new StreamPathResolver(conParams,subParams);
    }

    protected override string GetMediaPath()
    {
        // This path is fixed and does not depend on the sub-stream parameters.
        return "/H264/media.smp";
    }

    protected override int GetTcpPort()
    {
        return _pathResolver.GetRtspPort();
    }
}

public class MjpegStreamProvider4 : RtspFrameProvider
{
    private readonly StreamPathResolver _pathResolver;
    public MjpegStreamProvider4 (Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.UseKeepAlive = true;
        _pathResolver = new StreamPathResolver(conParams, subParams);
    }

    protected override string GetMediaPath()
    {
        return "/MJPEG/media.smp";
    }

    protected override int GetTcpPort()
    {
        return _pathResolver.GetRtspPort();
    }
}

public class SamsungMpeg4StreamProvider : RtspFrameProvider
{
    private readonly StreamPathResolver _pathResolver;
    public SamsungMpeg4StreamProvider (Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base (conParams, subParams)
    {
        StreamOptions4.UseKeepAlive = true;
        _pathResolver = new StreamPathResolver(conParams, subParams);
    }

    protected override string GetMediaPath()
    {
        return "/MPEG4/media.smp";
    }

    protected override int GetTcpPort()
    {
        return _pathResolver.GetRtspPort();
    }
}

internal class AudioStreamProvider2 : RtspFrameProvider
{
    private readonly StreamPathResolver _pathResolver;
    public AudioStreamProvider2 (Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base (conParams, subParams)
    {
        // Audio samples are read as big-endian. Unlike the video providers, this provider does not
        // enable keep-alive.
        StreamOptions4.BitOrder = Gardalor.Frames.Sound.GBitOrder.BigEndian;
        _pathResolver = new StreamPathResolver(conParams, subParams);
    }

    protected override int GetTcpPort()
    {
        return _pathResolver.GetRtspPort();
    }

    protected override string GetMediaPath()
    {
        // Unlike the video providers, the path comes from the resolver rather than a constant.
        return _pathResolver.GetMediaPath();
    }
}

internal class ProfileCapabilityReader : CapabilitiesProviderBase
{
    private readonly Func<string> _readMonitoringPage;
    private readonly CgiClient _cgiClient;
    /// <summary>
    /// Matches text such as profilename[2] = "Main", capturing "2" and "Main". Because the name
    /// pattern is \S+, a quoted name that contains whitespace does not match.
    /// </summary>
    private readonly Regex _profileNameRegex = new Regex("profilename\\[(?<profileNumber>\\d+)\\]\\s*=\\s*\"(?<profileName>\\S+)\"", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    public ProfileCapabilityReader(ConnectionParameters connectionParameters) : base(connectionParameters)
    {
        _cgiClient = new CgiClient(connectionParameters);
        // The delegate is stored in a field so that EndInvoke is called on the same delegate
        // instance that began the call.
        _readMonitoringPage = ReadMonitoringPage;
    }

    public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state)
    {
        // Runs the blocking CGI read on a thread-pool thread; the caller's state is passed
        // through as AsyncState.
        return _readMonitoringPage.BeginInvoke(callback, state);
    }

    public override DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult)
    {
        // Blocks until the page read finishes and rethrows any exception from it, such as
        // UnauthorizedException or CgiCommandExecutorException.
        var page = _readMonitoringPage.EndInvoke(asyncResult);
      var matches = _profileNameRegex.Matches(page);
      var profileNames = new List<string>();
      foreach (Match m in matches)
      {
        if (m.Success)
        {
          // Names are added in page order and duplicates are kept; a page with no matches yields
          // an empty list.
          profileNames.Add(m.Groups["profileName"].Value);
        }
      }
  
      return new DeviceCapabilities(profileNames);
  }
  
  private string ReadMonitoringPage()
  {
        // On the first request, this call also triggers CgiClient's one-time HTTPS probe.
        return _cgiClient.SendGetRequest("/home/monitoring.cgi");
    }
}
