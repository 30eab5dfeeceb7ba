using System;
using System.Threading;
using System.Windows;

namespace VelriLor
{
    /// <summary>
    /// Common service values and functions of the decoder process.
    /// </summary>
    internal static class GardalorCommon
    {
        /// <summary>
        /// Стэк тредов (100 КБ)
        /// </summary>
        public static int ThreadStackSize = 100 * 1024;

        /// <summary>
        /// Выполнить действие в графическом потоке (асинхронно)
        /// </summary>
        public static void BeginInvokeIfRequired(Action action)
        {
            if (Application.Current == null || Thread.CurrentThread == Application.Current.Dispatcher.Thread)
            {
                action();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(action);
            }
        }
    }
}
