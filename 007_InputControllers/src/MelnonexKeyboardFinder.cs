/*
 * Searches for the Melnonex keyboard under a time limit: FindDevicesAsync runs the synchronous
 * FindDevices on a long-running task and races it against a two-second delay. The found list is
 * returned if the search wins; otherwise, or on an exception, the caller gets an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Gardalor.InputControllers;

[Guid("F66F8CD2-1B1B-4F06-82A1-09CB71002CC1")]
class MelnonexKeyboardFinder : IInputControllerService
{
    // таймаут на поиск устройств
    private const int _2SeconcdsTimeouut = 2000;

    public async Task<IEnumerable<IInputController>> FindDevicesAsync(bool isRunningOnMainMonitor = true)
    {
        try
        {
            var task = Task.Factory.StartNew(() =>
            {
                return FindDevices();
            }, TaskCreationOptions.LongRunning);

            // WhenAny returns whichever task finishes first, and the search is not cancelled when
            // the delay wins.
            var anyTask = await Task.WhenAny(task, Task.Delay(_2SeconcdsTimeouut)).ConfigureAwait(false);
            if (anyTask == task)
            {
                return await task.ConfigureAwait(false);
            }

            // Attached only in the timed-out case, so that a later exception from the abandoned
            // search is observed and logged.
            task.ContinueWith(previousTask =>
            {
                LoggerHolder.Logger.LogException(previousTask.Exception, "Search for Melnonex keyboard Controller failed.");
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
        catch (Exception exception)
        {
            LoggerHolder.Logger.LogException(exception, "Error while searching for Melnonex keyboard controller.");
        }

        return Enumerable.Empty<IInputController>();
    }

    // метод синхронный и потенциально жрет все время
    private static IEnumerable<IInputController> FindDevices()
    {
        // если там нет нашей клавы уходим
        if (!MelnonexRawInputController.IsConnected())
        {
            return Enumerable.Empty<IInputController>();
        }

        // обычный шаблон либы, если нашли - используем в любом случае
        var keyboard = new MelnonexRawInputController();
        return new List<IInputController> { keyboard, };
    }
}
