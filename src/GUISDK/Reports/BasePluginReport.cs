using System;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.GUI;
using Gardalor.GUI.Reports;

namespace GUISDK.Reports
{
    /// <summary>
    /// The base of a plug-in's report in the client: a settings control and a presentation control
    /// for the report window, and a build that checks the settings, takes their state on the
    /// user-interface thread and builds the report from it on a worker thread.
    /// </summary>
    /// <typeparam name="TState">What the settings give the build.</typeparam>
    public abstract class BasePluginReport<TState> : IDisposable
    {
        private CancellationTokenSource _cancellation;

        /// <summary>The plug-in (analyst) the report belongs to.</summary>
        public abstract Guid PluginId { get; }

        /// <summary>Whether the report window builds the report as soon as it opens.</summary>
        public virtual bool IsAutoBuildReportAtStartup => false;

        /// <summary>Whether the report window keeps its own scrolling off the presentation control.</summary>
        public virtual bool IsReportContentScrollDisabled => false;

        /// <summary>The text of the window's build button; null keeps the window's own.</summary>
        public virtual string ButtonReportText => null;

        /// <summary>A build started and not yet ended.</summary>
        public bool IsBuilding => _cancellation != null;

        /// <summary>The settings changed (the window may rebuild or enable its button).</summary>
        public event EventHandler SettingsChanged;

        /// <summary>The build ended with the report shown.</summary>
        public event EventHandler SuccessCompleted;

        /// <summary>The build failed or the input was refused; the exception's message is for the user.</summary>
        public event EventHandler<ReportBuildingFailedEventArgs> Failed;

        /// <summary>The build's progress, 0 to 100.</summary>
        public event Action<double> ProgressChanged;

        /// <summary>A long search goes on (the window shows it is busy).</summary>
        public event EventHandler OngoingReport;

        public abstract object GetSettingsControl();

        public abstract object GetPresentationControl();

        public abstract void Initialize(IPluginClientToolSet pluginToolSet, IPluginReportSettings pluginReportSettings,
            IFullScreenController reportFullScreenController);

        /// <summary>Checks the settings before a build; true with the reason when they cannot be built.</summary>
        /// <summary>A message to the user over the report's control (the reports' warnings).</summary>
        protected static void ShowInfo(System.Windows.DependencyObject owner, string text)
        {
            GUIcommon.ShowInfo(owner, text);
        }

        protected abstract bool IsInvalidInputParams(out ReportBuildingException exception);

        /// <summary>Takes the settings' state on the user-interface thread.</summary>
        protected abstract TState CreateReportState();

        /// <summary>Builds the report on a worker thread; ends with <see cref="RaiseSuccesCompletedSync"/>.</summary>
        protected abstract void BuildReportInBackgroundThread(TState pluginReportState, IReportBuildingContext reportBuildingContext);

        /// <summary>
        /// Starts a build: refused input raises <see cref="Failed"/> at once; otherwise the state is
        /// taken here and the build runs on a worker thread. The returned task ends with the build.
        /// </summary>
        public Task BuildReport()
        {
            CancelBuilding();
            ReportBuildingException inputException;
            if (IsInvalidInputParams(out inputException))
            {
                Failed?.Invoke(this, new ReportBuildingFailedEventArgs(inputException));
                return Task.FromResult(0);
            }

            var state = CreateReportState();
            var cancellation = new CancellationTokenSource();
            _cancellation = cancellation;
            var context = new ReportBuildingContext(SynchronizationContext.Current, cancellation.Token);
            return Task.Run(() =>
            {
                try
                {
                    BuildReportInBackgroundThread(state, context);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    context.InvokeUiSync(() => Failed?.Invoke(this, new ReportBuildingFailedEventArgs(e)));
                }
                finally
                {
                    Interlocked.CompareExchange(ref _cancellation, null, cancellation);
                    cancellation.Dispose();
                }
            });
        }

        /// <summary>Cancels the running build, if any.</summary>
        public void CancelBuilding()
        {
            var cancellation = Interlocked.Exchange(ref _cancellation, null);
            if (cancellation == null)
                return;
            try
            {
                cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        protected void RaiseSettingsChanged()
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Called on the user-interface thread when the report is shown.</summary>
        protected void RaiseSuccesCompletedSync()
        {
            SuccessCompleted?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseProgressChangedSync(double progress)
        {
            ProgressChanged?.Invoke(progress);
        }

        protected void RaiseOngoingReportSync()
        {
            OngoingReport?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dispose()
        {
            CancelBuilding();
        }

        private sealed class ReportBuildingContext : IReportBuildingContext
        {
            private readonly SynchronizationContext _uiContext;
            private readonly CancellationToken _token;

            public ReportBuildingContext(SynchronizationContext uiContext, CancellationToken token)
            {
                _uiContext = uiContext;
                _token = token;
            }

            public void InvokeUiSync(Action action)
            {
                if (_uiContext == null)
                    action();
                else
                    _uiContext.Send(_ => action(), null);
            }

            public void ThrowIfCancellationRequested()
            {
                _token.ThrowIfCancellationRequested();
            }
        }
    }

    public class ReportBuildingFailedEventArgs : EventArgs
    {
        public ReportBuildingFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
