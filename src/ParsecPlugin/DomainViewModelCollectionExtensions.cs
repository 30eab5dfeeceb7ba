/*
 * Extension methods over the observable collection of domain wizard view models: they look up a
 * domain by name or make a new selected entry, filter the selected entries lazily, and append one
 * selected entry per saved domain connection setting.
 */
using ParsecPlugin.Settings.GeneralSettings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DomainConnectionSettingsWizardViewModel = ParsecPlugin.GUI.Pages.DomainConnectionSettingsWizardViewModel;

namespace ParsecPlugin
{
    internal static class DomainViewModelCollectionExtensions
    {
        /// <summary>
        /// The first item whose DomainName is exactly equal (case-sensitive) is returned; when none
        /// matches, the new item is not added, so the caller must add it to the collection itself.
        /// </summary>
        public static DomainConnectionSettingsWizardViewModel GetOrCreate(this ObservableCollection<DomainConnectionSettingsWizardViewModel> domains,
            string domainName)
        {
            var item = domains.FirstOrDefault(domain => domain.DomainName == domainName);

            if (item != null)
            {
                return item;
            }

            return new DomainConnectionSettingsWizardViewModel {IsSelected = true, DomainName = domainName};
        }

        /// <summary>
        /// This is deferred, so each enumeration reflects IsSelected at that moment.
        /// </summary>
        public static IEnumerable<DomainConnectionSettingsWizardViewModel> GetSelected(
            this ObservableCollection<DomainConnectionSettingsWizardViewModel> domains) => domains.Where(domain => domain.IsSelected);

        public static void AddDomains(this ObservableCollection<DomainConnectionSettingsWizardViewModel> domains,
            DomainConnectionSettings[] domainConnectionSettings)
        {
            // Every entry is appended as selected with no name check, so passing a name already
            // present produces a second item with the same DomainName.
            foreach (var settings in domainConnectionSettings)
            {
                var item = new DomainConnectionSettingsWizardViewModel(settings) {IsSelected = true};

                domains.Add(item);
            }
        }
    }
}
