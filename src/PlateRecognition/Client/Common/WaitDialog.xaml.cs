/*
 * Runs one action on a background thread while this window is shown. The thread starts the first
 * time the window becomes visible, and the window closes on the UI dispatcher when the action ends
 * or fails. Initialize must be called before the window is shown, because the visibility handler
 * starts the thread that Initialize creates.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using PlateRecognition.Common;

namespace PlateRecognition.Client.Common
{
    /// <summary> Ожидание выполнения функции в отдельном потоке </summary>
    public partial class WaitDialog : Window
    {
        // Исполняемое в потоке задание
        private Action _toDoAct;
        private Thread _backgroundThread;

        private bool _runThreadOnce = true;

        /// <summary> Конструктор класса </summary>
        /// <param name="isVisible"> Отображать форму </param>
        public WaitDialog(bool isVisible = true)
        {
            InitializeComponent();

            if (!isVisible)
            {
                // Zero opacity hides the window while keeping it shown, so the work still starts.
                Opacity = 0;
            }
        }

        /// <summary> Инициализация </summary>
        public void Initialize(Action toDo)
        {
            if (toDo == null)
                throw new ArgumentNullException("toDo");

            _toDoAct = toDo;
            _backgroundThread = new Thread(WorkFunc)
            {
                IsBackground = true,
                Priority = Gardalor.SDKCommon.DefaultPluginThreadPriority
            };
        }

        private void WorkFunc()
        {
            try
            {
                _toDoAct?.Invoke();
            }
            catch (ThreadAbortException)
            {
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "Не обработанное исключение в теле рабочей функции WaitDilog");
            }

            // Close must run on the UI thread, so it is queued there after every outcome;
            // unexpected exceptions are logged first.
            Application.Current.Dispatcher.BeginInvoke(new Action(Close), Gardalor.SDKCommon.DefaultPluginDispatcherPriority);
        }

        private void WindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility == Visibility.Visible && _runThreadOnce == true)
            {
                _backgroundThread.Start();
                // The flag keeps a second showing from starting the same thread again.
                _runThreadOnce = false;
            }
        }
    }
}
