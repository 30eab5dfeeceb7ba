/*
 * Filters SDP video and audio descriptions for MPEG-4. Codecs are accepted only when their rtpmap
 * line names mpeg4. When obligatoryFmtpParsing is set, the hex config parameter is read from
 * attribute lines, converted to bytes and stored in the Mpeg4FilterState. Hex digits are decoded
 * one at a time by StringFromHex. A bad digit throws ParsingException, which BinaryConfigFromHex
 * logs and turns into false.
 */
using System.Text.RegularExpressions;
using Basic.Exceptions;

public class Mpeg4SdpFilter : MediaDescriptionFilter {

    public Mpeg4SdpFilter()
        : base(@"m\s?=\s?video", @"m\s?=\s?audio") {
        m_FormatInfo = new Mpeg4FilterState();
    }

    private static void StringFromHex(string bytestring, int i, out int res) {
        char c = bytestring[i];

        if (c >= '0' && c <= '9') {
            res = c - '0';
        }
        else if (c >= 'A' && c <= 'F') {
            // The letter's offset from 'A' is added to 10; for example, 'C' gives 10 + 67 - 65 =
            // 12.
            res = (10 + c) - 'A';
        }
        else if (c >= 'a' && c <= 'f') {
            res = (10 + c) - 'a';
        }
        else {
            throw new ParsingException(
                string.Format("Входной символ имеет недопустимое значение: {0}", c));
        }
    }

    /// <summary>
    /// Reads the high digit then the low digit and advances i by two; for example, "B5" gives (11
    /// &lt;&lt; 4) | 5 = 181.
    /// </summary>
    private static void StringFromHex(string bytestring, ref int i, out int htn) {
        int a0;
        StringFromHex(bytestring, i++, out a0);
        htn = a0 << 4;
        int a1;
        StringFromHex(bytestring, i++, out a1);
        htn = htn | a1;
    }

    private bool BinaryConfigFromHex(string bytestring, out byte[] configBytes) {
        // Integer division drops an odd trailing digit; a 7-character string yields 3 bytes.
        configBytes = new byte[bytestring.Length / 2];     // длина строки, содержащей пары шестнадцатиричных цифр *2, т.к. 1 байт <=> 2 цифрам

        try {
            int j = 0;
            for (int i = 0; i < configBytes.Length; i++) {
                int htn;
                StringFromHex(bytestring, ref j, out htn);
                configBytes[i] = (byte)htn;
            }
        }
        catch (ParsingException e) {
            // Nulling the array keeps the caller from using a partly filled result.
            configBytes = null;
            ErrorLogger.LogException(e, string.Format("Ошибка парсинга инициализирующей информации: {0}", bytestring));
            return false;
        }

        return true;

    }

    protected override bool IsCodecAllowed(string line) {
        var match = rtpmapRegex.Match(line);
        if (match.Success) {
            if (!CodecNameComparer.StringsAreEqualIgnoreCase(match.Groups["codecName"].Value, "mpeg4")) {
                return false;
            }
        }

        return true;
    }

    protected override bool ProcessAttributes(string line) {
        if (obligatoryFmtpParsing) {
            string configuration = ResponseParser.ValueFromParameter(line, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });    // в SDP-информации присутствует строка "a=fmtp:110 profile-level-id=1; config=000001B001000001B509000001" => строка конфигурации после "config=" 
            // An empty config value rejects the attribute line.
            if (configuration == string.Empty) {
                return false; // Формат поддерживается, но конфигурационная информация, необходимая для декодирования видеопотока, не передана
            }

            byte[] configurationBytes;
            // A failed conversion leaves Configuration untouched, yet the line is still accepted.
            if (BinaryConfigFromHex(configuration, out configurationBytes)) {
                ((Mpeg4FilterState)m_FormatInfo).Configuration = configurationBytes;
            }
        }

        return true;
    }
}
