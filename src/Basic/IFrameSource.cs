/*
 * The operations FrameStreamWorker calls in this order: TryConnect, CopyAuxiliaryData and
 * StartReceive, then FinishReceive and Reinitialize, polling IsStopRequested between steps.
 */
using Gardalor.IpDevices;

namespace Basic
{
    public interface IFrameSource
    {
        bool IsStopRequested
        {
            get;
        }

        bool TryConnect();

        void Reinitialize();

        void StartReceive();

        void MarkError(int delayMs);

        void MarkArchiveEnd();

        void CopyAuxiliaryData();

        void FinishReceive();
    }
}
