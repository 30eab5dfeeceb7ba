/*
 * Wraps a work-time zone as a checkbox combo item. It passes the zone name to the base item and
 * sets the initial selected state.
 */
using FaceRecognition.Settings;
using GUISDK;
using FaceVACSPlugin.GUI;

namespace FaceRecognition.Client.Report.WorkTimeTrackingReport
{
    internal class WorkTimeZoneComboItemVm : ComboWithCheckBoxesItem
    {
        public WorkTimeZoneComboItemVm(WorkTimeZone workTimeZone, bool isSelected) : base(workTimeZone.Name)
        {
            WorkTimeZone = workTimeZone;
            IsSelected = isSelected;
        }

        public WorkTimeZone WorkTimeZone { get; }
    }
}
