/*
 * Warning overlay that binds to itself: setting WarningText raises PropertyChanged, so bindings on
 * the control pick up the new text.
 */
using System.ComponentModel;
using System.Windows.Controls;

internal partial class WarningOverlay : UserControl, INotifyPropertyChanged
{
    private string _warningText;

    public string WarningText
    {
        get { return _warningText;}
        set { _warningText = value; OnPropertyChanged("WarningText"); }
    }

    public WarningOverlay()
    {
        InitializeComponent();
        // With the control as its own DataContext, bindings in its markup resolve WarningText
        // directly.
        this.DataContext = this;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
