using System;
using System.Security.Cryptography;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Xml;
using ParsecPlugin.Onvif.Clients;

namespace MideDor.DevCon.Onvif.Core
{
    /// <summary>
    /// The WS-Security UsernameToken an ONVIF device asks for (OnvifSecurity's Digest and Text password types): the user,
    /// a fresh nonce, the creation time from the clock it is given (the camera's time), and the password either as
    /// Base64(SHA-1(nonce + created + password)) or as text.
    /// </summary>
    public class UsernameTokenHeader : MessageHeader
    {
        const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        const string TokenProfile = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0";

        readonly string _userName;
        readonly string _password;
        readonly Func<DateTime> _clock;
        readonly SecurityPasswordType _passwordType;

        public UsernameTokenHeader(string userName, string password, Func<DateTime> clock, SecurityPasswordType passwordType = SecurityPasswordType.Digest)
        {
            _userName = userName;
            _password = password ?? string.Empty;
            _clock = clock;
            _passwordType = passwordType;
        }

        public override string Name => "Security";

        public override string Namespace => Wsse;

        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            var nonce = Guid.NewGuid().ToByteArray();
            var created = _clock().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture);
            var text = _passwordType == SecurityPasswordType.Text;
            string password = _password;
            if (!text)
            {
                var source = Encoding.UTF8.GetBytes(created + _password);
                var all = new byte[nonce.Length + source.Length];
                Buffer.BlockCopy(nonce, 0, all, 0, nonce.Length);
                Buffer.BlockCopy(source, 0, all, nonce.Length, source.Length);
                using (var sha1 = SHA1.Create())
                    password = Convert.ToBase64String(sha1.ComputeHash(all));
            }
            writer.WriteStartElement("UsernameToken", Wsse);
            writer.WriteElementString("Username", Wsse, _userName);
            writer.WriteStartElement("Password", Wsse);
            writer.WriteAttributeString("Type", TokenProfile + (text ? "#PasswordText" : "#PasswordDigest"));
            writer.WriteString(password);
            writer.WriteEndElement();
            writer.WriteStartElement("Nonce", Wsse);
            writer.WriteAttributeString("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
            writer.WriteString(Convert.ToBase64String(nonce));
            writer.WriteEndElement();
            writer.WriteElementString("Created", Wsu, created);
            writer.WriteEndElement();
        }
    }

    /// <summary>Puts a client message inspector (the security header's) on the client's endpoint.</summary>
    public class SecurityHeaderBehavior : IEndpointBehavior
    {
        readonly IClientMessageInspector _inspector;

        public SecurityHeaderBehavior(IClientMessageInspector inspector)
        {
            _inspector = inspector;
        }

        /// <summary>The inspector whose headers go on each request (006 OnvifClient2 adds its subscription's reference parameter).</summary>
        public SecurityHeaderInspector Inspector => _inspector as SecurityHeaderInspector;

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(_inspector);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

        public void Validate(ServiceEndpoint endpoint) { }
    }
}
