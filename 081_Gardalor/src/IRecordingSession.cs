/*
 * A disposable session whose recording is started and stopped by separate calls.
 */
using System;

internal interface IRecordingSession : IDisposable
{
  void BeginRecording();

  void EndRecording();
}
