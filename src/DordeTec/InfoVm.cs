/*
 * View model for the demo information window. It exposes a link text and target, one command that
 * opens the target and one that closes the window containing the clicked control.
 */
namespace DordeTec
{
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Input;
    using Gardalor.GUI;
    using GUISDK.Controls;
    using GUISDK.Helpers;

    public class InfoVm : BaseViewModel
    {
        public string HyperlinkUri { get; set; }

        public string HyperlinkText
        {
            get { return NotifyPropertyGet(() => HyperlinkText); }
            set { NotifyPropertySet(() => HyperlinkText, value); }
        }

        public ICommand PushHyperlinkCommand
        {
            get { return NotifyPropertyGet(() => PushHyperlinkCommand); }
            set { NotifyPropertySet(() => PushHyperlinkCommand, value); }
        }

        public ICommand OkButtonClickCommand
        {
            get { return NotifyPropertyGet(() => OkButtonClickCommand); }
            set { NotifyPropertySet(() => OkButtonClickCommand, value); }
        }

        public InfoVm()
        {
            PushHyperlinkCommand = new RelayCommand(OnPushHyperlinkCommand);
            OkButtonClickCommand = new RelayCommand(OnButtonOkClickCommand);
        }
        

        private static void OnButtonOkClickCommand(object sender)
        {
            // The command parameter must be a visual element inside the window; any other
            // parameter, including null, is ignored.
            var vm = sender as DependencyObject;

            if (vm == null)
            {
                return;
            }
           
            var parent = AncestorHelper.FindAncestor<Window>(vm);
            parent.Close();
        }

        public void OnPushHyperlinkCommand(object sender)
        {
            // HyperlinkUri is read at click time and passed unchanged to Process.Start, so the
            // value set when the window was built is used.
            Process.Start(HyperlinkUri);
        }
    }
}
