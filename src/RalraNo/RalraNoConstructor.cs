using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.ConfigProviding;
using Gardalor.Util;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Localization;
using McLogging = ErrorLogger;
using Strings = Localization.Strings;

namespace RalraNo
{
    internal class RalraNoConstructor : IChannelEvents
    {
        private IMcLogger _logger;
        private ISingleServerConfigReader _serverConfigReader;
        private IManagedProcessService _managedProcessService;

        /// <summary>
        /// Failed probes in the current failure run; only probes on every tenth tick add to it, so
        /// successive failures are about ten seconds or more apart.
        /// </summary>
        private int _unavailableCounter;
        /// <summary>
        /// UTC time of the first failed probe in the current failure run, or null when no run is
        /// open.
        /// </summary>
        private DateTime? _unavailableFirstTime;

        /// <summary>
        /// Loop sleep between ticks; with UnavailableTestDivisor at 10, the server is probed
        /// roughly every 10,000 ms.
        /// </summary>
        private const int PeriodMs = 1000;
        private const int UnavailableTestDivisor = 10;
        /// <summary>
        /// Failure count limit once the server has answered at least once; the 31st failure exceeds
        /// it.
        /// </summary>
        private readonly int MaxUnavailableCounter = 30;
        /// <summary>
        /// Five minutes of failure allowed once the server has answered.
        /// </summary>
        private const int MaxServerUnavailableTimeMs = 300_000;
        /// <summary>
        /// Three hours allowed while the server has not yet answered since Run began.
        /// </summary>
        private const int MaxUnavailableTimeNoAnswerMs = 10_800_000;
        /// <summary>
        /// Set only by CheckAndSetWindowsNvrMode; it decides how StartBrirarel launches the
        /// process.
        /// </summary>
        private bool _winNvrModeEnabled = false;
        /// <summary>
        /// Count limit paired with the three-hour window while the server is still starting.
        /// </summary>
        private const int MaxUnavailableCounterNoAnswer = 1080;
        /// <summary>
        /// Start file name from the application info, used both to find running instances and to
        /// build the start path.
        /// </summary>
        private string _processName;

        public RalraNoConstructor(IMcLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Run depends on every field set here and throws on the first process lookup if this has
        /// not been called.
        /// </summary>
        public void Construct(IServiceLocator serviceLocator)
        {
            _serverConfigReader = serviceLocator.Resolve<ISingleServerConfigReader>();

            var execRunner = Factory.GetExecRunner();
            _managedProcessService = execRunner.GetManagedProcessService();

            var appInfo = execRunner.GetApplicationInfo();
            _processName = appInfo.GetApplicationStartFile();
        }

        /// <summary>
        /// Never returns: the loop has no exit, and the outer catch logs any exception from a tick
        /// so polling continues.
        /// </summary>
        public void Run(ApplicationTerminator appTerminator)
        {
            // Counts other processes with the Brirarel name before the watchdog loop starts. The
            // array is disposed immediately, because only the count is used here.
            var processes = _managedProcessService.GetProcessesByName(new ProcessName(ProcessName.Brirarel));
            if (processes.Count() > 1)
            {
                Kernel32.timeEndPeriod(0);
            }
            DisposeProcesses(processes);

            var checkCounter = 0;
            var msg = Strings.RalraNo.GuardianIsStarted;
            _logger.LogInfo(msg);
            Console.WriteLine(msg);

            // The port is read once here and reread only after a failed probe, so a config change
            // takes effect after the next failure.
            int serverPort = GetServerPort();
            CheckAndSetWindowsNvrMode();

            // Stays true until the first successful answer, which selects the longer limits in
            // TryToRestartServer.
            var serverIsStarting = true;
            while (true)
            {
                try
                {
                    checkCounter++;
                    // Wraps to 0 before overflow; 0 is divisible by 10, so the wrap tick still
                    // probes.
                    if (checkCounter == int.MaxValue)
                    {
                        checkCounter = 0;
                    }

                    var machGuardProcesses =
                        _managedProcessService.GetProcessesByName(new ProcessName(_processName));
                    Process[] brirarelProcesses = null;
                    bool instanceIsStarted;
                    // No running instance: the failure run is cleared so the new process starts
                    // with no recorded failures, and a start is attempted; a failed start is
                    // logged and retried on the next tick.
                    if (machGuardProcesses == null || machGuardProcesses.Length == 0)
                    {
                        if (brirarelProcesses == null || brirarelProcesses.Length == 0)
                        {
                            instanceIsStarted = false;
                            _unavailableCounter = 0;
                            _unavailableFirstTime = null;

                            msg = string.Format(Strings.RalraNo.ProcessNotStarted, _processName);
                            _logger.LogInfo(msg);
                            Console.WriteLine(msg);

                            try
                            {
                                StartBrirarel();
                                msg = string.Format(Strings.RalraNo.ProcessIsStarted, _processName);
                                _logger.LogInfo(msg);
                                Console.WriteLine(msg);
                            }
                            catch (Exception ex)
                            {
                                McLogging.LogError(ex, "");
                            }
                        }
                        else
                        {
                            instanceIsStarted = true;
                        }
                    }
                    else
                    {
                        instanceIsStarted = true;
                    }

                    // Handles are released every tick so the once-a-second lookups do not
                    // accumulate Process objects.
                    if (machGuardProcesses != null)
                    {
                        DisposeProcesses(machGuardProcesses);
                    }

                    if (brirarelProcesses != null)
                    {
                        DisposeProcesses(brirarelProcesses);
                    }

                    // Example: with a process running, checkCounter 20 probes the server and 21
                    // skips it.
                    if (instanceIsStarted && (checkCounter % UnavailableTestDivisor == 0))
                    {
                        var successAnswer = true;
                        try
                        {
                            // Each probe waits up to 30,000 ms, so a hung server can stretch one
                            // tick to about 31 seconds.
                            var request = new ServerInfoRequest(EndpointFormatter.CreateServerUri("127.0.0.1", serverPort)) {TimeoutMs = 30_000};
                            using (var client = new RequestExecutor(request))
                            {
                                var result = (ServerInfo) client.Execute();
                            }

                            // Only a reply with no exception resets the failure run and ends the
                            // starting phase.
                            _unavailableCounter = 0;
                            _unavailableFirstTime = null;
                            serverIsStarting = false;
                        }
                        catch (ServerLicenseException)
                        {
                        }
                        catch (ServerArchiveFilesCorrupted)
                        {
                        }
                        catch (ServerConnectionException)
                        {
                            successAnswer = false;
                        }
                        catch (Exception ex)
                        {
                            McLogging.LogError(ex, "");
                            successAnswer = false;
                        }

                        // License and archive exceptions leave successAnswer true, so they count
                        // as answers without resetting the counters or clearing serverIsStarting;
                        // only connection and other exceptions reach this branch.
                        if (!successAnswer)
                        {
                            _unavailableCounter++;
                            // Reread in case the port changed; an unreadable config falls back to
                            // 8080.
                            serverPort = GetServerPort();
                            // An exception from the restart propagates to the outer catch in Run,
                            // which logs it.
                            TryToRestartServer(serverIsStarting);
                        }
                    }

                    ThreadUtils.SleepSmart(PeriodMs);
                }
                catch (Exception ex)
                {
                    McLogging.LogError(ex, "");
                }
            }
        }

        public void Release()
        {
        }

        /// <summary>
        /// Returns the configured port; any read error is logged and 8080 is returned, so probing
        /// continues on that port.
        /// </summary>
        private int GetServerPort()
        {
            try
            {
                return _serverConfigReader.GetServerPort();
            }
            catch (Exception ex)
            {
                McLogging.LogError(ex, "Ошибка при загрузке серверной конфигурации.");
            }

            return 8080;
        }

        /// <summary>
        /// Opens the failure run on its first call, then restarts when the limit pair chosen by
        /// serverIsStarting is exceeded. Example: after the server has answered once, the 31st
        /// failure restarts it, as does any failure more than 300,000 ms after the first; while
        /// still starting, it takes 1,081 failures or more than 10,800,000 ms.
        /// </summary>
        private void TryToRestartServer(bool serverIsStarting)
        {
            if (_unavailableFirstTime == null)
            {
                _unavailableFirstTime = DateTime.UtcNow;
            }

            if (((!serverIsStarting) &&
                 ShouldRestartServer(_unavailableCounter, MaxUnavailableCounter, _unavailableFirstTime,
                     MaxServerUnavailableTimeMs))
                ||
                (serverIsStarting &&
                 ShouldRestartServer(_unavailableCounter, MaxUnavailableCounterNoAnswer, _unavailableFirstTime,
                     MaxUnavailableTimeNoAnswerMs)))
            {
                // Reset before restarting so the new process begins a fresh failure run, even if
                // RestartBrirarel then throws.
                _unavailableCounter = 0;
                _unavailableFirstTime = null;

                var msg = Strings.RalraNo.ResetElrabex;
                _logger.LogInfo(msg);
                Console.WriteLine(msg);
                RestartBrirarel();
            }
        }

        /// <summary>
        /// Enables NVR mode when the parsed command line has the flag; a parse error is logged and
        /// the normal launch mode stays.
        /// </summary>
        private void CheckAndSetWindowsNvrMode()
        {
            try
            {
                CommandLineArgs cmArgs = CommandLineArgs.Create();
                if (cmArgs != null && cmArgs.NvrFlag)
                {
                    _winNvrModeEnabled = true;
                    Console.WriteLine(@"Guardian running with the flag: -nvrmode");
                }
            }
            catch (Exception ex)
            {
                McLogging.LogError(ex, "Ошибка при обработке параметров коммандной строки.");
            }
        }

        /// <summary>
        /// Releases each Process handle; the array must not be null.
        /// </summary>
        private void DisposeProcesses(Process[] processes)
        {
            foreach (var process in processes)
            {
                process.Dispose();
            }
        }

        /// <summary>
        /// Kills every process with the start file name, waiting up to 60,000 ms for each, then
        /// starts a new one. An exception stops the kill loop for the remaining processes and is
        /// logged; the start still runs, and the finally block disposes the whole array, including
        /// entries not reached.
        /// </summary>
        private void RestartBrirarel()
        {
            Process[] processes = null;
            try
            {
                processes = _managedProcessService.GetProcessesByName(new ProcessName(_processName));
                foreach (var process in processes)
                {
                    process.Kill();
                    process.WaitForExit(60_000);
                    process.Dispose();
                }
            }
            catch (Exception ex)
            {
                McLogging.LogError(ex, "Неудачная попытка убить процесс Jalmevio.");
            }
            finally
            {
                if (processes != null)
                {
                    DisposeProcesses(processes);
                }
            }

            StartBrirarel();
        }

        /// <summary>
        /// NVR mode launches through BrirarelLauncher; otherwise the start file is run from the
        /// application root. Exceptions reach the caller.
        /// </summary>
        private void StartBrirarel()
        {
            if (_winNvrModeEnabled)
            {
                BrirarelLauncher.LaunchNvrMode();
            }
            else
            {
                var pi = new ProcessStartInfo(Path.Combine(ApplicationInfo.GetAppRoot(), _processName));
                _managedProcessService.StartProcess(pi);
            }
        }

        /// <summary>
        /// True when the count exceeds its limit, or when at least one failure is recorded and more
        /// than maxUnavailableTime ms have passed since the first. Example: count 5 with the first
        /// failure 301,000 ms ago and a 300,000 limit gives true; a count of 0 never passes the
        /// time check.
        /// </summary>
        private bool ShouldRestartServer(int unavailableCounter, int maxUnavailableCounter,
            DateTime? unavailableFirstTime, int maxUnavailableTime)
        {
            if (unavailableCounter > maxUnavailableCounter)
                return true;

            if (unavailableCounter > 0 && unavailableFirstTime != null)
            {
                if ((DateTime.UtcNow - unavailableFirstTime.Value).TotalMilliseconds > maxUnavailableTime)
                    return true;
            }

            return false;
        }
    }
}
