using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Gardalor
{
    /// <summary>
    /// Runs a WPF program (the standalone server) through the hosting framework: its modules register and the program
    /// is constructed and set going on the UI thread (Start); the run ends when the program's terminator is told to
    /// end it (the terminator's before-release hook runs, the program is released), then the exit callback runs and
    /// the WPF application shuts down with the exit code.
    /// </summary>
    public class AppContainer
    {
        private readonly ServiceRun _run;
        private Action<int> _onExit;
        private int _isEnded;

        private AppContainer(ServiceRun run)
        {
            _run = run;
        }

        public static AppContainer BuildContainer<TModule>(IChannelEvents application, CommandLineOptions options)
            where TModule : RegistrationModule, new()
        {
            return new AppContainer(CameraServiceFactory.RunService<TModule>(application, options));
        }

        public void Start()
        {
            _run.Start();
            ThreadPool.RegisterWaitForSingleObject(_run.Terminator.Handle, (state, timedOut) => End(), null, -1, true);
        }

        /// <summary>Sets what runs with the exit code once the program is released.</summary>
        public void Initialize(Action<int> onExit)
        {
            _onExit = onExit;
        }

        /// <summary>Ends the run (a later call changes nothing) and releases the program.</summary>
        public void Release(int exitCode, string reason)
        {
            _run.Terminator.Terminate(exitCode, reason);
            End();
        }

        private void End()
        {
            if (Interlocked.Exchange(ref _isEnded, 1) != 0)
                return;
            var exitCode = _run.Terminator.ExitCode;
            _run.Stop();
            _onExit?.Invoke(exitCode);
            var dispatcher = GetMainDispatcher();
            if (dispatcher != null)
                dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown(exitCode)));
        }

        public static ExecRunner GetPlatformServices()
        {
            return Factory.GetExecRunner();
        }

        /// <summary>The WPF application's dispatcher (its UI thread); null outside a WPF application.</summary>
        public static Dispatcher GetMainDispatcher()
        {
            return Application.Current == null ? null : Application.Current.Dispatcher;
        }
    }
}

namespace Gardalor
{
    /// <summary>A command given to the running program: its name (e.g. "-run_client") and its arguments.</summary>
    public class Command
    {
        public Command(string name, params string[] arguments)
        {
            Name = name;
            Arguments = arguments ?? new string[0];
        }

        public string Name { get; private set; }

        public string[] Arguments { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Carries out the commands given to the running program.</summary>
    public interface ICommandExecuctor
    {
        void ExcecuteCommand(Command command);
    }

    public class UnknownCommandException : Exception
    {
        public UnknownCommandException(Command command)
            : base("Unknown command: " + command)
        {
        }
    }

}

namespace Gardalor.RuntimeCommands
{
    /// <summary>
    /// Hands a command given to the running program to its executors, in the order they registered, until one takes
    /// it (one that does not know it throws UnknownCommandException); a command no executor takes throws.
    /// </summary>
    public static class RuntimeCommandDispatcher
    {
        private static readonly List<ICommandExecuctor> Executors = new List<ICommandExecuctor>();

        public static void RegisterExecutor(ICommandExecuctor executor)
        {
            lock (Executors)
                Executors.Add(executor);
        }

        public static void Dispatch(Command command)
        {
            ICommandExecuctor[] executors;
            lock (Executors)
                executors = Executors.ToArray();
            foreach (var executor in executors)
            {
                try
                {
                    executor.ExcecuteCommand(command);
                    return;
                }
                catch (UnknownCommandException)
                {
                }
            }
            throw new UnknownCommandException(command);
        }
    }
}
