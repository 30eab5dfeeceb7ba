namespace Basic
{
    public class ArchiveFrameReader : FrameStreamWorker
    {
        /// <summary>
        /// Only EndOfArchiveException is caught here, and it sets finished so Run stops; any other
        /// exception reaches the caller after FinishSession, whereas the base version logs it.
        /// </summary>
        public override void ProcessSession(out bool finished)
        {
            finished = false;
            try
            {
                ConnectAndReceive();
            }
            catch (Exceptions.EndOfArchiveException)
            {
                OnArchiveEnd(out finished);
            }
            finally
            {
                FinishSession();
            }
        }

        protected virtual void OnArchiveEnd(out bool finished)
        {
            frameSource.MarkArchiveEnd();
            finished = true;
        }
    }
}
