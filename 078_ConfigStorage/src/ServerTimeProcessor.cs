/*
 * Returns the server's current UTC time as a string in the ru-RU culture's date and time pattern;
 * the execution host is not used.
 */
using System;
using System.Globalization;
using Gardalor.Config;

public class ServerTimeProcessor : ClientCommandProcessorBase
{
    private readonly CultureInfo _ruCultureInfo = CultureInfo.GetCultureInfo("ru-RU");
    public ServerTimeProcessor(ICommonConfigReader commonConfigReader)
: base(commonConfigReader)
    {
    }

    protected override object ExecuteCommand(IChannelCommandHost execContext)
    {
        return DateTime.UtcNow.ToString(_ruCultureInfo);
    }
}
