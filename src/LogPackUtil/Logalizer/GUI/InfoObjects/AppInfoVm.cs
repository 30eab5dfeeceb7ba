/*
 * Pairs one app's log description with a checkbox state for binding; the description is fixed at
 * construction, while IsChecked goes through the change-notifying setter so a bound checkbox can
 * update it.
 */
using GUISDK.Helpers;
using LogPackUtil.Logalizer.Common;

namespace LogPackUtil.Logalizer.GUI.InfoObjects
{
    /// <inheritdoc />
    /// <summary>
    /// Provides data bindings for AppInfo.
    /// </summary>
    internal class AppInfoVm : BaseViewModel
    {
        public bool IsChecked
        {
            get { return NotifyPropertyGet(() => IsChecked); }
            set { NotifyPropertySet(() => IsChecked, value); }
        }

        public AppLogsDescription AppLogsDescription { get; }
        
        public AppInfoVm(bool isChecked, AppLogsDescription appLogsDescription)
        {
            IsChecked = isChecked;
            AppLogsDescription = appLogsDescription;
        }
    }
}
