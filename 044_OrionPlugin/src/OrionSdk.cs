/*
 * Builds the WCF client for the Orion integration module's SOAP endpoint and turns a flag into a
 * localized yes/no string. CreateOrionClient asks CreateBinding for an HTTP or HTTPS binding,
 * applies shared timeout and message-size limits, then points the client at the module's IOrionPro
 * path.
 */
using System;
using System.ServiceModel;
using OrionWsdlService;
using OrionPlugin.Settings;

public static class OrionSdk
{
	public const string READER_NAME = "READER";
	public const string LOOP_NAME = "LOOP";
	public const string RELAY_NAME = "RELAY";

	/// <summary>
	/// Device kind names that callers may use.
	/// </summary>
	public static readonly string[] AllowedDevices = { LOOP_NAME, READER_NAME, RELAY_NAME };

	const int ConnectionTimeoutMiilseconds = 60000;
	const int ReceivedMessageSizeBytes = 16777216; // 16 * 1024 * 1024

	public static OrionProClient CreateOrionClient(string integrationModuleUrl)
	{
		var binding = CreateBinding(integrationModuleUrl);

		// The service path is appended as is, so a URL ending in a slash gets a doubled one.
		var endpoint = integrationModuleUrl + "/soap/IOrionPro";
		var endpointAddress = new EndpointAddress(endpoint);
		return new OrionProClient(binding, endpointAddress);
	}

	static HttpBindingBase CreateBinding(string integrationModuleUrl)
	{
		HttpBindingBase binding;

        if (integrationModuleUrl.Contains("https://"))
        {
            binding = new BasicHttpsBinding {Security = new BasicHttpsSecurity()};
        }
        else
        {
            binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
        }

		// All four timeouts share one 60,000 ms value, which is 60 seconds.
		var timeout = TimeSpan.FromMilliseconds(ConnectionTimeoutMiilseconds);
		binding.OpenTimeout = timeout;
		binding.ReceiveTimeout = timeout;
		binding.SendTimeout = timeout;
		binding.CloseTimeout = timeout;
		binding.MaxReceivedMessageSize = ReceivedMessageSizeBytes;

		return binding;
	}

	public static string BoolToStringTwoFaDisabled(this bool isEnabled)
	{
		// True gives the localized "True" text and false gives "False".
		return !isEnabled ? Localization.Strings.Plugins.Integration.Orion.Event.False : Localization.Strings.Plugins.Integration.Orion.Event.True;
	}
}
