/*
 * Runs a caller-supplied action on a background thread while this window is shown, then closes the
 * window once the action returns. Initialize must be called before the window becomes visible,
 * because the visibility handler starts the thread that Initialize creates.
 */
using Gardalor;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

namespace FaceVACSPlugin.GUI
{
    // <summary>
    // Interaction logic for WaitDialog.xaml
    // </summary>
    public class WaitDialog : Window, IComponentConnector
    {
        private Action toDoAct;

        private Thread backgroundThread;

        private bool runThreadOnce = true;
        private bool _contentLoaded;

        public WaitDialog()
        {
            InitializeComponent();
        }

        private void WorkFunc()
        {
            toDoAct.Invoke();

            // The worker thread cannot touch the window directly, so Close is queued onto the
            // application dispatcher without blocking the worker.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Close();
            }), SDKCommon.DefaultPluginDispatcherPriority, null);
        }

        public void Initialize(Action toDo)
        {
            toDoAct = toDo;
            backgroundThread = new Thread(WorkFunc);
            // A background thread does not keep the process alive at exit.
            backgroundThread.IsBackground = true;
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged fires on both showing and hiding; only becoming visible starts the
            // work.
            if (Visibility == System.Windows.Visibility.Visible)
            {
                if (runThreadOnce == true)
                {
                    // A Thread can be started only once, so the flag keeps a second showing from
                    // calling Start again.
                    backgroundThread.Start();
                    runThreadOnce = false;
                }
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
                return;
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/FaceVACSPlugin;component/gui/waitdialog.xaml", UriKind.Relative);
            Application.LoadComponent((object)this, resourceLocator);
        }

        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
                ((WaitDialog)target).IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.Window_IsVisibleChanged);
            else
                this._contentLoaded = true;
        }
    }
}
