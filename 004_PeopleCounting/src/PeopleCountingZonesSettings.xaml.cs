using System.Windows.Controls;

/// <summary>
/// Interaction logic for PeopleCountingZonesSettings.xaml
/// </summary>
public partial class PeopleCountingZonesSettingsView : UserControl
{
   public PeopleCountingZonesSettingsView()
   {
      // The view has no code-behind logic beyond loading its markup.
      InitializeComponent();
   }
}
