/*
 * Pulls the single digit after the sendetIOtype tag out of a device reply and returns it as a
 * DigitalPort.
 */
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Basic;
using Basic.Exceptions;


public static class AlarmInputParser
{
    public static DigitalPort ParseInputState(string b)
    {
        Match c = StatusRegex.Match(b);
        int e;
        // \d takes one digit only, so "<sendetIOtype>12" yields 1; a reply without the tag throws
        // ParsingException.
        if (!c.Success || !int.TryParse(c.Groups["status"].Value, out e))
            throw new ParsingException("Не удалось получить состояние тревожных входов с камеры BSP PTZ20 xxx серии.");
        return new DigitalPort(0, e);
	}


    private static readonly Regex StatusRegex = new Regex("<sendetIOtype>(?<status>\\d)");
}
