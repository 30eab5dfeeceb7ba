/*
 * Dialog content and view-model for entering a corrected car count for a parking zone, together
 * with a required comment. The view-model shows the current fullness and revalidates on every edit
 * of the count text. OK is enabled only when both fields are filled and valid, and the caller
 * reads NewAutoCount and Comment afterwards.
 */
using System.Windows.Controls;
using GUISDK.GuiEngine;
using GUISDK.Helpers;

namespace PlateRecognition.Client.Visualizing.Parking
{
	/// <summary>
	/// Interaction logic for ParkingZoneCountChangeAcceptor.xaml
	/// </summary>
	internal partial class ParkingZoneCountChangeAcceptor : UserControl
	{
		public ParkingZoneCountChangeAcceptor()
		{
			InitializeComponent();
		}
	}

	[View(typeof(ParkingZoneCountChangeAcceptor))]
	internal class ParkingZoneCountChangeAcceptorVm : ViewModelWithOkCancelOptions
	{
		private readonly string _validationFailedString;

		public ParkingZoneCountChangeAcceptorVm(string header, long oldAutoCount, long maxValue)
			: base(header, "")
		{
			MaxValue = maxValue;
			OldAutoCount = oldAutoCount;
			Fullness = string.Format(Localization.Strings.AutoVPRSPlugin.Visualizator.Fullness, oldAutoCount, maxValue);
			_validationFailedString = string.Format(Localization.Strings.AutoVPRSPlugin.Visualizator.ActualCountErrorMessage, MaxValue);
		}

		public string Comment
		{
			get => NotifyPropertyGet(() => Comment);
			set => NotifyPropertySet(() => Comment, value);
		}

		public long NewAutoCount { get; private set; }

		public long OldAutoCount { get; }

		public long MaxValue { get; }

		public string Fullness { get; }

		public string NewAutoCountString
		{
			get => NotifyPropertyGet(() => NewAutoCountString);
			set
			{
				NotifyPropertySet(() => NewAutoCountString, value);
				ValidateNewAutoCount();
			}
		}

		protected override bool CanProcessOk(object o)
		{
			return !string.IsNullOrEmpty(Comment) && !string.IsNullOrEmpty(NewAutoCountString) && AreAllPropertiesValid;
		}

		/// <summary>
		/// Accepts whole numbers from 0 to MaxValue inclusive. With MaxValue 50, "50" passes, while
		/// "51", "-1" or "abc" mark the field invalid. An invalid entry leaves NewAutoCount at its
		/// last valid value, which starts at 0.
		/// </summary>
		private void ValidateNewAutoCount()
		{
			if (!long.TryParse(NewAutoCountString, out var valueToValidate) || valueToValidate < 0 || valueToValidate > MaxValue)
			{
				MarkPropertyInvalid(() => NewAutoCountString, _validationFailedString);
				return;
			}
			MarkPropertyValid(() => NewAutoCountString);
			NewAutoCount = valueToValidate;
		}
	}
}
