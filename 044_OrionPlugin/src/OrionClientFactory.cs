/*
 * Builds SOAP clients for the integration module by appending /soap/IOrionPro to the given base
 * URL and choosing the binding from that URL. It also holds the channel type ids and a helper that
 * turns a bool into localized text.
 */
using System;
using System.ServiceModel;
using Localization;
using OrionWsdlService;
using Strings = Localization.Strings;

public static class OrionClientFactory
{
    public static readonly string[] ChannelIds = { "LOOP", "READER", "RELAY" };

    public const string ObjectTypeReader = "READER";

    public const string LoopChannelId = "LOOP";
    public const string ObjectTypeRelay = "RELAY";

    private const int DefaultTimeoutMilliseconds = 60 * 1000;

    public static OrionProClient CreateOrionClient(string integrationModuleUrl)
    {
        var binding = CreateBinding(integrationModuleUrl);
        var endpointAddress = new EndpointAddress($@"{integrationModuleUrl}/soap/IOrionPro");
        return new OrionProClient(binding, endpointAddress);
    }

    private static HttpBindingBase CreateBinding(string integrationModuleUrl)
    {
        HttpBindingBase binding;
        if (integrationModuleUrl.Contains(@"https://"))
        {
            binding = new BasicHttpsBinding
            {
                Security = { Mode = BasicHttpsSecurityMode.Transport }
            };
        }
        else
        {
            binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
        }

        // The same 60-second limit applies to opening, sending, receiving and closing.
        var timeout = TimeSpan.FromMilliseconds(DefaultTimeoutMilliseconds);
        binding.OpenTimeout = timeout;
        binding.ReceiveTimeout = timeout;
        binding.SendTimeout = timeout;
        binding.CloseTimeout = timeout;
        binding.MaxReceivedMessageSize = 0x200000; // 2MB
        return binding;
    }

    public static string ToLocalizedText(this bool boolean)
    {
        return boolean ? Strings.Plugins.Integration.Orion.Event.True : Strings.Plugins.Integration.Orion.Event.False;
    }
}
