/*
 * Plugin exception whose message defaults to empty when none is given.
 */
using System;

using Localization;

internal class OrionPluginException : Exception
{
    internal OrionPluginException(string message = "")
        : base(message)
    {
    }
}
