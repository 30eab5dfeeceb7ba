using Gardalor.Analysis.CrossCameraTracking;

namespace InteractiveSearch.Common.CrossCameraTracking
{
    /// <summary>
    /// What a derived step processor (107's NeuroTrackingStepRequestProcessor, which sets its own tracking worker in
    /// InitSearchWorkers) reaches of this one: the analysis factory and the two workers of the channel being searched.
    /// </summary>
    public partial class CrossCameraTrackingStepRequestProcessor
    {
        protected AnalyseSystemFactory AnalyseSystemFabric
        {
            get { return _analyseSystemFabric; }
        }

        protected InteractiveSearchWorker SearchWorker
        {
            get { return _searchWorker; }
            set { _searchWorker = value; }
        }

        protected CrossCameraTrackingSearchWorker GroupTrackingSearchWorker
        {
            get { return _groupTrackingSearchWorker; }
            set { _groupTrackingSearchWorker = value; }
        }
    }
}
