/*
 * Holds one set of ONVIF credentials and the chosen password mode, and applies them to a WCF
 * client in up to two ways: HTTP transport credentials and a WS-Security username token header.
 * The mode decides which applies. Anonymous uses neither, CredentialsOnly uses only HTTP Basic,
 * Digest uses both, and Text uses only the header. CreateBinding builds the matching SOAP 1.2 HTTP
 * or HTTPS binding. The header timestamps come from SyncTime, which keeps the clock offset set
 * through CreatedUtc and LastRefreshedAt.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using MideDor.DevCon.Onvif.Core;
using ParsecPlugin.Onvif.Clients;

class OnvifAuthenticator
{
    private readonly NetworkCredential _credentialForSecurityElement;
    private readonly bool _needsHttps;
    private SecurityPasswordType _securityPasswordType;
    public OnvifAuthenticator(NetworkCredential credential, bool needsHttps = false, SecurityPasswordType securityPasswordType = SecurityPasswordType.Digest)
    {
        _credentialForSecurityElement = credential;
        _needsHttps = needsHttps;
        _securityPasswordType = securityPasswordType;

        CreatedUtc = DateTime.UtcNow;
        LastRefreshedAt = CreatedUtc;
    }
    public SecurityPasswordType PasswordType
    {
        get { return _securityPasswordType; }
        set { _securityPasswordType = value; }
    }
    public DateTime CreatedUtc { get; set; }
    public DateTime LastRefreshedAt { get; set; }

    public void ApplyCredentials(ClientCredentials source)
    {
        // Every mode except Anonymous copies the user name and password into the WCF client
        // credentials.
        if (_securityPasswordType == SecurityPasswordType.Anonymous) return;

        source.UserName.UserName = _credentialForSecurityElement.UserName;
        source.UserName.Password = _credentialForSecurityElement.Password;
    }

    public void AddWsSecurityBehavior(Collection<IEndpointBehavior> source)
    {
        // CredentialsOnly and Anonymous add no header, so only Digest and Text reach the header
        // code.
        if ((_securityPasswordType == SecurityPasswordType.CredentialsOnly) || (_securityPasswordType == SecurityPasswordType.Anonymous)) return;

        // The header gets a delegate rather than a fixed time, so each use can read the current
        // adjusted time.
        var callback = new Func<DateTime>(SyncTime);

        var creds = new UsernameTokenHeader(_credentialForSecurityElement.UserName, _credentialForSecurityElement.Password, callback, _securityPasswordType);
        var securityHeader = new SecurityHeaderInspector(new MessageHeader[] { creds });
        var securityHeaderBehavior = new SecurityHeaderBehavior(securityHeader);
        source.Add(securityHeaderBehavior);
    }

    public CustomBinding CreateBinding()
    {
        HttpTransportBindingElement transport = _needsHttps ? new HttpsTransportBindingElement() : new HttpTransportBindingElement();
        transport.KeepAliveEnabled = false;
        // Responses larger than 1 MiB are rejected by the transport.
        transport.MaxReceivedMessageSize = 1048576;
        switch (_securityPasswordType)
        {
            case SecurityPasswordType.Anonymous: transport.AuthenticationScheme = AuthenticationSchemes.Anonymous; break;
            case SecurityPasswordType.CredentialsOnly: transport.AuthenticationScheme = AuthenticationSchemes.Basic; break;
            case SecurityPasswordType.Digest: transport.AuthenticationScheme = AuthenticationSchemes.Digest; break;
            // Text sends its password only in the WS-Security header, so the HTTP layer stays
            // anonymous. Any mode not listed keeps the transport's default scheme.
            case SecurityPasswordType.Text: transport.AuthenticationScheme = AuthenticationSchemes.Anonymous; break;
        }

        var encoding = new TextMessageEncodingBindingElement()
        {
            MessageVersion = MessageVersion.CreateVersion(EnvelopeVersion.Soap12, AddressingVersion.None),
            WriteEncoding = new UTF8Encoding(false)
        };

        var binding = new CustomBinding();

        binding.Elements.Add(encoding);
        binding.Elements.Add(transport);

        // The same 15 second limit applies to open, receive, send and close.
        TimeSpan timeout = TimeSpan.FromSeconds(15);
        binding.OpenTimeout = timeout;
        binding.ReceiveTimeout = timeout;
        binding.SendTimeout = timeout;
        binding.CloseTimeout = timeout;
        return binding;
    }

    private DateTime SyncTime()
    {
        // Adds the time passed since LastRefreshedAt to CreatedUtc. If CreatedUtc is set to a
        // device time of 10:00:00 at a local 09:59:50, then at a local 10:00:10 this returns
        // 10:00:20.
        return CreatedUtc + (DateTime.UtcNow - LastRefreshedAt);
    }
}
