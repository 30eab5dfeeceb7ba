/*
 * Opens the log viewer as a window owned by the window that contains the resolver's control. The
 * viewer gets its own resolver and message-box service bound to itself, so its dialogs are
 * parented to the viewer rather than to the main window.
 */
using LogPackUtil.Logalizer.GUI;
using LogPackUtil.Logalizer.GUI.ViewModels;

namespace LogPackUtil
{
    internal class LogViewService
    {
        private readonly ParentWindowResolver _parentWindowResolver;

        public LogViewService(ParentWindowResolver parentWindowResolver)
        {
            _parentWindowResolver = parentWindowResolver;
        }

        public void Show()
        {
            var parentWindow = _parentWindowResolver.ResolveParentWindow();
            var logViewerWindow = new LogViewerWindow { Owner = parentWindow };
            var parentWindowResolver = new ParentWindowResolver(logViewerWindow);
            var messageBoxService = new MessageBoxService(parentWindowResolver);
            logViewerWindow.DataContext = new LogViewerWindowVm(parentWindowResolver, messageBoxService);
            logViewerWindow.Show();
        }
    }
}
