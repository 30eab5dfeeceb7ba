using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
// The request body and the asynchronous request, named nowhere under these names, joined to the built
// WebRequestData and AsyncHttpStreamReader (through WebRequestAsyncExtensions: the same arguments, the reply as text).
using PostRequestData = WebRequestData;
using AsyncRequestHelper = WebRequestAsyncExtensions;

public class CameraCapabilitiesProvider : CapabilitiesProviderBase
{
  /// <summary>
  /// The camera reports how many video profiles it has, e.g. "Video.Profile.Count=3", and each one
  /// becomes a name such as "profile1".
  /// </summary>
  private readonly Regex _profilesCountRegex = new Regex(@"Video\.Profile\.Count=(?<profilesCount>\d+)",
                                              RegexOptions.Multiline | RegexOptions.IgnoreCase);
  /// <summary>
  /// This list is kept on the instance and cleared at the start of each EndGetCapabilities call, so it
  /// holds only the profiles of the current response; each call returns a copy of it.
  /// </summary>
  private readonly List<string> _profiles = new List<string>();

  public CameraCapabilitiesProvider(ConnectionParameters connectionParameters) : base(connectionParameters) { }

  /// <summary>
  /// The capability query is a form-encoded POST with body "action=get", not a GET with a query
  /// string.
  /// </summary>
  public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state)
  {
    CgiRequest2 url = new CgiRequest2(ConnectionParameters, "/cgi-bin/nobody/Capability.cgi");
    PostRequestData data = new PostRequestData("action=get");
    WebRequest request = WebRequestFactory.CreatePostRequest(url);
    request.ContentType = "application/x-www-form-urlencoded";

    var result = AsyncRequestHelper.AsyncGetReadableStream(request, data, callback, state);
    return result;
  }

  public override Gardalor.IpDevices.DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult)
  {
    var response = AsyncRequestHelper.ReadResponseAsUtf8String(asyncResult);
    _profiles.Clear();
    if (string.IsNullOrEmpty(response) == false)
    {
      Match countMatch = _profilesCountRegex.Match(response);
      if (countMatch.Success)
      {
        // Profile names are numbered from 1, so a count of 3 yields "profile1", "profile2" and
        // "profile3"; a count of 0 adds nothing.
        int profilesCount = int.Parse(countMatch.Groups["profilesCount"].Value);
        for (int i = 1; i <= profilesCount; i++)
        {
          _profiles.Add("profile" + i);
        }
      }
      else
      {
        // If there is no profile count, every "name:WxH" token is taken as a profile, e.g.
        // "main:1920x1080,sub:640x360" yields two entries.
        var resolutionMatches = Regex.Matches(response, @"((?<res>\w+:\d+x\d+),?)");
        if (resolutionMatches.Count > 0)
        {
          foreach (Match resolutionMatch in resolutionMatches)
          {
            _profiles.Add(resolutionMatch.Groups["res"].Value);
          }
        }
      }
    }

    // An empty response, or one matching neither pattern, still returns capabilities with no
    // profiles added.
    return new Gardalor.IpDevices.DeviceCapabilities(new List<string>(_profiles));
  }
}
