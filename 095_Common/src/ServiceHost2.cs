/*
 * Hosts the application as a Windows service or as a console program and handles service
 * installation from the command line. Launch parses the process arguments first. Quick switches
 * such as -sinstall do their work during parsing, and Launch then returns. Install and uninstall
 * switches run an AssemblyInstaller on the calling thread. Otherwise a daemon thread either waits
 * for a key or a stop signal in console mode, or hands control to ServiceBase.Run. Lifecycle
 * points are reported through four handler lists (starting, stopped, installing, preparing), which
 * are filled by the Add and Remove methods and fired by the Raise methods.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

/// <summary>
/// Класс для обработки различных состояний запуска приложения и
/// управления жизненным циклом приложения.
/// </summary>
public class ServiceHost2 : ServiceBase, IServiceController
{
    /// <summary>
    /// The entry assembly, so installation runs the installer classes of the executable that
    /// launched the process.
    /// </summary>
    private readonly System.Reflection.Assembly _assembly;
    private readonly DaemonSettings _worker;
    /// <summary>
    /// These four flags are set only by ProcessCmdLineArgs, so Launch must parse before it reads
    /// them.
    /// </summary>
    private bool _consoleMode;
    private bool _install;
    private bool _isHelpCommandLine;
    private bool _uninstall;
    /// <summary>
    /// Stays null unless Launch took the normal path; Shutdown uses that to tell that nothing is
    /// running.
    /// </summary>
    private Thread _workerThread;

    /// <summary>
    /// Poll interval in milliseconds for the console wait loop, so a key press or a stop signal is
    /// noticed within about half a second.
    /// </summary>
    private const int PerfCounterRefreshDelay = 500;

    private System.ComponentModel.IContainer _components;

    /// <summary>
    /// Manual-reset, so once set it stays signalled; Launch resets it before starting a new daemon
    /// thread so that an earlier stop does not end the new run at once.
    /// </summary>
    private readonly ManualResetEvent _stopWorkerEvent = new ManualResetEvent(false);

    private EventHandler startingHandler;
    private EventHandler stoppedHandler;
    private EventHandler installingHandler;
    private EventHandler preparingHandler;

    /// <summary>
    /// Инициализация экземпляра класса <see cref="ServiceHost2"/>.
    /// </summary>
    public ServiceHost2(DaemonSettings s)
    {
        _worker = s;
        _assembly = System.Reflection.Assembly.GetEntryAssembly();
        InitializeComponent();
        // ServiceBase needs the name before Run registers the service with the service control
        // manager.
        ServiceName = s.ServiceName;
    }

    public void Launch()
    {
        // Index 0 is the executable path, which is why parsing starts at index 1.
        var args = Environment.GetCommandLineArgs();
        ProcessCmdLineArgs(args);

        // Set when a quick command already ran during parsing, so nothing more should start.
        if (_isHelpCommandLine)
        {
            return;
        }

        // если идет запуск с консольными ключами
        if (_install || _uninstall)
        {
            // Install and uninstall runs block the calling thread. If both install and
            // uninstall switches are given, uninstall wins, because only _uninstall is passed on.
            this._Run(_uninstall, args);
        }
        // если обычный запуск, из-под других учетных записей
        else
        {
            _stopWorkerEvent.Reset();
            // Binds the parameterless _Run overload, which matches ThreadStart.
            _workerThread = new Thread(_Run) {Name = "Daemon Thread"};
            _workerThread.Start();
        }
    }

    public void Shutdown()
    {
        if (_workerThread == null)
        {
            return;
        }

        // Returns when called from the daemon thread itself, for example from a stopped handler,
        // because joining its own thread would block forever.
        if (Thread.CurrentThread == _workerThread)
        {
            return;
        }

        if (_consoleMode)
        {
            // Setting the event breaks the console wait loop; the worker then raises Stopped and
            // exits, and Join waits for that.
            _stopWorkerEvent.Set();
            _workerThread.Join();
        }
        else
        {
            // In service mode only the stopped handlers are run, on the caller's thread.
            RaiseStopped();
        }
    }

    private void _Run()
    {
        try
        {
            if (_consoleMode)
            {
                Console.WriteLine(@"Старт...");
                RaiseStarting();
                Console.WriteLine(@"Приложение запущено. Нажмите любую клавишу для останова...");
                while (!Console.KeyAvailable)
                {
                    if (_stopWorkerEvent.WaitOne(PerfCounterRefreshDelay))
                    {
                        break;
                    }
                }
                Console.WriteLine(@"Система остановлена.");
            }
            else
            {
                // Blocks until the service stops; the service control manager calls OnStart, which
                // raises Starting.
                Run(this);
            }
            // Reached in both modes once the run ends, so stopped handlers run after the console
            // loop or the service finishes.
            RaiseStopped();
        }

        catch (Exception ex)
        {
            AppLog.Error(ex, "Произошла ошибка в потоке демона");
            // Any failure in the daemon thread logs the error and ends the whole process with exit
            // code 1.
            ProcessExit.Exit(1);
        }
    }

    /// <summary>
    /// Метод для обработки аргументов командной строки.
    /// </summary>
    private void ProcessCmdLineArgs(string[] args)
    {
        // Unknown arguments are ignored. Quick commands run as soon as they are met, so they only
        // see settings from a -name switch placed earlier on the line. For example, with "-name A
        // -sinstall", the settings for A are applied before installation.
        for (var i = 1; i < args.Length; i++)
        {
            switch (args[i])
            {
                // быстрые команды установки-удаления службы. удобны в планировщике заданий
                case "-sinstall":
                    _isHelpCommandLine = true;
                    _InstallWithParams();
                    break;

                case "-suninstall":
                    _isHelpCommandLine = true;
                    _UninstallWithParams();
                    break;

                case "-suninstallfirst":
                    _isHelpCommandLine = true;
                    _UninstallThenInstallWithParams();
                    break;

                // транзакционная установка/откат через AssemblyInstaller
                case "-scommit":
                    _isHelpCommandLine = true;
                    RunCommit();
                    break;

                case "-srollback":
                    _isHelpCommandLine = true;
                    RunRollback();
                    break;

                case "-name":
                    // A trailing -name with no value is skipped.
                    if(i >= args.Length - 1)
                    {
                        continue;
                    }

                    // Consumes the next argument as the name, so for "-name Foo -c" the value is
                    // "Foo" and parsing resumes at "-c".
                    i++;
                    var serviceName = args[i].Trim();

                    // настраиваем свойства службы на основе командной строки
                    _worker.MyConfigEngine(serviceName);
                    _worker.MyDataFacilities(serviceName);
                    _worker.MyServerErrorHandle(serviceName);
                    break;

                // установка службы
                case "-i":
                case "-install":
                case "/install":
                    _install = true;
                    break;

                // удаление службы
                case "-u":
                case "-uninstall":
                case "/uninstall":
                    _uninstall = true;
                    break;

                case "-console":
                case "/console":
                case "-c":
                    _consoleMode = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Методы установки-удаления-установки 
    /// </summary>
    private void _Run(bool uninstall, string[] commandLine)
    {
        // The full command line, executable path included, is passed to AssemblyInstaller, which
        // reads installer options from it.
        Console.WriteLine(uninstall ? @"Деинсталляция..." : @"Инсталляция...");

        using (var installer = new System.Configuration.Install.AssemblyInstaller(_assembly, commandLine))
        {
            // The same state dictionary carries Install's results into Commit or Rollback.
            System.Collections.IDictionary savedState = new System.Collections.Hashtable();
            installer.UseNewContext = true;
            try
            {
                if (uninstall)
                {
                    RaisePreparing();
                    installer.Uninstall(savedState);

                }
                else
                {
                    RaisePreparing();
                    installer.Install(savedState);
                    installer.Commit(savedState);
                }
            }
            catch (Exception e)
            {
                AppLog.Error(e, "Service install error.");
                // Rollback runs with whatever state was gathered before the failure, and the
                // rethrow sends the exception out of Launch to its caller.
                installer.Rollback(savedState);
                throw;
            }
        }
    }

    private void UninstallService()
    {
        RaisePreparing();
        Process proc;

        using (proc = new Process())
        {
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            proc.StartInfo.FileName = "sc.exe";
            // Deletes the service first and allows up to five minutes for sc.exe; output is logged
            // only when it exited with a nonzero code.
            proc.StartInfo.Arguments = "delete " + QuoteArgument(_worker.ServiceName);
            proc.Start();
            proc.WaitForExit(300000);
            if (proc.HasExited && proc.ExitCode != 0)
            {
                AppLog.Warn("result of service deleting: " + proc.StandardOutput.ReadToEnd());
            }
        }

        // Up to five stop attempts of 30 seconds each, so at most about two and a half minutes;
        // the first attempt with exit code 0 ends the loop.
        for (var i = 0; i < 5; ++i)
        {
            using (proc = new Process())
            {
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.StartInfo.FileName = "sc.exe";
                proc.StartInfo.Arguments = "stop " + QuoteArgument(_worker.ServiceName);
                proc.Start();
                proc.WaitForExit(30000);

                if (proc.HasExited && proc.ExitCode == 0)
                {
                    break;
                }
                AppLog.Warn("result of service stopping: " + proc.StandardOutput.ReadToEnd());
            }
        }

        // Runs after the delete and stop attempts regardless of their results.
        KillAllMacroscopProcessesExceptThisOne();
    }

    private static string QuoteArgument(string value)
    {
        // Removes embedded quotes and wraps the result in quotes, so the name My "Svc" becomes "My
        // Svc" and null becomes an empty quoted string.
        return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
    }

    private static void KillAllMacroscopProcessesExceptThisOne()
    {
        var currentId = Process.GetCurrentProcess().Id;
        // Lazy query, evaluated by the foreach; the current process id is excluded so the caller
        // survives.
        var processes =
            Process.GetProcesses()
                   .Where(
                       x => string.Equals(
                           x.ProcessName,
                           AppConstants.GalsaVelExeFileName,
                           StringComparison.InvariantCultureIgnoreCase)
                       && x.Id != currentId);
        foreach (var process in processes)
        {
            // Each failure is logged and the loop moves on to the next process; every process
            // object is disposed in finally.
            try
            {
                process.Kill();
                process.WaitForExit(60000);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex, "can't kill GalsaVel service process");
            }
            finally
            {
                process.Dispose();
            }
        }
    }

    private void _InstallWithParams()
    {
        RaisePreparing();
        // Preparing is raised before Installing. Only Install runs here, without Commit, and on
        // failure the service is removed with sc.exe before the exception propagates.
        RaiseInstalling();
        using (var installer = new System.Configuration.Install.AssemblyInstaller(_assembly, null))
        {
            System.Collections.IDictionary savedState = new System.Collections.Hashtable();
            installer.UseNewContext = true;
            try
            {
                installer.Install(savedState);
            }
            catch (Exception)
            {
                UninstallService();
                throw;
            }
        }
    }

    private void RunCommit()
    {
        using (var installer = new System.Configuration.Install.AssemblyInstaller(_assembly, null))
        {
            // Starts from an empty state dictionary, so no state from an earlier Install in
            // another run is passed to Commit.
            System.Collections.IDictionary savedState = new System.Collections.Hashtable();
            installer.UseNewContext = true;
            try
            {
                installer.Commit(savedState);
            }
            catch (Exception)
            {
                UninstallService();
                throw;
            }
        }
    }

    private void RunRollback()
    {
        using (var installer = new System.Configuration.Install.AssemblyInstaller(_assembly, null))
        {
            // Like RunCommit, the rollback gets a fresh empty state, and a failure removes the
            // service before rethrowing.
            System.Collections.IDictionary savedState = new System.Collections.Hashtable();
            installer.UseNewContext = true;
            try
            {
                installer.Rollback(savedState);
            }
            catch (Exception)
            {
                UninstallService();
                throw;
            }
        }
    }

    private void _UninstallWithParams()
    {
        RaisePreparing();
        using (var installer = new System.Configuration.Install.AssemblyInstaller(_assembly, null))
        {
            System.Collections.IDictionary savedState = new System.Collections.Hashtable();
            installer.UseNewContext = true;
            try
            {
                installer.Uninstall(savedState);
            }
            catch (Exception)
            {
                // молча не нашел софтину
            }
        }
        // Runs even when the installer failed, so the sc.exe delete and stop and the process
        // cleanup always happen.
        UninstallService();
    }

    private void _UninstallThenInstallWithParams()
    {
        UninstallService();
    }

    protected override void OnStart(string[] args)
    {
        // Called by the service control manager inside Run; the start arguments are ignored.
        RaiseStarting();
    }

    public void AddStarting(EventHandler handler)
    {
        startingHandler += handler;
    }

    public void RemoveStarting(EventHandler handler)
    {
        startingHandler -= handler;
    }

    protected void RaiseStarting()
    {
        // The delegate is copied to a local so that a Remove between the null check and the call
        // cannot leave a null to invoke; the same pattern is used by every Raise method.
        var handler = startingHandler;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    public void AddStopped(EventHandler handler)
    {
        stoppedHandler += handler;
    }

    public void RemoveStopped(EventHandler handler)
    {
        stoppedHandler -= handler;
    }

    /// <summary>
    /// Handlers run on the caller's thread: the daemon thread after a run, or the Shutdown caller
    /// in service mode.
    /// </summary>
    protected void RaiseStopped()
    {
        var handler = stoppedHandler;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    public void AddInstalling(EventHandler handler)
    {
        installingHandler += handler;
    }

    public void RemoveInstalling(EventHandler handler)
    {
        installingHandler -= handler;
    }

    private void RaiseInstalling()
    {
        var handler = installingHandler;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    public void AddPreparing(EventHandler handler)
    {
        preparingHandler += handler;
    }

    public void RemovePreparing(EventHandler handler)
    {
        preparingHandler -= handler;
    }

    private void RaisePreparing()
    {
        var handler = preparingHandler;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    protected override void Dispose(bool disposing)
    {
        // InitializeComponent is empty, so _components stays null and only base disposal runs.
        if (disposing && (_components != null))
        {
            _components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Требуемый метод для поддержки конструктора — не изменяйте 
    /// содержимое этого метода с помощью редактора кода.
    /// </summary>
    private void InitializeComponent()
    {
    }
    #endregion
}
