/*
 * Wraps a parking zone setting as a checkable combo-box item labelled with the zone name, keeping
 * the zone so selected items map back to zone ids.
 */
using GUISDK;
using PlateRecognition.Client.CarDatabase;
using PlateRecognition.Settings;

namespace PlateRecognition.Client.Report.Parking.Common
{
    internal class ParkingZoneComboWithCheckBoxesVm : ComboWithCheckBoxesItem
    {
        public ParkingZoneComboWithCheckBoxesVm(ParkingZoneSettings zone, bool isSelected) : base(zone.ZoneName)
        {
            Zone = zone;
            IsSelected = isSelected;
        }

        public ParkingZoneSettings Zone { get; }
    }
}
