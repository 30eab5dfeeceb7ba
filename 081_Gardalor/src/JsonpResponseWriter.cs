/*
 * Writes responses served as application/javascript. Each value or error becomes a result object
 * whose Info prologue holds the error code, the UTC time of building and the message, and the
 * shared ResponseFormatter turns that object into text. Successful responses use code 0 and
 * SuccessMessage and send the formatted object as it is; only error responses are wrapped in a
 * jsonMethod( ... ); call.
 */
using System;

internal class JsonpResponseWriter : ResponseWriterBase
{
    public JsonpResponseWriter(Action<string, string> send, ResponseFormatter formatter)
        : base(send, formatter)
    {
    }

    protected override string ContentType
    {
        get { return "application/javascript"; }
    }

    protected override string Serialize(object value)
    {
        var result = CreateResult(value, 0, SuccessMessage);
        return context.Format(result);
    }

    private static JsonResult CreateResult(object value, int errorCode, string message)
    {
        var prologue = new JsonPrologue
        {
            ErrorCode = errorCode,
            Timestamp = DateTime.UtcNow,
            Message = message
        };

        return new JsonResult
        {
            Info = prologue,
            Result = value
        };
    }

    protected override string FormatError(int errorCode, string message)
    {
        // Error responses carry a null Result, so only Info says what went wrong.
        var result = CreateResult(null, errorCode, message);
        var formatted = context.Format(result);
        return string.Format("jsonMethod( \n {0} \n);", formatted);
    }

    [Serializable]
    private class JsonPrologue
    {
        public DateTime Timestamp { get; set; }

        public int ErrorCode { get; set; }

        public string Message { get; set; }
    }

    [Serializable]
    private class JsonResult
    {
        public JsonPrologue Info { get; set; }

        public object Result { get; set; }
    }
}
