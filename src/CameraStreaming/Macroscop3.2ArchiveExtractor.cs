/*
 * Reads archive recording spans out of a device's text reply with regular expressions, and asks
 * the device for a task number over an HTTP POST. Derived classes implement
 * ExtractArchiveFragmentsInternal using the connection parameters saved by the constructor. All
 * instances post through the one static CgiWebClient.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using StreamHelpers;

namespace CameraStreaming
{
    internal abstract class ArchiveProviderBase
    {
        #region .: 增强 :.

        protected readonly ConnectionParameters connectionParams;

        public abstract List<ArchiveFragment> ExtractArchiveFragmentsInternal(DateTime from, DateTime to);

        #endregion

        #region .: 构造函数 :.

        protected ArchiveProviderBase(ConnectionParameters connectionParameters)
        {
            connectionParams = connectionParameters;
        }

        #endregion

        #region .: 静态：解析相应文本 :.

        /// <summary>
        /// 解析来自设备的：用于获取 档案段 的 响应
        /// </summary>
        /// <param name="responseContent">设备响应主体</param>
        /// <returns>档案断的列表</returns>
        internal static List<ArchiveFragment> ParseArchiveFragments(string responseContent)
        {
            List<ArchiveFragment> result = new List<ArchiveFragment>();

            // Takes the text after `recordListV2":`, a tab and `[`, up to the first `]`. With no
            // such array the empty list is returned.
            Match responseSnippet = Regex.Match(
                responseContent,
                "(?<=recordListV2\":\\t\\[)([\\s\\S]*?)(?=\\])");

            if (!responseSnippet.Success)
            {
                return result;
            }

            // Pairs each u32Begin with the next u32End in that text, each followed by a tab and
            // digits. The numbers are read as Unix seconds in UTC.
            MatchCollection matches = Regex.Matches(
                responseSnippet.Value,
                "u32Begin\":\t(?<begin>\\d+)[\\s\\S]*?u32End\":\t(?<end>\\d+)");

            foreach (Match match in matches)
            {
                // A digit run too large for long makes long.Parse throw, and nothing here catches
                // it.
                long rawBegin = long.Parse(match.Groups["begin"].Value);
                long rawEnd = long.Parse(match.Groups["end"].Value);

                DateTime begin = UnixTimeConverter.FromUnixSeconds(rawBegin, DateTimeKind.Utc);
                DateTime end = UnixTimeConverter.FromUnixSeconds(rawEnd, DateTimeKind.Utc);
                ArchiveFragment fragment = new ArchiveFragment(begin, end);

                result.Add(fragment);
            }

            return result;
        }

        /// <summary>
        /// 发送请求并获取任务号
        /// </summary>
        /// <param name="serverTaskId">用户登录句柄</param>
        /// <returns>任务号，未找到时为空字符串</returns>
        protected string QueryTaskNumber(string serverTaskId)
        {
            // Doubled braces come out as literal braces in string.Format, and the login and handle
            // are inserted as given.
            string stringContent = string.Format(
                "json={{\"cmd\":88,\"szUserName\":\"{0}\",\"u32UserLoginHandle\":{1}}}",
                connectionParams.Login,
                serverTaskId);

            string responseContent = HttpRequestExecutor.ExecutePostRequest(
                (CgiWebClient)_httpSession,
                connectionParams,
                "/cgi-bin/main-cgi",
                stringContent);

            string recordListResponse = string.Empty;

            // Takes the digits between `"u32Task_No":` plus one whitespace character and the next
            // comma. If they are absent, the empty string is returned.
            Match match = Regex.Match(responseContent, "(?<=\"u32Task_No\":\\s)(\\d+)(?=,)");

            if (match.Success)
            {
                recordListResponse = match.Value;
            }

            return recordListResponse;
        }

        protected static readonly CgiWebClient _httpSession = new CgiWebClient();

        #endregion
    }
}
