/*
 * Parses raw HTTP response text into its status code and WWW-Authenticate value, and returns them
 * in an immutable HttpAuthResult. The status line is required; the authentication header is
 * optional.
 */
using System;
using System.Text.RegularExpressions;
using Basic.Exceptions;


public class HttpAuthResult
{
    private readonly string _statusCode;
    private readonly string _fieldValue;

    public HttpAuthResult(string statusCode, string wwwAuthenticate)
    {
        _statusCode = statusCode;
        _fieldValue = wwwAuthenticate;
    }

    public string StatusCode
    {
        get { return _statusCode; }
    }

    public string FieldValue
    {
        get { return _fieldValue; }
    }
}

/// <summary>
/// Описание для парсинга данных о подключении к устройству
/// </summary>
public class HttpResponseParser
{
    /// <summary>
    /// Описание для парсинга кода статуса HTTP
    /// </summary>
    private static readonly Regex _PsiaAuthStatusCodePattern = new Regex("^HTTP/\\d\\.\\d\\s+(?<statusCode>\\d{3})",
                                                                        RegexOptions.IgnoreCase);

    /// <summary>
    /// Описание для парсинга данных о параметрах аутендификации
    /// </summary>
    private static readonly Regex _PsiaAuthWWWAutheAuthenticateParamsPattern = new Regex(@"WWW-Authenticate:\s+(?<fieldValue>[^\r\n]+)",
                                                                        RegexOptions.IgnoreCase);

    /// <summary>
    /// For HTTP/1.1 401 Unauthorized followed by the header WWW-Authenticate: Basic realm="x", the
    /// result has StatusCode "401" and FieldValue Basic realm="x". The status pattern is anchored
    /// with ^ and has no Multiline option, so the status line must start the text; a null string
    /// makes Match throw ArgumentNullException.
    /// </summary>
    public static HttpAuthResult ParseResponse(string responseStr)
    {
        var match = _PsiaAuthStatusCodePattern.Match(responseStr);

        if (!match.Success)
        {
            throw new ParsingException(String.Format("Couldn't to determine a HTTP status code. {{905B5F81-B8D9-478C-8134-BDEC5E0B44FF}} The device returned response: {0}", responseStr));
        }

        var statusCode = match.Groups["statusCode"].Value;
        // A missing header leaves this empty rather than null; only the first occurrence of the
        // header is read, up to the line end.
        var wwwAuthenticateFileValue = string.Empty;

        var matchWwwAuthenticateStrueParams = _PsiaAuthWWWAutheAuthenticateParamsPattern.Match(responseStr);

        if (matchWwwAuthenticateStrueParams.Success)
        {
                wwwAuthenticateFileValue = matchWwwAuthenticateStrueParams.Groups["fieldValue"].Value;
        }

        return new HttpAuthResult(statusCode, wwwAuthenticateFileValue);
    }
}
