/*
 * Builds configured WCF clients for the ONVIF device services. OnvifSecurity holds one credential
 * and a password mode, and from them produces a SOAP 1.2 HTTP binding, the WCF client credentials
 * and, for some modes, a username-token header behavior whose clock is shifted by a server/local
 * time pair. OnvifClientFactory pairs that security object with endpoint addresses, and every
 * Create method follows the same order: build the binding, construct the client, apply
 * credentials, then add behaviors. The events, pull-point and subscription-manager clients
 * afterwards swap in a copy of their binding that uses WS-Addressing 1.0. GetDeviceDateTime reads
 * the device clock, trying first without the header and then with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Threading;

using MideDor.DevCon.Onvif.Core;
using ParsecPlugin.Onvif.Clients;

using OnvifDeviceManagment = MideDor.OnvifDeviceManagment;
using OnvifMedia = MideDor.OnvifMedia;
using OnvifPtz = MideDor.OnvifPtz;
using OnvifImaging = MideDor.OnvifImaging;
using OnvifEvents = MideDor.OnvifEvents;
using OnvifRecordingControl = MideDor.OnvifRecordingControl;
using OnvifRecordingSearch = MideDor.OnvifRecordingSearch;
using OnvifReplay = MideDor.OnvifReplay;
using OnvifMedia2 = MideDor.OnvifMedia2;



/// <summary>
/// One instance is shared by every client a factory creates, so changing PasswordType or the time
/// bases affects only clients built afterwards.
/// </summary>
class OnvifSecurity
{
    private readonly NetworkCredential _credential;
    private SecurityPasswordType _passwordType;
    private DateTime _timeShift;
    private DateTime _nowOffset;



    /// <summary>
    /// Per mode: Anonymous sends no credentials, no header, HTTP anonymous; CredentialsOnly sets
    /// credentials with HTTP Basic and no header; Digest sets credentials with HTTP Digest plus the
    /// header; Text sets credentials with the header over HTTP anonymous.
    /// </summary>
    public OnvifSecurity(NetworkCredential credential, SecurityPasswordType passwordType = SecurityPasswordType.Digest)
    {
        _credential = credential;
        _passwordType = passwordType;
        // Both bases start at the same instant, so until either is changed GetNowUtcWithOffset
        // returns plain local UTC time.
        ServerTimeBase = DateTime.UtcNow;
        _nowOffset = ServerTimeBase;
    }



    public SecurityPasswordType PasswordType
    {
        get { return _passwordType; }
        set { _passwordType = value; }
    }

    /// <summary>
    /// The device time that corresponds to LocalTimeBase; the two are meant to be set as a pair.
    /// </summary>
    public DateTime ServerTimeBase
    {
        get { return _timeShift; }
        set { _timeShift = value; }
    }

    public DateTime LocalTimeBase
    {
        get { return _nowOffset; }
        set { _nowOffset = value; }
    }



    /// <summary>
    /// Does nothing for Anonymous; for every other mode the user name and password go onto the WCF
    /// credentials, which the Basic or Digest transport scheme chosen in CreateBinding then uses.
    /// </summary>
    public void ApplyCredentials(ClientCredentials cliCreds)
    {
        if (_passwordType == SecurityPasswordType.Anonymous)
        {
            return;
        }

        cliCreds.UserName.UserName = _credential.UserName;
        cliCreds.UserName.Password = _credential.Password;
    }

    /// <summary>
    /// Adds the header for every mode except CredentialsOnly and Anonymous.
    /// KeyedByTypeCollection.Add throws if a SecurityHeaderBehavior is already present, so this
    /// runs once per new client.
    /// </summary>
    public void SetBehaviors(KeyedByTypeCollection<IEndpointBehavior> behaviors)
    {
        if (_passwordType == SecurityPasswordType.CredentialsOnly || _passwordType == SecurityPasswordType.Anonymous)
        {
            return;
        }

        // The clock is passed as a delegate rather than a fixed time, so the header can read a
        // fresh shifted time.
        var secHdr = new UsernameTokenHeader(_credential.UserName, _credential.Password, GetNowUtcWithOffset, _passwordType);
        var secHdrs = new MessageHeader[] { secHdr };
        var wsInspector = new SecurityHeaderInspector(secHdrs);
        var endpBeh = new SecurityHeaderBehavior(wsInspector);
        behaviors.Add(endpBeh);
    }

    public CustomBinding CreateBinding()
    {
        // Keep-alive is off, so requests do not reuse a connection; responses over 1048576 bytes
        // (1 MiB) are rejected.
        var httpTransportBindingElement = new HttpTransportBindingElement()
        {
            KeepAliveEnabled = false,
            MaxReceivedMessageSize = 1048576,
        };

        switch (_passwordType)
        {
            case SecurityPasswordType.Anonymous:
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Anonymous;
                break;

            case SecurityPasswordType.CredentialsOnly:
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Basic;
                break;

            case SecurityPasswordType.Digest:
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Digest;
                break;

            case SecurityPasswordType.Text:
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Anonymous;
                break;
        }

        // SOAP 1.2 with no WS-Addressing headers; UTF8Encoding(false) writes no byte-order mark.
        var textMessageEncoding = new TextMessageEncodingBindingElement
        {
            MessageVersion = MessageVersion.CreateVersion(EnvelopeVersion.Soap12, AddressingVersion.None),
            WriteEncoding = new UTF8Encoding(false)
        };

        var binding = new CustomBinding();
        // The encoder is added before the transport because a CustomBinding needs its transport
        // element last.
        binding.Elements.Add(textMessageEncoding);
        binding.Elements.Add(httpTransportBindingElement);

        var timeoutSpan = TimeSpan.FromSeconds(15.0);
        binding.OpenTimeout = timeoutSpan;
        binding.ReceiveTimeout = timeoutSpan;
        binding.SendTimeout = timeoutSpan;
        binding.CloseTimeout = timeoutSpan;

        return binding;
    }


    /// <summary>
    /// Example: ServerTimeBase 12:00:00, LocalTimeBase 11:58:00, local now 11:58:30 gives 12:00:00
    /// + 0:00:30 = 12:00:30.
    /// </summary>
    private DateTime GetNowUtcWithOffset()
    {
        return _timeShift + (DateTime.UtcNow - _nowOffset);
    }

}


/// <summary>
/// Stateless apart from the two injected objects; each Create call returns a new, unopened client
/// that the caller must dispose.
/// </summary>
class OnvifClientFactory
{
    private readonly MideDor.DevCon.OnvifEndpoints _endpointAddresses;
    private readonly OnvifSecurity _credential;



    public MideDor.DevCon.OnvifEndpoints Endpoints
    {
        get { return _endpointAddresses; }
    }
    public OnvifSecurity Security
    {
        get { return _credential; }
    }


    public OnvifClientFactory(MideDor.DevCon.OnvifEndpoints endpointAddr, OnvifSecurity credential)
    {
        _endpointAddresses = endpointAddr;
        _credential = credential;
    }



    /// <summary>
    /// Passing false skips the username-token header; only GetDeviceDateTime does so.
    /// </summary>
    public OnvifDeviceManagment.DeviceClient CreateDeviceClient(bool needBehaviors = true)
    {
        var devCli = new OnvifDeviceManagment.DeviceClient(_credential.CreateBinding(), _endpointAddresses.DeviceEndpoint);
        _credential.ApplyCredentials(devCli.ClientCredentials);

        if (needBehaviors)
        {
            _credential.SetBehaviors(devCli.Endpoint.Behaviors);
        }

        return devCli;
    }

    /// <summary>
    /// Any exception other than ThreadInterruptedException or OutOfMemoryException triggers one
    /// retry with the header; an exception from that retry propagates. A null response or a missing
    /// UTCDateTime returns local UtcNow instead.
    /// </summary>
    public DateTime GetDeviceDateTime()
    {
        Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SystemDateTime sysDateTime = null;

        try
        {
            using (var devCli = CreateDeviceClient(false))
            {
                sysDateTime = devCli.GetSystemDateAndTime();
            }
        }
        catch (ThreadInterruptedException) { throw; }
        catch (OutOfMemoryException) { throw; }
        catch
        {
            using (var devCli = CreateDeviceClient(true))
            {
                sysDateTime = devCli.GetSystemDateAndTime();
            }
        }

        if (sysDateTime?.UTCDateTime == null)
        {
            return DateTime.UtcNow;
        }

        var date = sysDateTime.UTCDateTime.Date;
        var time = sysDateTime.UTCDateTime.Time;
        // Milliseconds are dropped; out-of-range fields from the device make the DateTime
        // constructor throw ArgumentOutOfRangeException.
        var result = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second, 0, DateTimeKind.Utc);

        return result;
    }

    public OnvifMedia.MediaClient CreateMediaClient()
    {
        var medCli = new OnvifMedia.MediaClient(_credential.CreateBinding(), _endpointAddresses.MediaEndpoint);
        _credential.ApplyCredentials(medCli.ClientCredentials);
        _credential.SetBehaviors(medCli.Endpoint.Behaviors);

        return medCli;
    }

    /// <summary>The Media2 (profile T) client, at the path the device's services list.</summary>
    public OnvifMedia2.Media2Client CreateMedia2Client()
    {
        var med2Cli = new OnvifMedia2.Media2Client(_credential.CreateBinding(), _endpointAddresses.Media2Endpoint);
        _credential.ApplyCredentials(med2Cli.ClientCredentials);
        _credential.SetBehaviors(med2Cli.Endpoint.Behaviors);

        return med2Cli;
    }

    public OnvifPtz.PTZClient CreatePtzClient()
    {
        var ptzCli = new OnvifPtz.PTZClient(_credential.CreateBinding(), _endpointAddresses.PtzEndpoint);
        _credential.ApplyCredentials(ptzCli.ClientCredentials);
        _credential.SetBehaviors(ptzCli.Endpoint.Behaviors);

        return ptzCli;
    }

    public OnvifImaging.ImagingPortClient CreateImagingClient()
    {
        var imgCli = new OnvifImaging.ImagingPortClient(_credential.CreateBinding(), _endpointAddresses.ImagingEndpoint);
        _credential.ApplyCredentials(imgCli.ClientCredentials);
        _credential.SetBehaviors(imgCli.Endpoint.Behaviors);

        return imgCli;
    }


    /// <summary>
    /// Behaviors are attached to the endpoint, not the binding, so they survive the binding swap
    /// below.
    /// </summary>
    public OnvifEvents.EventPortTypeClient CreateEventClient()
    {
        var evtCli = new OnvifEvents.EventPortTypeClient(_credential.CreateBinding(), _endpointAddresses.EventsEndpoint);
        _credential.ApplyCredentials(evtCli.ClientCredentials);
        _credential.SetBehaviors(evtCli.Endpoint.Behaviors);

        // CreateBindingElements returns a copy; changing its text encoder to Soap12WSAddressing10
        // affects only the new binding. First finds an encoder because CreateBinding always adds
        // one.
        var bindings = evtCli.Endpoint.Binding.CreateBindingElements();
        var textMessageEncoding = (TextMessageEncodingBindingElement)bindings.First(
                x => x is TextMessageEncodingBindingElement
                );
        textMessageEncoding.MessageVersion = MessageVersion.Soap12WSAddressing10;

        var customBinding = new CustomBinding();
        foreach (var bind in bindings)
        {
            customBinding.Elements.Add(bind);
        }

        evtCli.Endpoint.Binding = customBinding;

        return evtCli;
    }

    public OnvifRecordingControl.RecordingPortClient GetRecordCtrlClient()
    {
        var binding = _credential.CreateBinding();

        var recCli = new OnvifRecordingControl.RecordingPortClient(binding, _endpointAddresses.RecordingEndpoint);
        _credential.ApplyCredentials(recCli.ClientCredentials);
        _credential.SetBehaviors(recCli.Endpoint.Behaviors);

        return recCli;
    }

    public OnvifRecordingSearch.SearchPortClient CreateRecordingSearchClient()
    {
        var binding = _credential.CreateBinding();

        var rschCli = new OnvifRecordingSearch.SearchPortClient(binding, _endpointAddresses.SearchEndpoint);
        _credential.ApplyCredentials(rschCli.ClientCredentials);
        _credential.SetBehaviors(rschCli.Endpoint.Behaviors);

        return rschCli;
    }

    public OnvifReplay.ReplayPortClient CreateReplayClient()
    {
        var binding = _credential.CreateBinding();

        var playCli = new OnvifReplay.ReplayPortClient(binding, _endpointAddresses.ReplayEndpoint);
        _credential.ApplyCredentials(playCli.ClientCredentials);
        _credential.SetBehaviors(playCli.Endpoint.Behaviors);

        return playCli;
    }


    /// <summary>
    /// Same rebuild as in CreateEventClient, shared by the pull-point and subscription-manager
    /// clients.
    /// </summary>
    private CustomBinding CreateCustomBindingForPullPoint(Binding binding)
    {
        var bindings = binding.CreateBindingElements();
        var textMessageEncoding = (TextMessageEncodingBindingElement)bindings.First(
                x => x is TextMessageEncodingBindingElement
                );
        textMessageEncoding.MessageVersion = MessageVersion.Soap12WSAddressing10;

        var customBinding = new CustomBinding();
        foreach (var bind in bindings)
        {
            customBinding.Elements.Add(bind);
        }

        return customBinding;
    }

    /// <summary>
    /// The address arrives as a string; EndpointAddress throws on null or a malformed URI.
    /// </summary>
    public OnvifEvents.PullPointSubscriptionClient CreatePullPointClient(string pullPointAddress)
    {
        var ppsCli = new OnvifEvents.PullPointSubscriptionClient(
                    _credential.CreateBinding(),
                    new EndpointAddress(pullPointAddress)
                    );
        _credential.ApplyCredentials(ppsCli.ClientCredentials);
        _credential.SetBehaviors(ppsCli.Endpoint.Behaviors);

        ppsCli.Endpoint.Binding = CreateCustomBindingForPullPoint(ppsCli.Endpoint.Binding);

        return ppsCli;
    }

    public OnvifEvents.SubscriptionManagerClient CreateSubscriptionManagerClient(string subscrAddress)
    {
        var submanCli = new OnvifEvents.SubscriptionManagerClient(
                    _credential.CreateBinding(),
                    new EndpointAddress(subscrAddress)
                    );
        _credential.ApplyCredentials(submanCli.ClientCredentials);
        _credential.SetBehaviors(submanCli.Endpoint.Behaviors);

        submanCli.Endpoint.Binding = CreateCustomBindingForPullPoint(submanCli.Endpoint.Binding);

        return submanCli;
    }

}
