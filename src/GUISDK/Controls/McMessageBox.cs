using System;
using System.Threading;
using System.Windows;

namespace GUISDK.Controls
{
    public enum McMessageBoxButton
    {
        Ok,
        OK = Ok,
        YesNo,
        OkCancel
    }

    public enum MessageBoxType
    {
        Warning,
        Information,
        Question,
        Error
    }

    /// <summary>The client's message box, over the owner window.</summary>
    public static class McMessageBox
    {
        public static MessageBoxResult Show(Window owner, string text, string caption, McMessageBoxButton button, MessageBoxType type)
        {
            var buttons = button == McMessageBoxButton.YesNo ? MessageBoxButton.YesNo : button == McMessageBoxButton.OkCancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
            var image = type == MessageBoxType.Question ? MessageBoxImage.Question : type == MessageBoxType.Error ? MessageBoxImage.Error : type == MessageBoxType.Information ? MessageBoxImage.Information : MessageBoxImage.Warning;
            return owner != null
                ? MessageBox.Show(owner, text, caption, buttons, image)
                : MessageBox.Show(text, caption, buttons, image);
        }

        public static MessageBoxResult ShowInfo(Window owner, string text)
        {
            return owner != null
                ? MessageBox.Show(owner, text, string.Empty, MessageBoxButton.OK, MessageBoxImage.Information)
                : MessageBox.Show(text, string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>The message over the window that holds the element.</summary>
        public static MessageBoxResult ShowInfo(DependencyObject ownerElement, string text)
        {
            return ShowInfo(Window.GetWindow(ownerElement), text);
        }

        /// <summary>A yes/no question over the owner window; true for yes.</summary>
        public static bool ConfirmDlg(Window owner, string text)
        {
            return Gardalor.GUI.GUIcommon.ConfirmDlg(owner, text);
        }
    }

    public enum WaitDialogStyle
    {
        Standard,
    }

    /// <summary>
    /// Runs a job on a worker thread while a modal window over the owner says what is being waited for (Run); the window
    /// closes when the job ends. The job's result (or the exception it threw, rethrown by Run) is kept.
    /// </summary>
    public class WaitDialog : IDisposable
    {
        private readonly Window _window;
        private readonly Func<object, object> _job;
        private Exception _error;

        public WaitDialog(Window owner, string text, Func<object, object> job)
        {
            _job = job;
            _window = new Window
            {
                Owner = owner,
                Content = text,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow
            };
        }

        /// <summary>The monitoring client's form: the owner is the window that holds the visual given.</summary>
        public WaitDialog(System.Windows.Media.Visual owner, string text, Func<WaitDialog, object> job, bool canCancel, WaitDialogStyle style)
            : this(owner as Window ?? (owner != null ? Window.GetWindow(owner) : null), text, dialog => job((WaitDialog)dialog))
        {
        }

        public object Result { get; private set; }

        public void Run()
        {
            var worker = new Thread(() =>
            {
                try
                {
                    Result = _job(this);
                }
                catch (Exception ex)
                {
                    _error = ex;
                }
                finally
                {
                    _window.Dispatcher.BeginInvoke(new Action(_window.Close));
                }
            }) { IsBackground = true };
            _window.Loaded += (sender, args) => worker.Start();
            _window.ShowDialog();
            if (_error != null)
                throw _error;
        }

        public void Dispose()
        {
            if (_window.IsVisible)
                _window.Close();
        }
    }
}
