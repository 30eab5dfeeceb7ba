// Stand-in for the Topshelf service host (not served here): it runs the one configured service in the console,
// constructs it, starts it and stops it on Ctrl+C or when the process ends; installing as a Windows service
// (account, start mode, recovery, names) is only noted.
using System;
using System.Threading;

namespace Topshelf
{
    public class HostSettings
    {
        public string ServiceName { get; internal set; }
    }

    public class ServiceConfigurator<T> where T : class
    {
        internal Func<HostSettings, T> Factory;
        internal Action<T> Started;
        internal Action<T> Stopped;

        public void ConstructUsing(Func<HostSettings, T> factory)
        {
            Factory = factory;
        }

        public void WhenStarted(Action<T> start)
        {
            Started = start;
        }

        public void WhenStopped(Action<T> stop)
        {
            Stopped = stop;
        }
    }

    public class ServiceRecoveryConfigurator
    {
        public void RestartService(int delayInMinutes)
        {
        }

        public void SetResetPeriod(int days)
        {
        }
    }

    public class HostConfigurator
    {
        internal readonly HostSettings Settings = new HostSettings();
        internal Func<HostSettings, Action> Runner;

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            Runner = settings =>
            {
                T instance = service.Factory(settings);
                service.Started?.Invoke(instance);
                return () => service.Stopped?.Invoke(instance);
            };
        }

        public void RunAsLocalSystem()
        {
        }

        public void StartAutomatically()
        {
        }

        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure)
        {
            configure(new ServiceRecoveryConfigurator());
        }

        public void SetDescription(string description)
        {
        }

        public void SetDisplayName(string name)
        {
        }

        public void SetServiceName(string name)
        {
            Settings.ServiceName = name;
        }
    }

    public static class HostFactory
    {
        /// <summary>Starts the service and keeps it running until Ctrl+C or the end of the process.</summary>
        public static void Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);
            var stopRequested = new ManualResetEvent(false);
            ConsoleCancelEventHandler onCancel = (sender, e) =>
            {
                e.Cancel = true;
                stopRequested.Set();
            };
            Console.CancelKeyPress += onCancel;
            Action stop = host.Runner(host.Settings);
            Console.WriteLine("The service " + host.Settings.ServiceName + " is running; press Ctrl+C to stop.");
            int stopped = 0;
            EventHandler onExit = (sender, e) =>
            {
                if (Interlocked.Exchange(ref stopped, 1) == 0)
                    stop();
            };
            AppDomain.CurrentDomain.ProcessExit += onExit;
            stopRequested.WaitOne();
            Console.CancelKeyPress -= onCancel;
            onExit(null, EventArgs.Empty);
        }
    }
}
