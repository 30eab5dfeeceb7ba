/*
 * Finds serial-attached input controllers by querying WMI for serial port names and building one
 * controller, with its own configured serial connection, for each port whose instance name has the
 * expected prefix. FindDevicesAsync gates on the main-monitor flag and administrator rights. It
 * then runs PerformScan on a long-running task and races it against a fixed delay. PerformScan
 * reads from the portSearcher field and asks GetDeviceGuid for each controller's id. GetDeviceGuid
 * reuses the single search object by replacing its Query on every call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Gardalor.InputControllers;

[System.Runtime.InteropServices.Guid("C15D642E-2494-4063-9C7D-1B9D7150DD15")]
internal class InputControllerFinder : IInputControllerService
{
    /// <summary>
    /// Upper bound in milliseconds on the wait for the scan; a slower scan is abandoned rather than
    /// cancelled.
    /// </summary>
    private const int TimeoutMs = 2000;

    /// <inheritdoc />
    public async Task<IEnumerable<IInputController>> FindDevicesAsync(bool isRunningOnMainMonitor = true)
    {
        if (!isRunningOnMainMonitor)
            return Enumerable.Empty<IInputController>();

        try
        {
            // Check if the current user is running in administrator mode.
            if (!IsElevated())
                return Enumerable.Empty<IInputController>();

            // Start the scan for COM Ports asynchronously.
            var scanTask = Task.Factory.StartNew(() => PerformScan(), TaskCreationOptions.LongRunning);

            var timeoutTask = Task.Delay(TimeoutMs);

            // Wait for the COM Ports to be scanned or for the the timeout to occur.
            var task = await Task.WhenAny(scanTask, timeoutTask).ConfigureAwait(false);
            // WhenAny only reports which task finished first, so the scan is awaited again to get
            // its result or rethrow its exception into the catch below.
            if (task == scanTask)
                return await scanTask.ConfigureAwait(false);

            // On timeout the scan keeps running and its result is dropped. This continuation only
            // logs a later fault, while the caller gets an empty sequence.
            scanTask.ContinueWith(previousTask =>
            {
                LoggerHolder.Logger.LogInfoException(previousTask.Exception, "Search for Microdigital Input Controllers failed.");
            },
                TaskContinuationOptions.OnlyOnFaulted);
        }
        catch (Exception e)
        {
            LoggerHolder.Logger.LogInfoException(e, "Error while searching for Microdigital Input Controllers.");
        }

        return Enumerable.Empty<IInputController>();
    }

    /// <summary>
    /// Checks if the current user is in administrator mode.
    /// </summary>
    /// <returns><c>True</c> if the user is an administrator.</returns>
    private static bool IsElevated()
    {
        using (var identity = WindowsIdentity.GetCurrent())
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
    }

    private IEnumerable<IInputController> PerformScan()
    {
        var inputControllers = new List<IInputController>();

        // Each MSSerial_PortName row supplies an instance name and a port name.
        using (var managementBaseObjects = portSearcher.Get())
        foreach (var queryObj in managementBaseObjects)
        {
            if (queryObj["InstanceName"].ToString().StartsWith("FTDIBUS"))
            {
                var portName = queryObj["PortName"].ToString();

                var serialInterface = new SerialPortConnection();
                serialInterface.Configure(portName);

                var controller = new MicrodigitalPelcoDController(GetDeviceGuid(portName), serialInterface);
                inputControllers.Add(controller);
            }
        }
             
        return inputControllers;
    }

    private readonly System.Management.ManagementObjectSearcher portSearcher = new System.Management.ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSSerial_PortName");

    private readonly System.Management.ManagementObjectSearcher search = new System.Management.ManagementObjectSearcher();

    private Guid GetDeviceGuid(string queryItem)
    {
        // Backslashes are doubled before quotes are escaped, so the backslash added for a quote is
        // not doubled again; for example, a'b becomes a\'b.
        var escapedItem = queryItem?.Replace("\\", "\\\\").Replace("'", "\\'");
        var query = $"SELECT * FROM Win32_PnPEntity WHERE Caption LIKE '%{escapedItem}%'";
        search.Query = new System.Management.ObjectQuery(query);
        using (var results = search.Get())
        foreach (var m in results)
        {
            // Only the first matching entity is used, and its ClassGuid must parse.
            return Guid.Parse(m["ClassGuid"].ToString());
        }

        // With no match, a new random Guid is returned, so that id differs between scans.
        return Guid.NewGuid();
    }
}
