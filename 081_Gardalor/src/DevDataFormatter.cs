/*
 * Builds replies for a request interface. ResponseWriterBase.Create builds a ResponseFormatter
 * from the URI parameters and picks the JSONP writer when responsetype equals jsonp in any letter
 * case, otherwise the plain-text writer. Each Send method formats a body or an error through the
 * subclass and passes the text, with the subclass's content type, to the callback given at
 * construction. The plain-text reply is a header of timestamp, error code, message and, for a
 * non-empty body, its byte length, then a blank line and the serialized data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gardalor;
using Common;
using GlobalConsts;

class PlainTextResponse : ResponseWriterBase
{
    public PlainTextResponse(Action<string, string> response, ResponseFormatter formatter)
        : base(response, formatter)
    {
    }

    protected override string ContentType => "text/plain";

    protected override string FormatBody(object data)
    {
        var text = _params.Serialize(data);
        // Body-length counts UTF-8 bytes, not characters, so for the text "é" it is 2 while
        // text.Length is 1.
        int length = System.Text.Encoding.UTF8.GetBytes(text).Length;
        var ret = GetHead(0, SuccessMessage, length);
        ret.Append(text);
        return ret.ToString();
    }

    protected override string FormatError(int errorCode, string message)
    {
        return GetHead(errorCode, message).ToString();
    }

    static StringBuilder GetHead(int errorCode, string message, int bodyLength = 0)
    {
        var sb = new StringBuilder();
        sb.AppendLine(string.Format("Timestamp: {0}", DateTime.UtcNow));
        sb.AppendLine(string.Format("Error code: {0}", errorCode));
        sb.AppendLine(string.Format("Message: {0}", message));
        // A zero length, as for every error or an empty serialized body, leaves the Body-length
        // line out.
        if(bodyLength != 0)
            sb.AppendLine(string.Format("Body-length: {0}", bodyLength));
        sb.AppendLine();

        return sb;
    }
}

public abstract class ResponseWriterBase
{
    public static ResponseWriterBase Create(Action<string, string> response, Dictionary<string, string> uriParams)
    {
        var formatter = ResponseFormatter.Create(uriParams);
        string type;
        if (uriParams.TryGetValue("responsetype", out type) && type.ToLowerInvariant() == "jsonp")
        {
            return new JSONPDevDataFormatter(response, formatter);
        }
        return new PlainTextResponse(response, formatter);
    }

    public void SendBody(object data)
    {
        var answer = FormatBody(data);
        Respond(answer);
    }

    public void SendUnknownCommand()
    {
        string answer = FormatError(1, "Unknown command");
        Respond(answer);
    }

    public void SendBadArguments()
    {
        string answer = FormatError(2, "Bad command arguments");
        Respond(answer);
    }

    public void SendInternalError()
    {
        string answer = FormatError(3, "Internal error");
        Respond(answer);
    }

    public void SendClientNotFound()
    {
        string answer = FormatError(4, "Client not found error");
        Respond(answer);
    }

    void Respond(string answer)
    {
        // The callback receives the reply text first and the content type second.
        _response(answer, ContentType);
    }

    protected abstract string ContentType { get; }

    protected abstract string FormatBody(object data);
    protected abstract string FormatError(int errorCode, string message);

    protected const int SuccessCode = 0;
    protected const string SuccessMessage = "Success";

    readonly Action<string, string> _response;
    protected readonly ResponseFormatter _params;

    protected ResponseWriterBase(Action<string, string> response, ResponseFormatter parameters)
    {
        _response = response;
        _params = parameters;
    }
}
