/*
 * Finds the WPF window that should own dialogs, either the one containing a given element or,
 * without an element, the active application window, and wraps it for WinForms APIs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using GUISDK.Helpers;

namespace LogPackUtil
{
    public class ParentWindowResolver
    {
        private readonly DependencyObject _dependencyObject;

        public ParentWindowResolver(DependencyObject dependencyObject = null)
        {
            _dependencyObject = dependencyObject;
        }

        public Window ResolveParentWindow()
        {
            // SingleOrDefault gives null when no window is active and throws if more than one
            // reports active.
            if (_dependencyObject != null)
            {
                return AncestorHelper.FindAncestor<Window>(_dependencyObject);
            }

            return System.Windows.Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
        }

        public IWin32Window ResolveParentWin32Window()
        {
            return new WindowWrapper(ResolveParentWindow());
        }
    }

    class WindowWrapper : IWin32Window
    {
        public IntPtr Handle { get; }

        public WindowWrapper(Window window)
        {
            // A null window gives a zero handle; the handle is also zero for a window not yet
            // shown.
            Handle = window == null ? IntPtr.Zero : new System.Windows.Interop.WindowInteropHelper(window).Handle;
        }
    }
}
