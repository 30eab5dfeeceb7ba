/*
 * Finds recorded fragments on the device through its CGI endpoint. ArchiveSearchProvider delegates
 * to UniviewArchiveClient, whose search makes three POSTs in a fixed order. First a login yields a
 * user handle, then a command 88 request yields a task number for that handle, and finally a
 * command 78 query carries both along with the time range. The answer is parsed with regular
 * expressions into UTC fragments, and each search logs in again because the handle is not stored.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

class ArchiveSearchProvider : ArchiveProviderBase
{
    private readonly UniviewArchiveClient _archQueryProcessor;

    public ArchiveSearchProvider(ConnectionParameters conParams) : base(conParams)
    {
        _archQueryProcessor = new UniviewArchiveClient(conParams);
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        List<ArchiveFragment> archives = _archQueryProcessor.FindArchiveFragments(startTime, endTime);
        return archives;
    }
}

class UniviewArchiveClient
{
    private readonly ConnectionParameters _conParams;
    private const string UrlPath = "/cgi-bin/main-cgi";

    public UniviewArchiveClient(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    /// <summary>
    /// Получение информации об имеющихся на устройстве записанных архивах.
    /// </summary>
    public List<ArchiveFragment> FindArchiveFragments(DateTime start, DateTime end)
    {
        // The handle and the task number are fetched fresh on every search, and both must be
        // obtained before the query is built.
        string loginHandle = GetLoginHandle();
        string recFileSegTaskNo = GetRecFileSegTaskNo(loginHandle);
        string json = BuildArchiveQuery(start, end, _conParams.Login, loginHandle, recFileSegTaskNo, _conParams.ChannelNum);

        string jsonAnswer = CgiRequestExecutor.ExecutePostRequest(HttpCgiClient, _conParams, UrlPath, json);

        List<ArchiveFragment> archFragments = ParseArchiveFragments(jsonAnswer);

        return archFragments;
    }

    private static readonly HttpResponseReader HttpCgiClient = new HttpResponseReader();

    internal static string BuildLoginRequest(string userName, string userPassword, string deviceIp)
    {
        // The password is sent as a lower-case hex MD5 digest. BitConverter gives dash-separated
        // pairs, the dashes are removed and the text is lowered, leaving 32 characters.
        Byte[] hash = MD5Helper.MD5HashBytes(userPassword);
        string passwordHash = BitConverter.ToString(hash);
        passwordHash = passwordHash.Replace("-", string.Empty).ToLower();
        // A second form of the password is sent as well: one modular power per character,
        // formatted as a URL-encoded bracketed list.
        var passwordPower = GetPasswordPower(userPassword);
        string passwordPowerStr = FormatPasswordPower(passwordPower);

        string content = string.Format("lLan=1&szUserName={0}&szUserLoginCert={1}&szUserLoginCertEx={2}&szServIpAddr={3}&wanlanswitch=1",
                                       userName, passwordHash, passwordPowerStr, deviceIp);
        return content;
    }

    private static List<long> GetPasswordPower(string password)
    {
        List<long> intHashList = new List<long>();

        for (int i = 0; i < password.Length; i++)
        {
            long powVal = GetPow(password[i]);
            intHashList.Add(powVal);
        }

        return intHashList;
    }

    private static long GetPow(char passwordChar)
    {
        int powVal = 9791;
        long result = 1;
        powVal++;
        // powVal runs from 9792 down to 2, so the loop multiplies 9791 times and returns the
        // character code raised to 9791 modulo 27269659. Reducing after every step keeps each
        // product below 27269659 times 65535, well inside a long.
        for (; powVal != 1; powVal--)
        {
            result = result * passwordChar;
            result = result % 27269659;
        }
        return result;
    }

    private static string FormatPasswordPower(List<long> intHashList)
    {
        // For three characters the list becomes [a,b,c] before encoding, with the brackets and
        // commas then percent-encoded.
        string intHashStr = "[" + string.Join(",", intHashList) + "]";
        string intHashUrlEncoded = System.Web.HttpUtility.UrlEncode(intHashStr);
        return intHashUrlEncoded;
    }

    /// <summary>
    /// Получение текущего логин-хендла.
    /// </summary>
    private string UncachedGetLoginHandle()
    {
        // The address returned for these connection parameters is sent as szServIpAddr in the
        // login form.
        string localIpAddr = CameraNetworkInfo.GetIpAddress(_conParams);

        string content = BuildLoginRequest(_conParams.Login, _conParams.Password, localIpAddr);

        string jsonAnswer = CgiRequestExecutor.ExecutePostRequest(HttpCgiClient, _conParams, UrlPath, content);
        return jsonAnswer;
    }

    /// <summary>
    /// Получение идентификатора сессии пользователя.
    /// </summary>
    /// <returns></returns>
    private string GetLoginHandle()
    {
        string json = UncachedGetLoginHandle();

        string result = string.Empty;
        // Takes the digits after "u32UserLoginHandle": up to the next comma. With no match the
        // handle is an empty string.
        var pair = System.Text.RegularExpressions.Regex.Match(json, (@"(?<=""u32UserLoginHandle"":)(\d+)(?=,)"));
        if (pair.Success)
        {
            result = pair.Value;
        }
        return result;
    }

    private string GetRecFileSegTaskNo(string userHandle)
    {
        string json = string.Format("json={{\"cmd\":88,\"szUserName\":\"{0}\",\"u32UserLoginHandle\":{1}}}", _conParams.Login, userHandle);
        string answer = CgiRequestExecutor.ExecutePostRequest(HttpCgiClient, _conParams, UrlPath, json);

        string result = string.Empty;
        // Unlike the login pattern, this one needs whitespace after the colon, and it yields an
        // empty string when the field is absent.
        var pair = System.Text.RegularExpressions.Regex.Match(answer, (@"(?<=""u32Task_No"":\s)(\d+)(?=,)"));
        if (pair.Success)
        {
            result = pair.Value;
        }
        return result;
    }

    internal static string BuildArchiveQuery(DateTime start, DateTime end, string userName, string handler, string taskNumer, int channelNum)
    {
        // The channel appears twice, each time as at least two lower-case hex digits. Channel 10
        // gives 11000a000100000a, and channels above 255 widen the code.
        string resourceCode = String.Format("1100{0:x2}00010000{1:x2}", channelNum, channelNum);
        long beginInSeconds = UnixTimeConverter.ToUnixSeconds(start);
        long endInSeconds = UnixTimeConverter.ToUnixSeconds(end);

        // Doubled braces become literal JSON braces under string.Format, and the resource code
        // fills both astResourceCode and focusCamCode.
        var json = string.Format("json=" +
                                 "{{" +
                                 "\"cmd\":78," +
                                 "\"astResourceCode\":[\"{0}\"]," +
                                 "\"focusCamCode\":\"{0}\"," +
                                 "\"u32RecordType\":0," +
                                 "\"u32StoretypeCount\":0," +
                                 "\"u32Task_No\":{1}," +
                                 "\"u32Begin\":{2}," +
                                 "\"u32End\":{3}," +
                                 "\"szUserName\":\"{4}\"," +
                                 "\"u32UserLoginHandle\":{5}" +
                                 "}}",
                                 resourceCode, taskNumer, beginInSeconds, endInSeconds, userName, handler);
        return json;
    }

    internal static List<ArchiveFragment> ParseArchiveFragments(string data)
    {
        var archives = new List<ArchiveFragment>();

        // Lazily captures the text between recordListV2's opening bracket, which must follow a
        // tab, and the first closing bracket. A missing list yields no fragments.
        const string startPattern = @"(?<=recordListV2"":\t\[)([\s\S]*?)(?=\])";
        var matchCollection = System.Text.RegularExpressions.Regex.Match(data, startPattern);
        if (!matchCollection.Success)
        {
            return archives;
        }

        string answerData = matchCollection.Value;
        // Each begin is paired with the nearest following end, so entries must list u32Begin
        // before u32End. Values 100 and 160 give a 60-second fragment.
        const string intervalsPattern = @"u32Begin"":\t(?<begin>\d+)[\s\S]*?u32End"":\t(?<end>\d+)";
        var matchIntervals = System.Text.RegularExpressions.Regex.Matches(answerData, intervalsPattern);

        foreach (System.Text.RegularExpressions.Match matchInterval in matchIntervals)
        {
            long first = long.Parse(matchInterval.Groups["begin"].Value);
            long last = long.Parse(matchInterval.Groups["end"].Value);
            DateTime startTime = UnixTimeConverter.FromUnixSeconds(first, DateTimeKind.Utc);
            DateTime endTime = UnixTimeConverter.FromUnixSeconds(last, DateTimeKind.Utc);
            var media = new ArchiveFragment(startTime, endTime);
            archives.Add(media);
        }
        return archives;
    }
}
