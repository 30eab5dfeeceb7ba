/*
 * Builds WCF custom bindings for SOAP 1.2 over HTTP with Digest transport authentication, which
 * differ only in WS-Addressing version. Both public methods delegate to one private builder. It
 * pairs a UTF-8 text encoder with an HTTP transport and applies a 15-second open, send, receive
 * and close timeout.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

/// <summary>
/// Утилита для создания экземпляра Binding
/// </summary>
internal class BindingFactory
{
    public static CustomBinding CreateNoneAddressingBinding()
    {
        return create(AddressingVersion.None);
    }

    public static CustomBinding CreateWSAddressing10Binding()
    {
        return create(AddressingVersion.WSAddressing10);
    }

    private static CustomBinding create(AddressingVersion addressingVersion)
    {
        // Keep-alive is off, so connections are not kept open between requests; incoming messages
        // larger than 1048576 bytes (1 MiB) are rejected.
        var httpTransport = new HttpTransportBindingElement
        {
            KeepAliveEnabled = false, 
            MaxReceivedMessageSize = 1048576L,
            AuthenticationScheme = System.Net.AuthenticationSchemes.Digest
        };
        // UTF8Encoding(false) writes the message text without a byte-order mark.
        var encoding = new TextMessageEncodingBindingElement
        {
            MessageVersion =
                MessageVersion.CreateVersion(
                    EnvelopeVersion.Soap12,
                    addressingVersion),
            WriteEncoding = new System.Text.UTF8Encoding(false)
        };

        // Order matters: WCF requires the transport element to be the last element of the binding
        // stack, so encoding comes first.
        var binding = new CustomBinding
        {
            Elements = {encoding, httpTransport}
        };

        var timeSpan = TimeSpan.FromSeconds(15);

        binding.OpenTimeout = timeSpan;
        binding.ReceiveTimeout = timeSpan;
        binding.SendTimeout = timeSpan;
        binding.CloseTimeout = timeSpan;

        return binding;
    }
}
