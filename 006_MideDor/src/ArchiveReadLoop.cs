/*
 * Drives an archive frame reader until the end of the archive: ReadOnce restarts the reader when
 * flagged and reads one frame, and OnLoopExit flushes it, aborting it first if a restart is
 * pending.
 */
using System.Threading;

using Basic.Exceptions;

internal class ArchiveReadLoop : ArchiveLoopBase
{
    private bool _restartRequired;

    public override void ReadUntilEnd(out bool finished)
    {
        finished = false;
        _restartRequired = true;
        while (!finished)
        {
            try
            {
                ReadOnce();
            }
            catch (EndOfArchiveException)
            {
                HandleEndOfArchive(ref finished);
            }
            catch (ThreadAbortException)
            {
                // Flagged so that OnLoopExit in the finally block aborts the reader before the
                // abort propagates.
                _restartRequired = true;
                throw;
            }
            finally
            {
                // Runs after every iteration, so the reader is flushed after each frame, not only
                // when the loop ends.
                OnLoopExit();
            }
        }
    }

    protected override void ReadOnce()
    {
        base.ThrowIfStopped();
        if (_restartRequired)
        {
            frameReader.Restart();
            _restartRequired = false;
        }
        frameReader.ReadNextFrame();
    }

    protected override void OnLoopExit()
    {
        if (_restartRequired)
        {
            frameReader.Abort();
        }
        frameReader.Flush();
    }
}
