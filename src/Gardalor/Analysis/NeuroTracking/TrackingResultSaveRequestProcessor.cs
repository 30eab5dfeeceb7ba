/*
 * Handles a save request by passing its tracking result to a TrackingResultSaver and logging the
 * target id together with the number of files written.
 */
namespace Gardalor.Analysis.NeuroTracking
{
    public class TrackingResultSaveRequestProcessor : Gardalor.ClientServer.RequestProcessor<TrackingResultSaveRequest>
    {
        TrackingResultSaver storer;

        /// <summary>
        /// The saver is created lazily on first access and then reused for every later request on
        /// this processor.
        /// </summary>
        protected TrackingResultSaver Storer
        {
            get
            {
                if (storer == null)
                {
                    storer = new TrackingResultSaver();
                }
                return storer;
            }
        }

        public override string ToString()
        {
            return "TrackingResultSaveRequestProcessor";
        }

        protected override void ProcessRequestInternal(TrackingResultSaveRequest request)
        {
            // The log line reads request.Result.TargetID after saving, so the message names the
            // target whose folder was used.
            int n = Storer.SaveResults(request.Result);
            ErrorLogger.LogMessage("Neuro data save request processed: " + request.Result.TargetID + " (stored items: " + n + ")");
        }
    }
}
