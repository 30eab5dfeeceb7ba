/*
 * View-model for one parking zone's occupancy and its manual count correction. Setting
 * AssignedCount recomputes free places and the nearly-full flag. The edit command opens a modal
 * acceptor dialog and, on OK, stores the new count and raises CountSetRequested.
 * CountEditModeEnabled is true only during the dialog call, and the zone list uses it to hold back
 * poll updates.
 */
using System;
using System.Windows.Input;
using Gardalor;
using Gardalor.GUI;
using GUISDK.GuiEngine;
using GUISDK.Helpers;
using GUISDK.Controls;

namespace PlateRecognition.Client.Visualizing.Parking
{
	internal class ParkingZoneVm : BaseViewModel
	{
		private const int EnoughFreeSpacePercent = 85;
		private readonly WindowPresenterOptions _windowPresenterOptions;

		[InjectableField]
		private readonly IWindowPresenter _windowPresenter;

		public Action<ParkingZoneCountChangingEventArgs> CountSetRequested;

		public ParkingZoneVm(PlateRecognition.Settings.ParkingZoneSettings zoneSettings, long currentCount, bool canEditParkingZoneCount)
		{
			_windowPresenterOptions = new WindowPresenterOptions(hideCloseCross: false, WindowBottomButtons.None, WindowPresenterColorScheme.White, modal: true);
			CanEditParkingZoneCount = canEditParkingZoneCount;
			Id = zoneSettings.ZoneId;
			ZoneName = zoneSettings.ZoneName;
			TotalCarsCount = zoneSettings.MaxCount;
			AssignedCount = currentCount;

			EnableEditModeCommand = new RelayCommand(o=>ChangeCount());
		}

		public ICommand EnableEditModeCommand { get; }

		public bool CanEditParkingZoneCount { get; }

		public Guid Id { get; }

		public string ZoneName { get; }

		public long TotalCarsCount { get; }

		public long AssignedCount
		{
			get => NotifyPropertyGet(() => AssignedCount);
			set
			{
				NotifyPropertySet(() => AssignedCount, value);
				// Free places never drop below 0, and the zone counts as nearly full above 85
				// percent. With 40 places, 35 cars give 87.5 percent and 5 free, while 45 cars
				// give 0 free. With TotalCarsCount 0 the double division gives infinity, so any
				// positive count is flagged.
				FreePlaceCount = Math.Max(TotalCarsCount - AssignedCount, 0);
				var carCountInPercent = (double)AssignedCount / TotalCarsCount * 100;
				IsSpaceNotEnough = carCountInPercent > EnoughFreeSpacePercent;
			}
		}

		public long FreePlaceCount
		{
			get => NotifyPropertyGet(() => FreePlaceCount);
			private set => NotifyPropertySet(() => FreePlaceCount, value);
		}

		public bool IsSpaceNotEnough
		{
			get => NotifyPropertyGet(() => IsSpaceNotEnough);
			private set => NotifyPropertySet(() => IsSpaceNotEnough, value);
		}

		public bool CountEditModeEnabled
		{
			get => NotifyPropertyGet(() => CountEditModeEnabled);
			private set => NotifyPropertySet(() => CountEditModeEnabled, value);
		}

		private void SetActualCarCount(string comment, long newAutoCount)
		{
			AssignedCount = newAutoCount;
			// The local count is set before the request is raised, so the zone shows the new value
			// at once.
			var args = new ParkingZoneCountChangingEventArgs(Id, AssignedCount, comment);
			CountSetRequested?.Invoke(args);
		}

		private void ChangeCount()
		{
			if (!CanEditParkingZoneCount)
				return;
			using (var acceptorVm = new ParkingZoneCountChangeAcceptorVm(Localization.Strings.AutoVPRSPlugin.Visualizator.ChangeOfParkingCount, AssignedCount, TotalCarsCount))
			{
				CountEditModeEnabled = true;
				_windowPresenter.ShowOkCancel(acceptorVm, _windowPresenterOptions);
				CountEditModeEnabled = false;
				if (!acceptorVm.IsOkPressed)
					return;
				var comment = acceptorVm.Comment;
				SetActualCarCount(comment, acceptorVm.NewAutoCount);
			}
		}
	}
}
