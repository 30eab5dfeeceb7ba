/*
 * Holds one stream profile parsed from the camera's status page: its RTSP port, media path and
 * resolution.
 */
using Gardalor.Config;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Util;
using Gardalor.Utilities;
using Basic;

public class UbiquitiVideoProfile : Gardalor.IpDevices.Util.VideoProfile
{
  private int rtspPort;
  private string path;
  private VideoResolution3 resolution;

  public int RtspPort
  {
    get
    {
      return this.rtspPort;
    }
    set
    {
      this.rtspPort = value;
    }
  }

  public string GetPath()
  {
    return this.path;
  }

  public void SetPath(string value)
  {
    this.path = value;
  }

  public VideoResolution3 GetResolution()
  {
    return this.resolution;
  }

  public void SetResolution(VideoResolution3 value)
  {
    this.resolution = value;
  }

  /// <summary>
  /// Path and resolution go to the inherited MediaPath and VideoResolution; the stream provider's
  /// GetMediaPath returns MediaPath.
  /// </summary>
  public UbiquitiVideoProfile(int rtspPort, string path, VideoResolution3 resolution)
  {
    this.RtspPort = rtspPort;
    this.MediaPath = path;
    this.VideoResolution = resolution;
  }
}
