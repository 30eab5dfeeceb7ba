/*
 * The plugin's own exception type, with an optional message.
 */
using System;

internal class PluginException : Exception
{
	internal PluginException(string message = "")
		: base(message)
	{
	}
}
