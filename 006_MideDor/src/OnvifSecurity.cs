/*
 * Holds network credentials and a password mode and turns them into what a WCF ONVIF client needs.
 * That means a SOAP 1.2 HTTP binding with a matching transport authentication scheme, and the
 * username and password on ClientCredentials. For the Digest and Text modes it also adds an
 * endpoint behavior that injects a UsernameToken header. The token time comes from a stored clock
 * pair, so callers can set LocalTime and ReferenceTimeUtc to shift it. The factory calls
 * CreateBinding, ApplyCredentials and AddSecurityBehaviors in that order for each client.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Net;
using MideDor.DevCon.Onvif.Core;

class OnvifSecurity
{
    private readonly NetworkCredential _credentials;
    private SecurityPasswordType _passwordType;
    /// <summary>
    /// LocalTime is a clock reading and ReferenceTimeUtc is the UTC instant it belongs to; GetTime
    /// extrapolates from the pair.
    /// </summary>
    private DateTime _localTime;
    private DateTime _utcTime;

    public SecurityPasswordType PasswordType
    {
        get { return _passwordType; }
        set { _passwordType = value; }
    }

    public DateTime LocalTime
    {
        get { return _localTime; }
        set { _localTime = value; }
    }

    public DateTime ReferenceTimeUtc
    {
        get { return _utcTime; }
        set { _utcTime = value; }
    }

    public OnvifSecurity(NetworkCredential credentials, SecurityPasswordType passwordType = SecurityPasswordType.Digest)
    {
        _credentials = credentials;
        _passwordType = passwordType;
        // Both start at the same instant, so until the properties are set GetTime yields the
        // current UTC time.
        _localTime = DateTime.UtcNow;
        _utcTime = _localTime;
    }

    public void ApplyCredentials(ClientCredentials clientCredentials)
    {
        // Every mode except Anonymous, including Text and CredentialsOnly, puts the username and
        // password on the client.
        if(_passwordType != SecurityPasswordType.Anonymous)
        {
            clientCredentials.UserName.UserName = _credentials.UserName;
            clientCredentials.UserName.Password = _credentials.Password;

        }
    }

    private DateTime GetTime()
    {
        // Adds the UTC time elapsed since ReferenceTimeUtc to LocalTime. For example, LocalTime
        // 10:00:00, ReferenceTimeUtc 09:59:50 and a current time of 10:00:05 give 10:00:15.
        return _localTime + (DateTime.UtcNow - _utcTime);
    }
    public void AddSecurityBehaviors(KeyedByTypeCollection<IEndpointBehavior> endpointBehaviors)
    {
        // GetTime is evaluated once here, when the client is built, and not for each message; any
        // other mode adds no header.
        switch (_passwordType)
        {
            case SecurityPasswordType.Digest:
                {
                    endpointBehaviors.Add(new SecurityHeaderBehavior(new SecurityHeaderInjector(new List<MessageHeader> { 
                        new UsernameTokenHeader( _credentials.UserName, _credentials.Password, GetTime())
                    })))
                        ;
					break;
                }
            case SecurityPasswordType.Text:
                {
                    endpointBehaviors.Add(new SecurityHeaderBehavior(new SecurityHeaderInjector(new List<MessageHeader> { 
                        new UsernameTokenHeader( _credentials.UserName, _credentials.Password, GetTime(), SecurityPasswordType.Text)
                    })));
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    public CustomBinding CreateBinding()
    {
		// Keep-alive is off, and incoming messages are limited to 1 * 1024 * 1024 = 1,048,576
		// bytes.
		HttpTransportBindingElement transportElement = new HttpTransportBindingElement()
		{
			KeepAliveEnabled = false,
			MaxReceivedMessageSize = 1 * 1024 * 1024,
		};
        switch (_passwordType)
        {
            case SecurityPasswordType.Anonymous:
                {
                    transportElement.AuthenticationScheme = AuthenticationSchemes.Anonymous;
                    break;
                }
            case SecurityPasswordType.CredentialsOnly:
                {
                    transportElement.AuthenticationScheme = AuthenticationSchemes.Basic;
                    break;
                }
            case SecurityPasswordType.Digest:
                {
                    transportElement.AuthenticationScheme = AuthenticationSchemes.Digest;
                    break;
                }
            case SecurityPasswordType.Text:
                {
                    // Text mode relies on the UsernameToken header from AddSecurityBehaviors, so
                    // HTTP authentication stays anonymous; a mode not listed keeps the element's
                    // default scheme.
                    transportElement.AuthenticationScheme = AuthenticationSchemes.Anonymous;
                    break;
                }

        }
		TextMessageEncodingBindingElement messageEncoding = new TextMessageEncodingBindingElement()
		{
            MessageVersion = MessageVersion.CreateVersion(EnvelopeVersion.Soap12, AddressingVersion.None),
			WriteEncoding = new System.Text.UTF8Encoding(false),
		};

        var valBinding = new CustomBinding();
        // Encoding goes in before transport because WCF requires the transport element to be last;
        // all four timeouts are 15 seconds.
        valBinding.Elements.Add(messageEncoding);
        valBinding.Elements.Add(transportElement);
        var t = TimeSpan.FromSeconds(15);
        valBinding.OpenTimeout = t;
        valBinding.ReceiveTimeout = t;
        valBinding.SendTimeout = t;
        valBinding.CloseTimeout = t;
        return valBinding;
    }
}
