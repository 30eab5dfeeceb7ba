/*
 * Talks to the device over HTTPS. It reads the status page, extracts the va_in and va_out arrays
 * from its text, and turns them into DigitalPort lists indexed by array position. Setting one
 * output is read-modify-write: the current output states are fetched, one value is replaced, and
 * every output is posted back in one form, all under a per-instance lock. The parsers are static
 * and work on page text alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

public class IOClient
{
    /// <summary>
    /// This reader is shared by all instances, while the lock below belongs to each instance.
    /// </summary>
    private static readonly CgiWebClient HttpResponseReader = new CgiWebClient();

    private const string StatusResourceName = "/Eng/Status.htm";
    private const string OutputSetResourceName = "/ConfigStatus";

    /// <summary>
    /// The lookbehind and lookahead keep only the text between the brackets, and the lazy group
    /// stops at the first closing bracket. For example, va_in = ['ON','OFF'] yields 'ON','OFF'.
    /// </summary>
    private const string DigitalInputsRegexPattern = "(?<=va_in = \\[)(.*?)(?=\\])";
    private const string DigitalOutputsRegexPattern = "(?<=va_out = \\[)(.*?)(?=\\])";

    private readonly ConnectionParameters _conParams;
    private readonly object _lockObj = new object();

    public IOClient(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    public List<DigitalPort> GetDigitalInputs()
    {
        string statusPageData = GetStatusPageData();
        List<DigitalPort> inputs = ParseInputStates(statusPageData);
        return inputs;
    }

    public List<DigitalPort> GetDigitalOutputs()
    {
        string dataStream = GetStatusPageData();
        List<DigitalPort> outputs = ParseOutputStates(dataStream);
        return outputs;
    }

    public void SetOutput(int outputNumber, int value)
    {
        // The lock spans both the read and the post, so two concurrent calls on this instance
        // cannot both post from the same snapshot. C# locks are reentrant, so the nested locks
        // taken below do not deadlock.
        lock (_lockObj)
        {
            List<DigitalPort> outputsStates = GetDigitalOutputs();
            string outputSetParams = FormatOutputSetParams(outputNumber, value, outputsStates);
            DoSetOutput(outputSetParams);
        }
    }

    private void DoSetOutput(string outputSetParams)
    {
        lock (_lockObj)
        {
            RequestSettings apiEndpoint = BuildApiUri(OutputSetResourceName);
            WebRequestData formData = new WebRequestData(outputSetParams);
            HttpWebRequest request = (HttpWebRequest)WebRequestFactory.CreatePostRequest(apiEndpoint);

            HttpResponseReader.DownloadString(request, formData, null, null);
        }
    }

    private string GetStatusPageData()
    {
        lock (_lockObj)
        {
            RequestSettings apiEndpoint = BuildApiUri(StatusResourceName);
            HttpWebRequest request = (HttpWebRequest)WebRequestFactory.CreateGetRequest(apiEndpoint);

            string responseData = HttpResponseReader.DownloadString(request, null, null, null);
            return responseData;
        }
    }

    private RequestSettings BuildApiUri(string resourceName)
    {
        string url = "https://" + _conParams.Address + resourceName;
        var uri = new RequestSettings(url, _conParams.IsIpv6Enabled);
        uri.Credentials = new NetworkCredential(_conParams.Login, _conParams.Password);
        uri.IsNarrow = _conParams.IsNarrow;
        return uri;
    }

    /// <summary>
    /// Writes one OutSet pair per known port and substitutes value only at the matching index. For
    /// example, ports (0,0),(1,1) with output 0 set to 1 give
    /// OutSet0=1&amp;OutSet1=1&amp;Submit=Submit. A number that matches no port reposts the current
    /// states unchanged.
    /// </summary>
    private static string FormatOutputSetParams(int outputNumber, int value, IEnumerable<DigitalPort> outputsStates)
    {
        var sb = new StringBuilder();

        foreach (var digitalPort in outputsStates)
        {
            string portString;

            if (outputNumber == digitalPort.Index)
            {
                portString = string.Format("OutSet{0}={1}&", outputNumber, value);
            }
            else
            {
                portString = string.Format("OutSet{0}={1}&", digitalPort.Index, digitalPort.Value);
            }

            sb.Append(portString);
        }

        sb.Append("Submit=Submit");

        return sb.ToString();
    }

    internal static List<DigitalPort> ParseInputStates(string statusPageData)
    {
        Match match = Regex.Match(statusPageData, DigitalInputsRegexPattern);

        // Returns null rather than an empty list when the page has no input array.
        if (!match.Success)
        {
            return null;
        }

        string matchStr = match.Value;
        // After the quotes are stripped, only an exact ON maps to 1, and any other text maps to 0.
        string inputsStrWithoutQuotes = matchStr.Replace("'", "");
        string[] inputsStrArr = inputsStrWithoutQuotes.Split(',');
        var result = new List<DigitalPort>();

        for(int i=0; i < inputsStrArr.Length; i++)
        {
            int value = inputsStrArr[i] == "ON" ? 1 : 0;
            DigitalPort input = new DigitalPort(i, value);
            result.Add(input);
        }
        return result;
    }

    internal static List<DigitalPort> ParseOutputStates(string dataStream)
    {
        Match match = Regex.Match(dataStream, DigitalOutputsRegexPattern);

        if (!match.Success)
        {
            return null;
        }

        string matchStr = match.Value;
        string[] outputsStrArr = matchStr.Split(',');
        var result = new List<DigitalPort>();

        for (int i = 0; i < outputsStrArr.Length; i++)
        {
            int parseResult;
            // Entries that fail to parse are skipped, but i still advances, so each port keeps its
            // array position as its index.
            bool isSuccess = int.TryParse(outputsStrArr[i], out parseResult);

            if (isSuccess)
            {
                DigitalPort input = new DigitalPort(i, parseResult);
                result.Add(input);
            }
        }
        return result;
    }
}
