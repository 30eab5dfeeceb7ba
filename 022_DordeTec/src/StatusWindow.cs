using System.Windows;
using System.Windows.Controls;
using Gardalor;
using Gardalor.Config;
using Gardalor.Server;
using Strings = Localization.Strings;

namespace DordeTec
{
    /// <summary>
    /// The standalone server's status: the server's state and its info (IStandaloneInfo), shown anew on each change
    /// the updater reports.
    /// </summary>
    public class StatusWindow : UserControl
    {
        private readonly TextBlock _state = new TextBlock { FontWeight = FontWeights.Bold };
        private readonly TextBlock _info = new TextBlock();

        public StatusWindow(NvrHelper nvrHelper, StandaloneInfoUpdater standaloneInfoUpdater, IChannelsConfigReader channelsConfigReader,
            IServerSelfDiagnostics serverSelfDiagnostics)
        {
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = Strings.DordeTec.StatusWindow.AboutServer });
            panel.Children.Add(_state);
            panel.Children.Add(_info);
            Content = panel;
            Show(standaloneInfoUpdater.GetStandaloneInfo());
            standaloneInfoUpdater.StandaloneInfoChanged += Show;
        }

        private void Show(IStandaloneInfo info)
        {
            _state.Text = info.ServerStateString;
            _info.Text = info.GetStandaloneInfoString();
        }
    }

    /// <summary>The demo edition's information: a purchase link and an OK button (InfoVm).</summary>
    public class Info : UserControl
    {
        public Info()
        {
            var link = new Button();
            link.SetBinding(ContentProperty, "HyperlinkText");
            link.SetBinding(Button.CommandProperty, "PushHyperlinkCommand");
            var ok = new Button { Content = "OK" };
            ok.SetBinding(Button.CommandProperty, "OkButtonClickCommand");
            ok.CommandParameter = ok;
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(link);
            panel.Children.Add(ok);
            Content = panel;
        }
    }

    /// <summary>The demo edition's slides (the source has none): closed through its view model.</summary>
    public class SlideViewModel
    {
        public event System.Action Closed;

        public void Close()
        {
            Closed?.Invoke();
        }
    }

    public class SlideView : Window
    {
    }
}

namespace Gardalor.Server
{
    using Gardalor.GUI;

    public static class ServerProblemsCommon
    {
        /// <summary>Tells the user of a server problem (its localized description) in a message box.</summary>
        public static void ShowServerProblemMessage(ServerProblems problem)
        {
            GUIcommon.InvokeIfRequired(() => GUIcommon.ShowInfo(null, EnumDescriptionProvider.GetLocalizedDescription(problem)));
        }
    }
}
