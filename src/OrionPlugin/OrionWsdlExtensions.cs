/*
 * Creates the SOAP client for the Orion integration module and holds shared device type names plus
 * a localized bool formatter. The binding is HTTPS or plain HTTP depending on the URL, and it uses
 * the same 60 second timeout for open, send, receive and close. It also raises the largest
 * accepted response to 2 MiB.
 */
using OrionWsdlService;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace OrionPlugin
{
    public static class OrionWsdlExtensions
    {
        public const string DeviceINFOReaderID = "READER";
        public const string DeviceINFOLoopID = "LOOP";
        public const string DeviceINFORelayID = "RELAY";

        private const int CommandTimeoutMS = 60 * 1000;
        /// <summary>
        /// The three device type names that are treated as parseable: loop, reader and relay.
        /// </summary>
        public static readonly string[] ParseableOrionDeviceNames = {DeviceINFOLoopID , DeviceINFOReaderID , DeviceINFORelayID};


        public static OrionProClient CreateOrionClient(string integrationModuleUrl)
        {
            var basicHttpBinding = CreatePreparedBinding(integrationModuleUrl);
            var orionAddress = new EndpointAddress($"{integrationModuleUrl}/soap/IOrionPro");
            var orionClient = new OrionProClient(basicHttpBinding, orionAddress);
            return orionClient;
        }

        private static HttpBindingBase CreatePreparedBinding(string integrationModuleUrl)
        {
            HttpBindingBase binding;
            if (integrationModuleUrl.Contains("https://"))
            {
                binding = new BasicHttpsBinding()
                {
                    Security = new BasicHttpsSecurity(),
                };
            }
            else
            {
                binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
            }

            var timeout = TimeSpan.FromMilliseconds(CommandTimeoutMS);
            binding.OpenTimeout = timeout;
            binding.ReceiveTimeout = timeout;
            binding.SendTimeout = timeout;
            binding.CloseTimeout = timeout;
            // 2097152 bytes is 2 × 1024 × 1024, i.e. 2 MiB.
            binding.MaxReceivedMessageSize = 2097152;
            return binding;
        }

        /// <summary>
        /// для тех мест где нужен локализованный вывод true/false
        /// </summary>
        public static string AsLocalizedString(this bool b)
        {
            var localized = b ? Localization.Strings.Plugins.Integration.Orion.Event.True : Localization.Strings.Plugins.Integration.Orion.Event.False;
            return localized;
        }
    }
}
