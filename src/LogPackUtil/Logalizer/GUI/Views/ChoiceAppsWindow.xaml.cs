/*
 * Lets the user pick applications from a list: each given app is wrapped unchecked and shown in
 * AppsListBox, and confirming narrows AppInfos to the checked entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LogPackUtil.Logalizer.Common;
using LogPackUtil.Logalizer.GUI.InfoObjects;

namespace LogPackUtil.Logalizer.GUI.Views
{
    /// <summary>
    /// Interaction logic for ChoiceAppsWindow.xaml
    /// </summary>
    internal partial class ChoiceAppsWindow : Window
    {
        public List<AppInfoVm> AppInfos { get; set; }

        public ChoiceAppsWindow(IEnumerable<AppLogsDescription> apps)
        {
            InitializeComponent();
            AppInfos = new List<AppInfoVm>();
            
            foreach (var app in apps)
            {
                var appInfo = new AppInfoVm(false, app);
                AppInfos.Add(appInfo);
            }

            AppsListBox.ItemsSource = AppInfos;
        }

        /// <summary>
        /// Setting DialogResult ends a modal dialog with true; the filter still runs afterwards,
        /// replacing AppInfos with a new list holding only the checked items.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.AppInfos=AppInfos.Where(appInfo => appInfo.IsChecked).ToList();
        }
    }
}
