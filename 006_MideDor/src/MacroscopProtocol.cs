/*
 * Helpers that read the detection port from a device's text response, pull the numeric Ret code
 * out of a reply, and reduce a hash to an eight-character string of digits and letters.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor;

public static class MacroscopProtocol
{
    public const int DefaultPort = 34567;

    /// <summary>
    /// DefaultPort is returned for an empty response and passed as the fallback for a missing
    /// hostport value; e.g. text containing hostport=34600 yields 34600.
    /// </summary>
    public static int GetDetectionPort(System.Net.NetworkCredential nc, string hostname)
    {
        var response = HttpDeviceHelper.GetTextWithOptions(nc, hostname, false,
                                                   true, null, "\r\n", false, 15000);
        if (String.IsNullOrEmpty(response))
        {
            Logger.LogError("Не удалось получить значение порта детекции",
                            "63A28D8E-C027-4C85-9066-F3850D13F4A1");
            return DefaultPort;
        }
        var portStr = Regex.Match(response, @"(?<=hostport=)(\d+)").ToString();
        var port = Basic.ConvertHelper.StringToInt(portStr, DefaultPort);
        return port;
    }

    public static int ParseRetCode(byte[] responseBytes, int length)
    {
        var response = Encoding.ASCII.GetString(responseBytes, 0, length);
        // Takes the digits after Ret" : in the decoded text, e.g. "Ret" : 100 gives 100, with 0 as
        // the fallback.
        var retStr = Regex.Match(response, @"(?<=Ret"" : )(\d+)").ToString();
        var ret = Basic.ConvertHelper.StringToInt(retStr, 0);
        return ret;
    }

    static byte _Convert(byte b1, byte b2)
    {
        // The sum of two bytes is 0..510, so the remainder is 0..61, one of 62 symbols: e.g.
        // 200+100=300, 300%62=52, 52+61=113, 'q'.
        int sum_result = (b1 + b2)%62;

        Func<byte, byte, byte> convert = (b_1, b_2) =>
        {  
            if (sum_result >= 0 && sum_result <= 9)
            {
                b_1 = (byte)(sum_result + 48);
            }
            else if (sum_result >= 10 && sum_result <= 35)
            {
                b_1 = (byte)(sum_result + 55);//A-Z
            }
            else
            {
                b_1 = (byte)(sum_result + 61);//a~z
            }

            return b_1;
        };
        return convert(b1, b2);
    }

    public static string BuildSymbolString(string Md5)
    {
        byte[] chars = AuthenticationHelper.ComputeMd5HashBytes(Md5);
        // Eight bytes, so the hash may have at most 16 bytes; each output byte comes from one pair
        // of hash bytes.
        byte[] char_buff = new byte[8];
        int count = chars.Length / 2;
        for (int i = 0; i < count; i++)
        {
            char_buff[i] = _Convert(chars[2 * i], chars[2 * i + 1]);
        }
        return Encoding.ASCII.GetString(char_buff);
    }
 
}
