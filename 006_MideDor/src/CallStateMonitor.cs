/*
 * Keeps track of whether a call on a device was accepted and turns call-state notification text
 * into events. The accepted flag sits in a static concurrent dictionary keyed by connection id, so
 * every monitor for the same id shares one flag. Construction resets the flag to false, and
 * Dispose removes the entry. AcceptCall sets it to true, DenyCall sets it to false, and CloseCall
 * also sends a port action request before clearing it. Notifications with CallState Calling raise
 * CallingStarted, while Idle, or Active while the call is not accepted, raise CallEnded.
 */
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;

public class CallStateMonitor
    : System.IDisposable
{
    static readonly ConcurrentDictionary<Guid, bool> GuidToAcceptedByMacroscopMap =
        new ConcurrentDictionary<Guid, bool>();

    readonly ConnectionParameters _conParams;
    readonly CgiWebClient _webRequestHelper;

    /// <summary>
    /// A missing key is logged and reads as false, because the out variable then holds its default.
    /// </summary>
    bool IsCallAccepted
    {
        get
        {
            bool macroscopCallingRecordingIsAccepted;
            if (!GuidToAcceptedByMacroscopMap.TryGetValue(_conParams.Id, out macroscopCallingRecordingIsAccepted))
            {
                Logger.LogError("Не найден ключ в словаре  GuidToAcceptedByMacroscopMap");
            }

            return macroscopCallingRecordingIsAccepted;
        }
    }

    public CallStateMonitor(ConnectionParameters conParams)
    {
        _conParams = conParams;
        _webRequestHelper = new CgiWebClient();

        SetCallAccepted(false);
    }

    /// <summary>
    /// Matches a "Changed" property operation followed, possibly across lines thanks to Singleline,
    /// by the CallState name, and captures its Value.
    /// </summary>
    readonly Regex _callStateRegex =
    new Regex(@"UtcTime=""\S*""\s*PropertyOperation=""Changed""(.*?)" +
                        @"Name=""CallState""\s*" +
                        @"Value=""(?<callState>(\w*))""",
                        RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    public void CloseCall()
    {
        var request = new RequestSettings(_conParams, "/axis-cgi/io/port.cgi" + "?action=6:/5000%5C");
        var webRequest = WebRequestFactory.CreateGetRequest(request);

        _webRequestHelper.DownloadString(webRequest);
        SetCallAccepted(false);
    }
    public void HandleCallStateNotification(string b)
    {
        // When the text does not match, the group value is empty, no branch is taken and no event
        // is raised.
        var c = _callStateRegex.Match(b).Groups["callState"].Value;
        if (string.Equals(c, "Calling"))
        {
            OnCalling();
        }
        else if (string.Equals(c, "Idle") || string.Equals(c, "Active") && !IsCallAccepted
                )
        {
            OnIdle();
        }
    }
    void OnCalling()
    {
        RaiseCallingStarted();
    }
    void OnIdle()
    {
        RaiseCallEnded();
    }
    void RaiseCallingStarted()
    {
        // Copying the delegate to a local before the null check keeps an unsubscribe between the
        // check and the call from causing a null invocation.
        EventHandler handler = CallingStarted;
        if (handler != null)
        {
            handler(this, new EventArgs());
        }
    }
    void RaiseCallEnded()
    {
        EventHandler handler = CallEnded;
        if (handler != null)
        {
            handler(this, new EventArgs());
        }
    }

    public event EventHandler CallingStarted;
    public event EventHandler CallEnded;

    void SetCallAccepted(bool b)
    {
        // AddOrUpdate stores the value whether or not the id is already present, overwriting any
        // earlier flag.
        GuidToAcceptedByMacroscopMap.AddOrUpdate(_conParams.Id, b, (c, d) => b);
    }

    void RemoveCallAccepted()
    {
        bool c;
        GuidToAcceptedByMacroscopMap.TryRemove(_conParams.Id, out c);
    }

    public void AcceptCall()
    {
        SetCallAccepted(true);
    }

    public void DenyCall()
    {
        SetCallAccepted(false);
    }

    public void Dispose()
    {
        RemoveCallAccepted();
    }
}
