using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;

namespace InteractiveSearch.Common.CrossCameraTracking
{
    partial class CrossCameraTrackingStepRequestProcessor
    {
        /// <summary>
        /// The end of one channel's search (the other half of the class): the next channel's
        /// search starts; after the last channel the finished state is sent and the work is done.
        /// </summary>
        private void IterationFinishResultHandling(ArchiveFramePartResult result, CrossCameraTrackingProcessStepRequest request)
        {
            if (_currentIteration < _iterationCount)
            {
                SetNextInteractiveSearchChannelParams(request);
                return;
            }
            _queue.Enqueue(result.SearchState);
            _isWorkFinished = true;
        }
    }
}
