/*
 * Sets up the search workers for one cross-camera tracking step. It creates a plain interactive
 * search worker over the archive type the request names, plus a neural-network group worker whose
 * sample index comes from the search parameters.
 */
using InteractiveSearch.Common;
using InteractiveSearch.Common.CrossCameraTracking;
using IRequestValidator = Gardalor.ClientServer.RequestValidator;

namespace Gardalor.Analysis.CrossCameraTracking
{
    public class NeuroTrackingStepRequestProcessor
        : CrossCameraTrackingStepRequestProcessor
    {
        public NeuroTrackingStepRequestProcessor(
            IRequestValidator requestValidator,
            AnalyseFabric analyseSystemFabric )
            : base( requestValidator, analyseSystemFabric )
        {

        }

        protected override void InitSearchWorkers(
            Archiving.InteractiveSearch.InteractiveSearchParams searchParams,
            CrossCameraTrackingProcessStepRequest request )
        {
            SearchWorker =
                new InteractiveSearchWorker(
                    AnalyseSystemFabric,
                    ArchiveServiceLocator.GetInstance(),
                    searchParams, request.ArchiveType );

            var groupWorker = new NeuroTrackingSearchWorker();
            // A single deserialized pattern index is used directly; one that is not a
            // MacroscopIndex becomes null through the as cast. Otherwise the serialized index of
            // the first object pattern is used, so ObjectPatterns must then hold at least one
            // entry.
            if ( searchParams.IndexatorParams.DeserializedPatternIndexes != null
                && searchParams.IndexatorParams.DeserializedPatternIndexes.Count == 1 )
            {
                groupWorker.SampleIndex =
                    searchParams.IndexatorParams.DeserializedPatternIndexes[ 0 ]
                    as MacroscopIndex;
            }
            else
            {
                groupWorker.SerializedSampleIndex = 
                    searchParams.IndexatorParams.ObjectPatterns[ 0 ].Index;
            }

            GroupTrackingSearchWorker = groupWorker;
        }
    }
}
