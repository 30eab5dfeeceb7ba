using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Gardalor.GUI
{
    /// <summary>A program's main window that hosts one view (AttachContent) as its content.</summary>
    public class DxHostWindow : Window
    {
        public void AttachContent(object content)
        {
            Content = content;
        }
    }

    /// <summary>A window the program's update can close (the standalone's status window).</summary>
    public interface IAppUpdateableWindow
    {
    }

    /// <summary>A window whose texts follow the interface language.</summary>
    public interface IWindowLanguageChanger
    {
    }

    /// <summary>The program's dialogs' window: a plain window of the program's style.</summary>
    public class McStyledWindow : Window
    {
        private string _firstHeader;

        public McStyledWindow()
        {
            // Back (Backspace, Alt+Left, the mouse's back button) leaves the second header's page.
            CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.NavigationCommands.BrowseBack, (sender, args) => GoBack()));
            BackCommand = new global::GUISDK.Controls.RelayCommand(o => GoBack());
        }

        /// <summary>Goes back as the window's back keys do (111's database leaves its group editor so).</summary>
        public System.Windows.Input.ICommand BackCommand { get; }

        private void GoBack()
        {
            if (_firstHeader == null)
                return;
            HideBackButton();
            Back?.Invoke();
        }

        /// <summary>Leaves the second header's page without raising Back (its page ended by itself).</summary>
        public void HideBackButton()
        {
            if (_firstHeader == null)
                return;
            Title = _firstHeader;
            _firstHeader = null;
        }

        /// <summary>Raised when the user goes back from the page the second header names (091's, 111's catalogues).</summary>
        public event Action Back;

        /// <summary>Shows a page of the window under a second header beside its title, left by Back.</summary>
        public void ShowBackButtonWithSecondHeader(string secondHeader)
        {
            if (_firstHeader == null)
                _firstHeader = Title;
            Title = _firstHeader + " - " + secondHeader;
        }
    }

    /// <summary>The demo edition's feedback form shown when it closes.</summary>
    public class DemoQuestionary : UserControl
    {
    }

    /// <summary>The UI thread's calls and the program's message boxes.</summary>
    public static class GUIcommon
    {
        /// <summary>Runs the action on the UI thread, waiting for it (at once when called there or with no UI).</summary>
        public static void InvokeIfRequired(Action action)
        {
            var dispatcher = AppContainer.GetMainDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>Runs the action on the UI thread without waiting (at once when called there or with no UI).</summary>
        public static void BeginInvokeIfRequired(Action action)
        {
            var dispatcher = AppContainer.GetMainDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }

        public static bool ConfirmDlg(Window owner, string text)
        {
            return (owner != null ? MessageBox.Show(owner, text, string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question)
                : MessageBox.Show(text, string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question)) == MessageBoxResult.Yes;
        }

        public static void ShowInfo(Window owner, string format, params object[] args)
        {
            global::GUISDK.Controls.McMessageBox.ShowInfo(owner, args.Length == 0 ? format : string.Format(format, args));
        }

        /// <summary>The application's active window; null when none is active.</summary>
        public static Window FindActiveWindow()
        {
            return Application.Current == null ? null : Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        }

        /// <summary>A message to the user, over the window of the element given (none: the program's).</summary>
        public static void ShowInfo(DependencyObject owner, string text)
        {
            InvokeIfRequired(() =>
            {
                var window = owner == null ? null : owner as Window ?? FindAncestor<Window>(owner);
                if (window != null)
                    MessageBox.Show(window, text, window.Title);
                else
                    MessageBox.Show(text);
            });
        }

        /// <summary>The nearest element of the type above the element (its visual, else its logical parents); null when none.</summary>
        public static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            var current = element;
            while (current != null)
            {
                var parent = current is Visual ? VisualTreeHelper.GetParent(current) : null;
                current = parent ?? LogicalTreeHelper.GetParent(current);
                if (current is T)
                    return (T)current;
            }
            return null;
        }

        /// <summary>An error of a screen: logged, and its message shown to the user.</summary>
        public static void Catch(Exception exception, string message)
        {
            ErrorLogger.LogException(exception, message);
            ShowInfo(null, exception.Message);
        }
    }

    /// <summary>Moves a native window (user32).</summary>
    public static class SetWindowPosJob
    {
        private const uint SwpNoSize = 0x0001, SwpNoMove = 0x0002, SwpNoZOrder = 0x0004, SwpHideWindow = 0x0080;

        public static void HideWindow(IntPtr hWnd)
        {
            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, SwpNoSize | SwpNoMove | SwpNoZOrder | SwpHideWindow);
        }

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    }

    /// <summary>The reports' spreadsheets, written to a temporary folder to be opened.</summary>
    public static class ExcelHelper
    {
        public static string TmpDir
        {
            get { return Path.Combine(Path.GetTempPath(), "BrirarelReports"); }
        }

        public static void ClearTmpDir()
        {
            try
            {
                if (Directory.Exists(TmpDir))
                    Directory.Delete(TmpDir, true);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "Reports' temporary folder not cleared");
            }
        }
    }
}
