using Gardalor;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace FaceVACSPlugin.GUI
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public class SettingsWindow : Window, IComponentConnector
    {
        private Gardalor.Analysis.ISettingsHost host;

        private Settings settings;

        internal Slider slMinFaceWidth;
        internal Button bSetupPlateObjMinSize;
        internal Slider slMaxFaceWidth;
        internal Button bSetupPlateObjMaxSize;
        internal Slider slProbability;
        internal FilteredTextBox fbProbabiltiy;
        internal RadioButton rbDedicated;
        internal FilteredTextBox ftbPort;
        internal PasswordBox pbPassword;
        private bool _contentLoaded;
        
        public SettingsWindow()
        {
            InitializeComponent();
        }

        public void SetSettingsHost(Gardalor.Analysis.ISettingsHost host)
        {
            this.host = host;
        }

        private void bSetupPlateObjMinSize_Click(object sender, RoutedEventArgs e)
        {
            var sel = new RegionSelector();
            sel.Value = new Rect(0.5 - settings.ChannelSettings.MinFaceSize / 2,
                0.5 - settings.ChannelSettings.MinFaceSize / 2,
                settings.ChannelSettings.MinFaceSize,
                settings.ChannelSettings.MinFaceSize);

            host.SetFramesHandler((w, h, offset, stride, pixels, bpp) =>
            {
                sel.SetCurrentFrame(pixels, w, h, stride);
            });

            if (true == sel.ShowDialog())
            {
                var r = Math.Min(sel.Value.Width, sel.Value.Height);
                if (r < 0.01)
                    r = 0.01;
                settings.ChannelSettings.MinFaceSize = r;
            }
        }

        private void bSetupPlateObjMaxSize_Click(object sender, RoutedEventArgs e)
        {
            var sel = new RegionSelector();
            sel.Value = new Rect(0.5 - settings.ChannelSettings.MaxFaceSize / 2,
                0.5 - settings.ChannelSettings.MaxFaceSize / 2,
                settings.ChannelSettings.MaxFaceSize,
                settings.ChannelSettings.MaxFaceSize);

            host.SetFramesHandler((w, h, offset, stride, pixels, bpp) =>
            {
                sel.SetCurrentFrame(pixels, w, h, stride);
            });

            if (true == sel.ShowDialog())
            {
                var r = Math.Max(sel.Value.Width, sel.Value.Height);
                if (r < 0.01)
                    r = 0.01;
                settings.ChannelSettings.MaxFaceSize = r;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void fbProbabiltiy_TextChanged(object sender, TextChangedEventArgs e)
        {
            Double result;
            if (Double.TryParse(fbProbabiltiy.Text, out result))
            {
                settings.ChannelSettings.Threshold = result;
                if (result > 1)
                    settings.ChannelSettings.Threshold = 1;
                slProbability.Value = settings.ChannelSettings.Threshold * slProbability.Maximum;
                fbProbabiltiy.Text = settings.ChannelSettings.Threshold.ToString("N4");
            }
        }

        private void slProbability_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            fbProbabiltiy.Text = (slProbability.Value / slProbability.Maximum).ToString();
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            settings = DataContext as Settings;

            ftbPort.Text = settings.GeneralSettings.Port.ToString();
            pbPassword.Password = settings.GeneralSettings.Password;

            slProbability.Value = settings.ChannelSettings.Threshold * slProbability.Maximum;
            fbProbabiltiy.Text = settings.ChannelSettings.Threshold.ToString("N4");
        }

        private void ftbPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            int result;
            if (int.TryParse(ftbPort.Text, out result))
            {
                settings.GeneralSettings.Port = result;
            }
        }
        
        private void defaultSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            DataContext = new Settings();
        }

        private void pbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            settings.GeneralSettings.Password = pbPassword.Password;
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/FaceVACSPlugin;component/gui/settingswindow.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((SettingsWindow)target).DataContextChanged += new DependencyPropertyChangedEventHandler(this.Window_DataContextChanged);
                    return;
                case 2:
                    this.slMinFaceWidth = (Slider)target;
                    return;
                case 3:
                    this.bSetupPlateObjMinSize = (Button)target;
                    this.bSetupPlateObjMinSize.Click += new RoutedEventHandler(this.bSetupPlateObjMinSize_Click);
                    return;
                case 4:
                    this.slMaxFaceWidth = (Slider)target;
                    return;
                case 5:
                    this.bSetupPlateObjMaxSize = (Button)target;
                    this.bSetupPlateObjMaxSize.Click += new RoutedEventHandler(this.bSetupPlateObjMaxSize_Click);
                    return;
                case 6:
                    this.slProbability = (Slider)target;
                    this.slProbability.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.slProbability_ValueChanged);
                    return;
                case 7:
                    this.fbProbabiltiy = (FilteredTextBox)target;
                    return;
                case 8:
                    this.rbDedicated = (RadioButton)target;
                    return;
                case 9:
                    this.ftbPort = (FilteredTextBox)target;
                    return;
                case 10:
                    this.pbPassword = (PasswordBox)target;
                    this.pbPassword.PasswordChanged += new RoutedEventHandler(this.pbPassword_PasswordChanged);
                    return;
                case 11:
                    ((Button)target).Click += new RoutedEventHandler(this.defaultSettingsButton_Click);
                    return;
                case 12:
                    ((Button)target).Click += new RoutedEventHandler(this.Button_Click);
                    return;
                default:
                    this._contentLoaded = true;
                    return;
            }
        }
    }
}
