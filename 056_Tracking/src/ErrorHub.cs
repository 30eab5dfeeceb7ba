/// <summary>
/// Where the tracker's library calls report their errors: the server plug-in hands in its error log (SetLogCallback);
/// until then a report goes nowhere.
/// </summary>
public static class ErrorHub
{
    public delegate void ErrorLogCallback(string message);

    private static ErrorLogCallback _callback;

    public static void SetLogCallback(ErrorLogCallback callback)
    {
        _callback = callback;
    }

    public static void ReportError(string message)
    {
        var callback = _callback;
        if (callback != null)
            callback(message);
    }
}
