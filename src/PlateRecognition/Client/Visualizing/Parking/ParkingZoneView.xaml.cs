namespace PlateRecognition.Client.Visualizing.Parking
{
	using System.Windows.Controls;
	/// <summary>
	/// Interaction logic for ParkingZoneView.xaml
	/// </summary>
	public partial class ParkingZoneView : UserControl
	{
		/// <summary>
		/// Lists zones with free and total counts; the free count turns red when a zone is nearly
		/// full.
		/// </summary>
		public ParkingZoneView()
		{
			InitializeComponent();
		}
	}
}
