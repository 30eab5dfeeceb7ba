using System.Windows;
using System.Windows.Media;

namespace GUISDK.Helpers
{
    public static class AncestorHelper
    {
        /// <summary>The nearest element of the type above the given one in the visual tree (the logical one past its top); null when none is.</summary>
        public static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            while (element != null)
            {
                var found = element as T;
                if (found != null)
                    return found;
                element = (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
            }
            return null;
        }

        /// <summary>The first element of the type below the given one in the visual tree (breadth first); null when none is.</summary>
        public static T GetChildOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var queue = new System.Collections.Generic.Queue<DependencyObject>();
            if (element != null)
                queue.Enqueue(element);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is T found)
                        return found;
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>The nearest element of the type above the given one in the visual tree, not the element itself; null when none is (the element is in no tree).</summary>
        public static T FindVisualParent<T>(DependencyObject element) where T : DependencyObject
        {
            var parent = element != null ? VisualTreeHelper.GetParent(element) : null;
            while (parent != null && !(parent is T))
                parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }

        /// <summary>The application's active window (its main window when none is active); null outside an application.</summary>
        public static Window FindActiveWindow()
        {
            var application = Application.Current;
            if (application == null)
                return null;
            return System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<Window>(application.Windows), w => w.IsActive) ?? application.MainWindow;
        }
    }
}
