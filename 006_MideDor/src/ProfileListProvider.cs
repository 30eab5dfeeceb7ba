using System;
using System.Net;
using System.Net.Sockets;
using Basic;
using Basic.Exceptions;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.Config;
using Gardalor;

/// <summary>
/// Reads the camera's video profile list from /config/video.cgi and reports each profile as
/// "Profile N".
/// </summary>
public class ProfileListProvider : CapabilitiesProviderBase
{
    
    /// <summary>
    /// The lookbehind keeps all the digits after "profile_id_", so "profile_id_12" yields
    /// "12".
    /// </summary>
    private readonly System.Text.RegularExpressions.Regex profileIdRegex
        = new System.Text.RegularExpressions.Regex(@"(?<=profile_id_)\d+", System.Text.RegularExpressions.RegexOptions.IgnoreCase |
                                                                 System.Text.RegularExpressions.RegexOptions.Multiline);

    /// <summary>
    /// This list belongs to the instance and is cleared at the start of each EndGetCapabilities
    /// call, so it holds only the profiles of the current response; each call returns a copy of it.
    /// </summary>
    private readonly List<string> profiles = new List<string>();

    public ProfileListProvider(ConnectionParameters connectionParameters) : base(connectionParameters)
    {
    }

    public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state)
    {
        CgiRequest2 request =
            new CgiRequest2(ConnectionParameters, "/config/video.cgi");
        WebRequest webRequest = WebRequestFactory.CreateWebRequest(request);
        IAsyncResult result = webRequest.AsyncGetReadableStream(
            (WebRequestData)null, callback, state);
        return result;
    }

    /// <summary>
    /// A response with no match gives capabilities with an empty profile list, not an error.
    /// </summary>
    public override DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult)
    {
        string response = asyncResult.ReadResponseAsUtf8String();
        profiles.Clear();
        System.Text.RegularExpressions.MatchCollection matches = profileIdRegex.Matches(response);
        if (matches.Count > 0)
        {
            // Profiles keep the order in which their ids appear in the response, and duplicate ids
            // give duplicate entries.
            for (int i = 0; i < matches.Count; i++)
            {
                profiles.Add("Profile " + matches[i].Value);
            }
        }
        return new DeviceCapabilities(new List<string>(profiles));
    }

    

}
