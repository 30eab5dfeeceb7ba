/*
 * Runs an RTSP frame session whose port and media path come from an OnvifStreamProvider client.
 * TryConnect tries connection types one at a time. When IO processing or camera motion detection
 * is on and the client supports events, it takes a SubscriptionSession shared under a key and
 * attaches motion, tamper and hardware-failure handlers that forward to the base class. Disconnect
 * clears cached tokens, detaches those handlers and returns the shared subscription before the
 * base disconnects.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.IpDevices;
using Gardalor;
using Gardalor.Config.Requests;
using Basic.Protocols.RtspRtp.Onvif.Actions;
using Basic.Utils;
using Basic.Utils.Events;
using Basic.Utils.Network;
using System.Windows;

internal class OnvifRtspSession : BaseFrameProvider2
{
    public const int DefaultPort = 80;

    protected readonly OnvifStreamProvider Client;
    private readonly string issueNotifierKey;
    private SubscriptionSession _issueNotifier;

    protected override NetworkStreamType GetNetworkStreamType()
    {
        // Sound selects the audio variant. When camera motion detection is on but the client has
        // no events, the RTP variant is swapped for plain UDP; for example, sound on gives
        // UDP_WITH_AUDIO.
        NetworkStreamType streamType = conParams.IsSoundOn ?
            NetworkStreamType.RTP_UDP_WITH_AUDIO :
            NetworkStreamType.RTP_OVER_UDP;

        if (conParams.IsCamMDEnabled && !Client.EventsAreSupported)
        {
            streamType = streamType == NetworkStreamType.RTP_UDP_WITH_AUDIO ?
                NetworkStreamType.UDP_WITH_AUDIO :
                NetworkStreamType.UDP;
        }

        return streamType;
    }

    protected virtual bool SupportsEvents { get { return false; } }

    protected override bool TryConnect()
    {
        // AdditionalParams is parsed into preferred connection types. If any result, they replace
        // the configured list as the order of attempts.
        string preferedConnectionTypesStr = subParams.AdditionalParams;
        List<ConnectionType> preferedConnectionTypes = BaseFrameProvider2
            .GetPreferedConnectionTypes(preferedConnectionTypesStr);

        // A copy is kept so the full list can be restored when every attempt fails.
        List<ConnectionType> originalConnectionTypes = new List<ConnectionType>(ConnectionTypes);
        IEnumerable<ConnectionType> priorities = new List<ConnectionType>(ConnectionTypes);
        if (preferedConnectionTypes.Any())
        {
            priorities = preferedConnectionTypes;
        }

        foreach (ConnectionType tryType in priorities)
        {
            // Narrowing the list to one entry makes the base TryConnect use only the type being
            // tried.
            ConnectionTypes = new List<ConnectionType> { tryType };
            Client.Connect(tryType);
            if (conParams.IsIOProcessingOn || conParams.IsCamMDEnabled)
            {
                if (!Client.EventsAreSupported)
                {
                    Logger.Warning("Подписка на события не поддерживается");
                }
                else if (_issueNotifier == null)
                {
                    // Takes the subscription stored under issueNotifierKey, with
                    // CreateIssueNotifier as the factory. Disconnect gives it back with Return
                    // under the same key.
                    _issueNotifier = SharedObject<SubscriptionSession>.Get(
                        issueNotifierKey, CreateIssueNotifier);
                    // Handlers are added only when the subscription is first taken, so later
                    // attempts do not attach them again.
                    _issueNotifier.MotionDetectionEnd += OnMotionEnd;
                    _issueNotifier.TamperDetect += OnTamper;
                    _issueNotifier.HardwareFailure += OnHardwareFailure;
                }
            }

            // On success, ConnectionTypes stays narrowed to the single type that worked.
            bool isSetupSucceed = base.TryConnect();
            if (isSetupSucceed)
            {
                return true;
            }
        }

        ConnectionTypes = originalConnectionTypes;
        Logger.Warning("Onvif. Could not connect with any connection type.");
        return false;
    }

    protected override void Disconnect()
    {
        Client.ClearCachedTokens();

        // Handlers are detached before Return, so this instance stops receiving events from the
        // shared session. Nulling the field lets the next TryConnect take the session again.
        if (_issueNotifier != null)
        {
            _issueNotifier.MotionDetectionEnd -= OnMotionEnd;
            _issueNotifier.TamperDetect -= OnTamper;
            _issueNotifier.HardwareFailure -= OnHardwareFailure;
            SharedObject<SubscriptionSession>.Return(issueNotifierKey);
            _issueNotifier = null;
        }

        base.Disconnect();
    }

    protected override int GetPort()
    {
        return Client.RtspPort;
    }

    protected override string GetUrlPath()
    {
        return Client.RtspMediaPath;
    }

    private SubscriptionSession CreateIssueNotifier()
    {
        // The new session subscribes to IO events before it is handed out for sharing.
        SubscriptionSession newIssueNotifier = new SubscriptionSession(
            conParams, AllSubParams, false, false);
        newIssueNotifier.SubscribeOnIOEvents();
        return newIssueNotifier;
    }

    private void OnMotionEnd(object sender, EventArg<Rect[]> eArg)
    {
        // The motion regions carried by the event are passed to the base motion handler.
        base.OnDeviceMotion(eArg.Value);
    }

    private void OnTamper(object sender, EventArgs eArgs)
    {
        base.OnTamper();
    }

    private void OnHardwareFailure(object sender, StatusChangedArgs eArgs)
    {
        // The command and sub-index from the status change are forwarded unchanged to the base
        // handler.
        base.OnHardwareFailure(eArgs.Command, eArgs.SubIndex);
    }
}
