/*
 * Runs one channels command on a long-running background task as soon as the object is built, and
 * lets a report builder await the outcome by polling. The worker stores either the returned
 * dictionary or a captured exception and then sets a volatile flag. GetFindFaceCommandResultAsync
 * waits for that flag, checking for report cancellation between waits. It then rethrows the
 * captured exception with its original stack or returns the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Gardalor;
using FaceRecognition.Client.Report;
using FaceRecognition.Commands;
using GUISDK;
using ReportStrings = Localization.Strings.FaceRecognitionPlugin.Reports;

namespace FaceRecognition.Client.Report
{
    internal sealed class AsyncCommandSender
    {
        private const int PollIntervalMs = 500;

        private readonly IPluginClientToolSet _toolSet;

        private Dictionary<Guid, object> _result;
        private ExceptionDispatchInfo _error;
        /// <summary>
        /// Written last in SendCommand, after _result or _error, so a reader that sees true also
        /// sees the stored outcome.
        /// </summary>
        private volatile bool _isResultReady;
        
        public AsyncCommandSender(IPluginClientToolSet toolSet, Guid pluginId, List<Guid> channels,  FindFaceCommand findFaceCommand)
        {
            _toolSet = toolSet;

            _isResultReady = false;
            _result = null;

            // The command starts here, so a slow call overlaps with whatever the caller does
            // before it asks for the result.
            Task.Factory.StartNew(() => { SendCommand(pluginId, channels, findFaceCommand); }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Polls every 500 ms until the result arrives, throwing if the report is cancelled. If
        /// SendCommand throws, that exception is rethrown here once the flag is set.
        /// </summary>
        public async Task<Dictionary<Guid, object>> GetFindFaceCommandResultAsync(GUISDK.Reports.IReportBuildingContext reportContext)
        {
            while (!_isResultReady)
            {
                reportContext?.ThrowIfCancellationRequested();
                await Task.Delay(PollIntervalMs);
            }

            _error?.Throw();
            return _result;
        }

        private void SendCommand(Guid pluginId, List<Guid> channels, FindFaceCommand findFaceCommand)
        {
            try
            {
                _result = _toolSet.SendChannelsCommand(pluginId, channels, findFaceCommand);
            }
            catch (Exception ex)
            {
                _error = ExceptionDispatchInfo.Capture(ex);
            }
            _isResultReady = true;
        }
        
    }
}
