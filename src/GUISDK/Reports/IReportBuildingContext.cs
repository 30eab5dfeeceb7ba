using System;

namespace GUISDK.Reports
{
    /// <summary>
    /// What a report's build step, run on a worker thread, gets from the report that started it:
    /// a way to run code on the user-interface thread and the build's cancellation.
    /// </summary>
    public interface IReportBuildingContext
    {
        /// <summary>Runs the action on the thread that started the build and waits for it.</summary>
        void InvokeUiSync(Action action);

        /// <summary>Throws <see cref="OperationCanceledException"/> once the build was cancelled.</summary>
        void ThrowIfCancellationRequested();
    }
}
