/*
 * Provides a modal dialog that edits a TamperingType flag set through four boolean properties on a
 * nested view model. The constructor gives the incoming flags to the view model as DataContext and
 * also keeps them as the result. OK copies the view model's current flags into the result, and
 * Cancel closes without touching it. Callers read Settings after the dialog closes. Each boolean
 * property sets or clears one flag and then raises PropertyChanged under its own name, so bound
 * controls stay in step.
 */
using System.ComponentModel;
using System.Windows;
using Tampering;

/// <summary>
/// Interaction logic for TamperingSettingsForm.xaml
/// </summary>
public partial class TamperingSettingsForm
{
    private TamperingType _settings;

    public TamperingSettingsForm(TamperingType settings)
    {
        InitializeComponent();

        // The view model starts from the same flags, so the controls show the current settings
        // when the dialog opens.
        SettingsViewModel vm = new SettingsViewModel(settings);
        DataContext = vm;

        // Until OK is pressed, Settings returns the value passed in, so closing by Cancel or by
        // the window frame yields the original flags.
        _settings = settings;
    }

    public TamperingType Settings => _settings;

    private void OK_Click(object sender, RoutedEventArgs e)
    {
        _settings = ((SettingsViewModel)DataContext).State;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    public class SettingsViewModel : INotifyPropertyChanged
    {
        private TamperingType _state;
        private TamperingType _startState;

        /// <summary>
        /// Read by OK_Click to fetch the edited flags.
        /// </summary>
        public TamperingType State => _state;

        public SettingsViewModel(TamperingType state)
        {
            _state = state;
            _startState = state;
        }

        public bool IsDefocusing
        {
            get
            {
                // True only when every bit of Defocusing is set in the state; the other three
                // properties test their flags the same way.
                return (_state & TamperingType.Defocusing) == TamperingType.Defocusing;
            }
            set
            {
                if (value)
                {
                    _state |= TamperingType.Defocusing;
                }
                else
                {
                    // Example: with state Defocusing|Lightering and false assigned, the XOR
                    // toggles Defocusing off and leaves Lightering.
                    _state = _state ^ TamperingType.Defocusing;
                }
                // Raised after the state changes, so bound controls reread the getter and see the
                // new value.
                OnPropertyChanged("IsDefocusing");
            }
        }

        public bool IsMovedCamera
        {
            get
            {
                return (_state & TamperingType.MovedCamera) == TamperingType.MovedCamera;
            }
            set
            {
                if (value)
                {
                    _state |= TamperingType.MovedCamera;
                }
                else
                {
                    _state = _state ^ TamperingType.MovedCamera;
                }
                OnPropertyChanged("IsMovedCamera");
            }
        }

        public bool IsLightering
        {
            get
            {
                return (_state & TamperingType.Lightering) == TamperingType.Lightering;
            }
            set
            {
                if (value)
                {
                    _state |= TamperingType.Lightering;
                }
                else
                {
                    _state = _state ^ TamperingType.Lightering;
                }
                OnPropertyChanged("IsLightering");
            }
        }

        public bool IsCoveredCamera
        {
            get
            {
                return (_state & TamperingType.CoveredCamera) == TamperingType.CoveredCamera;
            }
            set
            {
                if (value)
                {
                    _state |= TamperingType.CoveredCamera;
                }
                else
                {
                    _state = _state ^ TamperingType.CoveredCamera;
                }
                OnPropertyChanged("IsCoveredCamera");
            }
        }

        /// <summary>
        /// Makes the current flags the new starting point held in _startState.
        /// </summary>
        public void ApplySettings()
        {
            _startState = _state;
        }

        protected void OnPropertyChanged(string name)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = SettingChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Backs the interface's PropertyChanged, which is the event WPF binding subscribes to.
        /// </summary>
        public event PropertyChangedEventHandler SettingChanged;

        /// <summary>
        /// The explicit accessors forward to SettingChanged, so subscribers through either name get
        /// the same notifications.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { SettingChanged += value; }
            remove { SettingChanged -= value; }
        }
    }
}
