using System;
using System.IO;
using System.Net;

/// <summary>
/// Makes the writers the raw request processors send a long answer (a file, a stream of data) through.
/// </summary>
public class ResponseStreamWriterFactory
{
	/// <summary>
	/// A writer over the answer's stream. The callers' buffering hints (5 for a file, 3 for data to another computer,
	/// 1 for the same one; 0) are taken as given: this writer writes each buffer through before it returns, so none
	/// is held back.
	/// </summary>
	public ResponseStreamWriter CreateWriter(Stream output, int bufferCount, int reserved)
	{
		if (output == null)
			throw new ArgumentNullException(nameof(output));
		return new ResponseStreamWriter(output);
	}
}

/// <summary>
/// Writes an answer's buffers to the client; a write that fails (the client has gone) says so by returning false.
/// </summary>
public class ResponseStreamWriter : IDisposable
{
	private readonly Stream _output;
	private bool _failed;

	public ResponseStreamWriter(Stream output)
	{
		_output = output;
	}

	/// <summary>
	/// Writes the buffer's part (and sends it on at once when flush is set); false once the client cannot be written to.
	/// </summary>
	public bool Write(byte[] buffer, int offset, int count, bool flush)
	{
		if (_failed)
			return false;
		try
		{
			_output.Write(buffer, offset, count);
			if (flush)
				_output.Flush();
			return true;
		}
		catch (Exception ex) when (ex is IOException || ex is HttpListenerException || ex is ObjectDisposedException)
		{
			_failed = true;
			return false;
		}
	}

	/// <summary>The room left for writes held back: none, as each buffer is written through.</summary>
	public long GetBytesAvailableForWriteCount()
	{
		return 0;
	}

	public void Dispose()
	{
		try
		{
			_output.Flush();
		}
		catch (Exception ex) when (ex is IOException || ex is HttpListenerException || ex is ObjectDisposedException)
		{
			// The client has gone: nothing is left to send.
		}
	}
}
