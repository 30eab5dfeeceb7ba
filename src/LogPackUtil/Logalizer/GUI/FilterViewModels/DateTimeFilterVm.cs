/*
 * Holds the start and end of a date range as bindable properties and turns the current pair into a
 * DateTimeFilter on request; a new filter is built from the DateTime values on each call, so later
 * edits to the range do not change filters already handed out.
 */
using System;
using GUISDK.Helpers;
using LogPackUtil.Logalizer.Analytics.Filters;
using LogPackUtil.Logalizer.Common.Interfaces;

namespace LogPackUtil.Logalizer.GUI.FilterViewModels
{
    internal class DateTimeFilterVm : BaseViewModel
    {
        public bool IsChecked
        {
            get { return NotifyPropertyGet(() => IsChecked); }
            set { NotifyPropertySet(() => IsChecked, value); }
        }

        public DateTime StartDateTime
        {
            get { return NotifyPropertyGet(() => StartDateTime); }
            set { NotifyPropertySet(() => StartDateTime, value); }
        }

        public DateTime EndDateTime
        {
            get { return NotifyPropertyGet(() => EndDateTime); }
            set { NotifyPropertySet(() => EndDateTime, value); }
        }

        public void SetDateTime(DateTime startDateTime, DateTime endDateTime)
        {
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
        }

        public DateTimeFilterVm()
        {
            // Both ends start at the same moment, giving an empty range until SetDateTime or the
            // setters change them.
            StartDateTime = EndDateTime = DateTime.Now;
        }

        public IFilter GetIFilter()
        {
            return new DateTimeFilter(StartDateTime, EndDateTime);
        }
    }
}
