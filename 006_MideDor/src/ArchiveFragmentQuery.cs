/*
 * Queries a recorder over its CGI endpoint for the recorded time ranges of one channel. Each
 * search first logs in and reads the login handle from the reply. It then asks for a task number
 * with that handle and posts a search for the range. The record list in the reply is turned into
 * ArchiveFragment values. All requests go to the same CGI path through one static client, and the
 * handle and task number are passed along as strings, so a failed match leaves them empty in the
 * next request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

using Basic;

using Newtonsoft.Json.Linq;

/// <summary>
/// Holds the connection settings, the CGI path and the client shared by every instance, plus the
/// reply parsing and task-number step that a search subclass can reuse.
/// </summary>
internal abstract class ArchiveQueryBase
{
    protected const string CgiPath = "/cgi-bin/main-cgi";

    protected static readonly CgiWebClient RequestSender = new CgiWebClient();

    protected readonly ConnectionParameters ConParams;

    protected ArchiveQueryBase(ConnectionParameters conParams)
    {
        ConParams = conParams;
    }

    public abstract List<ArchiveFragment> GetArchiveFragments(DateTime p0, DateTime p1);

    internal static List<ArchiveFragment> ParseArchiveFragments(string response)
    {
        List<ArchiveFragment> list = new List<ArchiveFragment>();

        // Takes the text between the recordListV2 key (followed by a tab and an opening bracket)
        // and the first closing bracket after it; with no such text the empty list is returned.
        var m = Regex.Match(response, @"(?<=recordListV2"":\t\[)([\s\S]*?)(?=\])");
        if (!m.Success)
        {
            return list;
        }

        string crutch = m.Value;
        // Each match pairs a u32Begin with the first u32End that follows it, both read as digit
        // runs after a tab.
        MatchCollection times = Regex.Matches(crutch, @"u32Begin"":\t(?<begin>\d+)[\s\S]*?u32End"":\t(?<end>\d+)");

        foreach (Match t in times)
        {
            long begin = long.Parse(t.Groups["begin"].Value);
            long end = long.Parse(t.Groups["end"].Value);

            // Both values are Unix seconds read as UTC, e.g. 3600 becomes one hour after the
            // epoch.
            DateTime startTime = begin.FromUnixTime(DateTimeKind.Utc);
            DateTime endTime = end.FromUnixTime(DateTimeKind.Utc);

            ArchiveFragment fragment = new ArchiveFragment(startTime, endTime);
            list.Add(fragment);
        }

        return list;
    }

    /// <summary>
    /// Posts command 88 with the user name and login handle and returns the digits after u32Task_No
    /// that are followed by a comma; with no match it returns an empty string.
    /// </summary>
    protected string GetTaskNumber(string loginHandle)
    {
        string requestBody = string.Format(@"json={{""cmd"":88,""szUserName"":""{0}"",""u32UserLoginHandle"":{1}}}",
                                           ConParams.Login, loginHandle);

        string response = HttpRequestExecutor.ExecutePostRequest(RequestSender, ConParams, CgiPath, requestBody);

        string result = string.Empty;
        Match match = Regex.Match(response, @"(?<=""u32Task_No"":\s)(\d+)(?=,)");
        if (match.Success)
        {
            result = match.Value;
        }

        return result;
    }
}

/// <summary>
/// Search variant that performs its own login before every query.
/// </summary>
internal class ArchiveFragmentQuery : ArchiveQueryBase, IArchiveFragmentQuery
{
    public ArchiveFragmentQuery(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    /// <summary>
    /// The order matters: the task request needs the handle from the login, and the search needs
    /// both. Each call logs in again, so no session is kept between searches.
    /// </summary>
    public override List<ArchiveFragment> GetArchiveFragments(DateTime beginTime, DateTime endTime)
    {
        string loginHandle = GetLoginHandle();
        string taskNumber = GetTaskNumber(loginHandle);
        string requestBody = BuildSearchRequestBody(beginTime, endTime, ConParams.Login, loginHandle, taskNumber, ConParams.ChannelNum);

        string response = HttpRequestExecutor.ExecutePostRequest(RequestSender, ConParams, CgiPath, requestBody);
        List<ArchiveFragment> archiveFragments = ParseArchiveFragments(response);

        return archiveFragments;
    }

    /// <summary>
    /// Builds the form body for command 78. The channel code fills both astResourceCode and
    /// focusCamCode, the range is sent as Unix seconds, and the doubled braces in the format become
    /// the literal braces of the JSON object.
    /// </summary>
    internal static string BuildSearchRequestBody(DateTime startTime, DateTime endTime, string szUserName, string u32UserLoginHandle, string u32TaskNo, int channelNum)
    {
        // The channel number appears twice as two lowercase hex digits, e.g. channel 1 gives
        // 1100010001000001; numbers above 255 produce more digits.
        string packageHeaders = string.Format("1100{0:x2}00010000{1:x2}", channelNum, channelNum);
        long fromTime = startTime.ToUnixTime();
        long toTime = endTime.ToUnixTime();

        string body = string.Format("json={{" +
                                    @"""cmd"":78," +
                                    @"""astResourceCode"":[""{0}""]," +
                                    @"""focusCamCode"":""{0}""," +
                                    @"""u32RecordType"":0," +
                                    @"""u32StoretypeCount"":0," +
                                    @"""u32Task_No"":{1}," +
                                    @"""u32Begin"":{2}," +
                                    @"""u32End"":{3}," +
                                    @"""szUserName"":""{4}""," +
                                    @"""u32UserLoginHandle"":{5}" +
                                    "}}",
                                    packageHeaders, u32TaskNo, fromTime, toTime, szUserName, u32UserLoginHandle);

        return body;
    }

    /// <summary>
    /// Builds the login form. The password goes as its MD5 digest in szUserLoginCert and as a list
    /// of per-character values in szUserLoginCertEx, along with the user name and the device IP
    /// address.
    /// </summary>
    internal static string BuildLoginRequestBody(string login, string password, string ipAddress)
    {
        byte[] hash = MD5Helper.MD5HashBytes(password);
        // BitConverter gives uppercase byte pairs joined by dashes; removing the dashes and
        // lowercasing yields the 32-character hex form.
        string md5 = BitConverter.ToString(hash);
        string md5String = md5.Replace("-", string.Empty).ToLower();

        List<long> passwordChars = HashPasswordChars(password);

        string charHashs = EncodePasswordHashes(passwordChars);

        string requestBody = string.Format("lLan=1&szUserName={0}&szUserLoginCert={1}&szUserLoginCertEx={2}&szServIpAddr={3}&wanlanswitch=1", login, md5String, charHashs, ipAddress);
        return requestBody;
    }

    /// <summary>
    /// One value per UTF-16 character, in order; an empty password gives an empty list.
    /// </summary>
    private static List<long> HashPasswordChars(string password)
    {
        List<long> result = new List<long>();

        for (int i = 0; i < password.Length; i++)
        {
            long hashChar = HashChar(password[i]);
            result.Add(hashChar);
        }

        return result;
    }

    /// <summary>
    /// Raises the character code to the power 9791 modulo 27269659 by repeated multiplication; the
    /// running value stays below the modulus, so its product with a character code fits in a long.
    /// </summary>
    private static long HashChar(char c)
    {
        int multiplyCount = 9791;

        long result = 1;
        // The pre-increment makes the counter 9792 and the loop stops at 1, so the body runs 9791
        // times; for 'A' (65) the first pass gives 65, the second 4225.
        for (multiplyCount++; multiplyCount != 1; multiplyCount--)
        {
            result *= c;
            result %= 27269659;
        }

        return result;
    }

    private static string EncodePasswordHashes(List<long> hashedPasswordChars)
    {
        // E.g. values 12 and 345 become [12,345], which is then URL-encoded so the brackets and
        // commas survive in the form body.
        string algTest = "[" + string.Join(",", hashedPasswordChars) + "]";
        string result = HttpUtility.UrlEncode(algTest);

        return result;
    }

    /// <summary>
    /// Extracts the digits after u32UserLoginHandle (no space after the colon, a comma after the
    /// digits); returns an empty string when the reply has none.
    /// </summary>
    private string GetLoginHandle()
    {
        string response = Login();

        string loginHandle = string.Empty;
        Match match = Regex.Match(response, @"(?<=""u32UserLoginHandle"":)(\d+)(?=,)");
        if (match.Success)
        {
            loginHandle = match.Value;
        }

        return loginHandle;
    }

    /// <summary>
    /// The resolved IP address is also sent inside the login body.
    /// </summary>
    private string Login()
    {
        string ipAddress = ConnectionHelper.GetIpAddress(ConParams);
        string requestBody = BuildLoginRequestBody(ConParams.Login, ConParams.Password, ipAddress);
        string response = HttpRequestExecutor.ExecutePostRequest(RequestSender, ConParams, CgiPath, requestBody);

        return response;
    }
}
