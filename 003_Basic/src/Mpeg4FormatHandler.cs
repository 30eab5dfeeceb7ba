/*
 * Accepts SDP tracks describing MPEG-4 video. Once RTP has started, it takes the hexadecimal
 * config parameter from the format string and stores the decoded bytes as the Payload of the
 * RawVideoCodec set at construction. TryParseHexString decodes byte pairs through ParseHexByte and
 * ParseHexDigit, and turns a ParsingException into a false result.
 */
using System.Text.RegularExpressions;

public class Mpeg4FormatHandler : SdpTrackParser
{
    public Mpeg4FormatHandler()
        : base(@"m\s?=\s?video", @"m\s?=\s?audio")
    {
        SetupState = new RawVideoCodec();
    }

    /// <summary>
    /// Maps one hex character to 0–15 in either case, e.g. 'C' gives 10 + 2 = 12; any other
    /// character throws ParsingException.
    /// </summary>
    private static void ParseHexDigit(string text, int index, out int value)
    {
        char symbol = text[index];

        if (symbol >= '0' && symbol <= '9')
        {
            value = symbol - '0';
        }
        else if (symbol >= 'A' && symbol <= 'F')
        {
            value = 10 + symbol - 'A';
        }
        else if (symbol >= 'a' && symbol <= 'f')
        {
            value = 10 + symbol - 'a';
        }
        else
        {
            throw new Basic.Exceptions.ParsingException(
                string.Format("Входной символ имеет недопустимое значение: {0}", symbol));
        }
    }

    /// <summary>
    /// Reads two characters, high nibble first, and advances index by two, e.g. "1A" gives (1
    /// &lt;&lt; 4) | 10 = 26.
    /// </summary>
    private static void ParseHexByte(string text, ref int index, out int value)
    {
        int high;
        ParseHexDigit(text, index++, out high);
        value = high << 4;

        int low;
        ParseHexDigit(text, index++, out low);
        value |= low;
    }

    private bool TryParseHexString(string text, out byte[] bytes)
    {
        // Length/2 drops a trailing character of odd-length text; empty text yields an empty array
        // and true.
        bytes = new byte[text.Length/2];
        try
        {
            int position = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                int value;
                ParseHexByte(text, ref position, out value);
                bytes[i] = (byte)value;
            }
        }
        catch (Basic.Exceptions.ParsingException ex)
        {
            bytes = null;
            LogFacade.
                LogDebugException(ex, string.Format("Ошибка парсинга инициализирующей информации: {0}", text));
            return false;
        }

        return true;
    }

    protected override bool IsVideoTrack(string line)
    {
        // validate a=rtpmap:96 MP4V-ES/90000’
        Match match = RtpmapRegex.Match(line);
        if (match.Success)
        {
            var codecName = match.Groups["codecName"].Value;
            if (StringMatcher.
                Contains(codecName, "MP4V"))
            {
                return true;
            }
            if (StringMatcher.
                Contains(codecName, "mpeg4"))
            {
                return true;
            }
            LogFacade.
                LogErrorMessage(string.
                                    Format("Wrong video format might be chosen. Expected MPEG4 (MP4V), but device returned - {0}", codecName));
            return false;
        }
        // A line that is not an rtpmap line is accepted; only an rtpmap naming neither MP4V nor
        // mpeg4 is rejected.
        return true;
    }

    public override bool TryParseVideoFormat(string format)
    {
        // Require <config> parameter, this param exist for mpeg4
        if (IsRtpStarted)
        {
            var config = TextParser.
                ExtractBetweenChars(format, "config", new[] { '=' }, new[] { ';', '%', '.', ',', ' ', '\t' });

            // A missing config fails the format; before RTP has started the format is accepted
            // unchecked.
            if (config == string.Empty)
            {
                LogFacade.
                    LogDebugMessage("Can't initialize MPEG4 Codec. Got empty Config Field");
                return false;
            }

            byte[] payload;
            // Config that is not valid hex leaves Payload as it was, yet the method still returns
            // true.
            if (TryParseHexString(config, out payload))
            {
                ((RawVideoCodec)SetupState).Payload =
                    payload;
            }
        }

        return true;
    }
}
