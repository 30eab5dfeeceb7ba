/*
 * Base class for response writers. CreateWriter builds a ResponseFormatter from the request
 * arguments and returns a JSONP writer when responsetype is jsonp in any letter case, and a
 * plain-text writer otherwise. Each Write method asks the subclass for either a success body or a
 * coded error string, then passes it with the subclass's content type to the send callback. The
 * error codes are 1 unknown command, 2 bad arguments, 3 internal error and 4 client not found; 0
 * means success.
 */
using System;
using System.Collections.Generic;

public abstract class ResponseWriterBase
{
    protected const string SuccessMessage = "Success";

    protected const int SuccessCode = 0;

    private readonly Action<string, string> _send;

    protected readonly ResponseFormatter context;

    protected abstract string ContentType { get; }

    protected ResponseWriterBase(Action<string, string> send, ResponseFormatter formatter)
    {
        _send = send;
        context = formatter;
    }

    public static ResponseWriterBase CreateWriter(Action<string, string> send, Dictionary<string, string> arguments)
    {
        var formatter = ResponseFormatter.CreateFor(arguments);

        string responseType;
        // A missing key, or any other value, falls back to plain text.
        if (arguments.TryGetValue("responsetype", out responseType) && responseType.ToLowerInvariant() == "jsonp")
        {
            return new JsonpResponseWriter(send, formatter);
        }

        return new PlainTextResponseWriter(send, formatter);
    }

    public void WriteObject(object value)
    {
        var response = Serialize(value);
        Send(response);
    }

    public void WriteUnknownCommand()
    {
        var response = FormatError(1, "Unknown command");
        Send(response);
    }

    public void WriteBadArguments()
    {
        var response = FormatError(2, "Bad command arguments");
        Send(response);
    }

    public void WriteInternalError()
    {
        var response = FormatError(3, "Internal error");
        Send(response);
    }

    public void WriteClientNotFound()
    {
        var response = FormatError(4, "Client not found error");
        Send(response);
    }

    protected abstract string Serialize(object value);

    protected abstract string FormatError(int errorCode, string message);

    private void Send(string response)
    {
        // The callback receives the response body first and the content type second.
        _send(response, ContentType);
    }
}
