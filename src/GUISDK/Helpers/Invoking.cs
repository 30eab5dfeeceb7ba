using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Gardalor;

namespace GUISDK.Helpers
{
    /// <summary>Runs a visualizer's drawing on the application's dispatcher thread.</summary>
    public static class Invoking
    {
        /// <summary>Runs the action at once on the dispatcher's thread or outside an application, else waits for it there.</summary>
        public static void InvokeIfRequired(Action action)
        {
            var application = Application.Current;
            if (application == null || application.Dispatcher.CheckAccess())
                action();
            else
                application.Dispatcher.Invoke(action, SDKCommon.DefaultPluginDispatcherPriority);
        }

        /// <summary>Runs the action at once on the dispatcher's thread or outside an application, else queues it there.</summary>
        public static void BeginInvokeIfRequired(Action action)
        {
            var application = Application.Current;
            if (application == null || application.Dispatcher.CheckAccess())
                action();
            else
                application.Dispatcher.BeginInvoke(action, SDKCommon.DefaultPluginDispatcherPriority);
        }
    }

    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
