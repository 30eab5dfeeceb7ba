/*
 * Writes text/plain responses. Each response is a header of Timestamp, Error code and Message
 * lines, then an optional Body-length line, then a blank line, and after it the formatted body. An
 * error response is the header alone, with no body.
 */
using System;
using System.Text;

internal class PlainTextResponseWriter : ResponseWriterBase
{
    public PlainTextResponseWriter(Action<string, string> send, ResponseFormatter formatter)
        : base(send, formatter)
    {
    }

    protected override string ContentType
    {
        get { return "text/plain"; }
    }

    protected override string Serialize(object value)
    {
        var body = context.Format(value);
        // The length counts UTF-8 bytes, not characters; for example, a body "é" gives 2.
        var bodyLength = Encoding.UTF8.GetBytes(body).Length;
        var builder = CreateHeader(0, SuccessMessage, bodyLength);
        builder.Append(body);
        return builder.ToString();
    }

    protected override string FormatError(int errorCode, string message)
    {
        return CreateHeader(errorCode, message).ToString();
    }

    private static StringBuilder CreateHeader(int errorCode, string message, int bodyLength = 0)
    {
        var builder = new StringBuilder();
        builder.AppendLine(string.Format("Timestamp: {0}", DateTime.UtcNow));
        builder.AppendLine(string.Format("Error code: {0}", errorCode));
        builder.AppendLine(string.Format("Message: {0}", message));
        // A zero length is never written, so an empty successful body produces no Body-length
        // line.
        if (bodyLength != 0)
        {
            builder.AppendLine(string.Format("Body-length: {0}", bodyLength));
        }

        builder.AppendLine();
        return builder;
    }
}
