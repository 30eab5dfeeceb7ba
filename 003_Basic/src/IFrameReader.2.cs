/*
 * Disposable reader that returns a status, passes the frame out, and has a settable timeout.
 */
using System;
using Basic.Parsing.ContentLevel;

public interface IFrameReader : IDisposable {
	ReadFrameStatus ReadFrame(out Frame frame);
	void SetTimeout(TimeSpan timeout);
}
