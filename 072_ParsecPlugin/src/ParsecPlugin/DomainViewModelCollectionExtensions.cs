using ParsecPlugin.Settings.GeneralSettings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using _TtzjVFvDeEb04PvRr5NCZYw30Qu = ParsecPlugin.GUI.Pages.DomainConnectionSettingsWizardViewModel;

namespace ParsecPlugin
{
    internal static class DomainViewModelCollectionExtensions
    {
        /// <summary>
        /// A domain that is not found is returned new and selected, but it is not added to the
        /// collection; the caller must add it.
        /// </summary>
        public static _TtzjVFvDeEb04PvRr5NCZYw30Qu GetOrCreate(this ObservableCollection<_TtzjVFvDeEb04PvRr5NCZYw30Qu> domains,
            string domainName)
        {
            var item = domains.FirstOrDefault(domain => domain.DomainName == domainName);

            if (item != null)
            {
                return item;
            }

            return new _TtzjVFvDeEb04PvRr5NCZYw30Qu {IsSelected = true, DomainName = domainName};
        }

        public static IEnumerable<_TtzjVFvDeEb04PvRr5NCZYw30Qu> GetSelected(
            this ObservableCollection<_TtzjVFvDeEb04PvRr5NCZYw30Qu> domains) => domains.Where(domain => domain.IsSelected);

        /// <summary>
        /// Every added domain starts selected, and names are not checked for duplicates, so
        /// existing names can be added twice.
        /// </summary>
        public static void AddDomains(this ObservableCollection<_TtzjVFvDeEb04PvRr5NCZYw30Qu> domains,
            DomainConnectionSettings[] domainConnectionSettings)
        {
            foreach (var settings in domainConnectionSettings)
            {
                var item = new _TtzjVFvDeEb04PvRr5NCZYw30Qu(settings) {IsSelected = true};

                domains.Add(item);
            }
        }
    }
}
