/*
 * Keeps a process's main window caption set to a given title by rewriting it with SetWindowText
 * every five seconds on a timer thread. The timer is created idle and starts only on Start.
 * Dispose stops and releases it, after which Start throws.
 */
namespace DordeTec
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Gardalor;

    internal class ProcessTitleSetter : IDisposable
    {
        private const int RenamePeriodInSeconds = 5;
        private bool _disposed;
        private readonly Process _process;
        private readonly Timer _timer;

        public string Title { get; set; }

        public ProcessTitleSetter(Process process, string title)
        {
            _process = process;
            Title = title;
            // A timer created with only a callback has infinite due time and period, so nothing
            // fires before Start.
            _timer = new Timer(RenameProcessTitle);
        }

        public void Start()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("ProcessTitleSetter", "Не удалось запустить процесс переименования заголовка процесса");    
            }

            _timer.Change(TimeSpan.FromSeconds(RenamePeriodInSeconds), TimeSpan.FromSeconds(RenamePeriodInSeconds));
        }

        public void Dispose()
        {
            _disposed = true;

            Stop();
            _timer.Dispose();
        }

        private void Stop()
        {   
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void RenameProcessTitle(object state)
        {
            try
            {
                // Title is read on every tick, so a new value takes effect at the next tick, and a
                // caption changed elsewhere is overwritten within five seconds.
                SetWindowText(_process.MainWindowHandle, Title);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "Ошибка при изменении заголовка процесса.");
            }
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowText")]
        private static extern int SetWindowText(IntPtr hWnd, string text);
    }
}
