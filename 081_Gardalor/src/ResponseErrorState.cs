using System;
using System.IO;

/// <summary>
/// The state of one response stream between two ends: the first failure of reading it or writing it. A stream
/// that failed once is broken; every later use fails with that failure.
/// </summary>
public class ResponseErrorState
{
    private Exception _error;

    public bool HasFailed
    {
        get { return _error != null; }
    }

    public void SetFailed(Exception error)
    {
        if (_error == null)
            _error = error;
    }

    public void ThrowIfFailed()
    {
        if (_error != null)
            throw new IOException("Поток ответа уже прерван ошибкой.", _error);
    }
}
