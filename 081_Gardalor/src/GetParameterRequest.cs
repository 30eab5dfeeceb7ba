/*
 * Parses a GET_PARAMETER request into its URL, CSeq and the lines of its body, and builds a
 * parameter response that echoes the CSeq. A missing URL or CSeq throws RtspBadRequestException,
 * but a missing or malformed body only yields an empty array, never null.
 */
using System;
using System.Collections.Specialized;

// ReSharper disable once CheckNamespace
internal class GetParameterRequest : RtspRequest
{
    #region Public Members

    public readonly string Url;
    public readonly string[] Headers;

    #endregion Public Members

    #region Construction

    public GetParameterRequest(string url, int cSeq, string[] headers) : base(cSeq)
    {
        Url = url;
        Headers = headers;
    }

    #endregion Construction

    #region Public Methods

    public ParameterResponse CreateResponse(NameValueCollection headers)
    {
        return new ParameterResponse(CSeq, headers);
    }

    public static GetParameterRequest Parse(string str)
    {
        var url = ExtractUrl(GetParameterRegex, str);
        var cSeq = ParseCSeq(str);
        string[] commands;
        if (!TryGetCommands(str, out commands))
            commands = new string[0];
        return new GetParameterRequest(url, cSeq, commands);
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Splits at the blank line that ends the headers and needs exactly two non-empty parts; a body
    /// of "position\r\nscale\r\n" gives ["position", "scale"], while no body or a body holding
    /// another blank line returns false.
    /// </summary>
    private static bool TryGetCommands(string request, out string[] commands)
    {
        commands = null;
        if (String.IsNullOrEmpty(request))
            return false;
        var strings = request.Split(new []{"\r\n\r\n"}, StringSplitOptions.RemoveEmptyEntries);
        if (strings.Length != 2)
            return false;
        var command = strings[1];
        commands = command.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        return commands.Length > 0;
    }

    #endregion Private Methods
}
