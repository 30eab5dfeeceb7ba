/*
 * Edits and validates the connection settings for a Parsec server and the set of domains it
 * serves. The constructor fills in the address, port, ONVIF values and saved domains from a
 * ParsecGeneralConnectionSettings, then adds any cached domain names. Two relay commands run
 * background work: one fetches domain names over a client built from the current address and port
 * and rebuilds the domain list, and the other queries each selected domain and raises
 * SessionStatusesReceived. Validator events, selection changes and download state all feed
 * AreAllConnectionSettingsCorrect through property-change notifications. GetConnectionSettings
 * packs the current values back into a settings object, and Dispose cancels pending work and
 * detaches handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK;
using GUISDK.Helpers;
using GUISDK.Validators;
using ParsecPlugin.Settings.GeneralSettings;
using RelayCommand = GUISDK.Controls.RelayCommand;
using SessionStatus = ParsecPlugin.Parsec.TreeItemTerritory;
using DomainViewModel = ParsecPlugin.GUI.Pages.DomainConnectionSettingsWizardViewModel;
using DomainsCache = ParsecPlugin.ParsecChannelList;
using ParsecHttpConnection = ParsecPlugin.Parsec.IntegrationServiceSoapClient;
using OnvifConnectionSettingsViewModel = GeneralSettingsViewModel_OnvifConnection;

namespace ParsecPlugin.Settings.GeneralSettings
{
    internal class ParsecGeneralSettingsViewModel : BaseViewModel, IDisposable, IOnvifConnection
    {
        #region fields

        /// <summary>
        /// Raised by DownloadTerritories only when at least one selected domain returned a non-null
        /// status, so handlers never receive an empty list.
        /// </summary>
        public event Action<IList<SessionStatus>> SessionStatusesReceived;

        private readonly OnvifConnectionSettingsViewModel _onvifConnectionSettingsVm;
        private readonly ICommand _downloadDomainsCommand;
        private readonly ICommand _downloadTerritoriesCommand;
        private readonly HostNameValidator _addressValidator = new HostNameValidator();
        /// <summary>
        /// Only the territory test reads this token. Dispose cancels it, so a running test stops
        /// before querying its next domain.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly PortValidator _portValidator = new PortValidator();

        #endregion

        #region commands

        public ICommand DownloadDomainsCommand
        {
            get { return _downloadDomainsCommand; }
        }

        public ICommand DownloadTerritoriesCommand
        {
            get { return _downloadTerritoriesCommand; }
        }

        #endregion

        #region properties

        /// <summary>
        /// Set from the address validator's event. It is an input to the computed
        /// AreAllConnectionSettingsCorrect, so that name is raised as well.
        /// </summary>
        public ValidationStatus AddressValidationStatus
        {
            get
            {
                return NotifyPropertyGet(() => AddressValidationStatus);
            }
            set
            {
                NotifyPropertySet(() => AddressValidationStatus, value);
                OnPropertyChanged("AreAllConnectionSettingsCorrect");
            }
        }

        public string Address
        {
            get
            {
                return NotifyPropertyGet(() => Address);
            }
            set
            {
                NotifyPropertySet(() => Address, value);
                // Passing the value to the validator raises ValidationStatusChanged, which flows
                // back through HandleAddressValidationStatusChanged into AddressValidationStatus.
                _addressValidator.UpdateValidationObject(value);
            }
        }

        public int? Port
        {
            get
            {
                return NotifyPropertyGet(() => Port);
            }
            set
            {
                NotifyPropertySet(() => Port, value);
                // A null port is still passed to the validator. CreateGeneralConnectionSettings
                // later turns null into 0.
                _portValidator.UpdateValidationObject(value);
            }
        }

        public ObservableCollection<DomainViewModel> DomainsList
        {
            get
            {
                return NotifyPropertyGet(() => DomainsList);
            }

            set
            {
                NotifyPropertySet(() => DomainsList, value);
            }
        }

        public DomainsDownloadingStatus DomainsDownloadingStatus
        {
            get
            {
                return NotifyPropertyGet(() => DomainsDownloadingStatus);
            }
            set
            {
                NotifyPropertySet(() => DomainsDownloadingStatus, value);
            }
        }

        public bool IsConnectionTesting
        {
            // Computed with no backing store. The setters of both download flags raise its change
            // notification by name.
            get { return IsDownloadingDomains || IsDownloadingTerritories; }
        }

        public bool AreAllConnectionSettingsCorrect
        {
            get
            {
                // All five checks must hold. For example, domains downloaded with one selected and
                // a valid address and port, but an ONVIF port error, still gives false.
                return DomainsDownloadingStatus == DomainsDownloadingStatus.DownloadingSuccess &&
                       AnyDomainSelected &&
                       AddressValidationStatus == ValidationStatus.NoError &&
                       PortValidationStatus == ValidationStatus.NoError &&
                       OnvifConnectionSettingsVm.OnvifPortValidationStatus == ValidationStatus.NoError;
            }
        }

        public bool IsDownloadingDomains
        {
            get
            {
                return NotifyPropertyGet(() => IsDownloadingDomains);
            }
            set
            {
                NotifyPropertySet(() => IsDownloadingDomains, value);
                OnPropertyChanged("IsConnectionTesting");
            }
        }

        public bool IsDownloadingTerritories
        {
            get
            {
                return NotifyPropertyGet(() => IsDownloadingTerritories);
            }
            set
            {
                NotifyPropertySet(() => IsDownloadingTerritories, value);
                OnPropertyChanged("IsConnectionTesting");
            }
        }

        public bool AnyDomainSelected
        {
            // Reads DomainsList directly, so the list must exist before any binding evaluates
            // this. The constructor creates it before anything else reads it.
            get { return DomainsList.GetSelected().ToList().Count > 0; }
        }

        public ValidationStatus PortValidationStatus
        {
            get
            {
                return NotifyPropertyGet(() => PortValidationStatus);
            }
            set
            {
                NotifyPropertySet(() => PortValidationStatus, value);
                OnPropertyChanged("AreAllConnectionSettingsCorrect");
            }
        }

        public OnvifConnectionSettingsViewModel OnvifConnectionSettingsVm
        {
            get { return _onvifConnectionSettingsVm; }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Validators are subscribed before Address and Port are assigned, so the initial values
        /// already produce validation statuses. DomainsList is created before InitializeDomains and
        /// the cache merge, because both iterate it. Cached names are merged after the saved
        /// domains so that matching names reuse the saved view models instead of adding duplicates.
        /// </summary>
        public ParsecGeneralSettingsViewModel(ParsecGeneralConnectionSettings d)
        {
            _addressValidator.ValidationStatusChanged += HandleAddressValidationStatusChanged;
            _portValidator.ValidationStatusChanged += HandlePortValidationStatusChanged;

            _downloadDomainsCommand = new RelayCommand(DownloadDomains);
            _downloadTerritoriesCommand = new RelayCommand(DownloadTerritories);

            Address = d.Address;
            Port = d.Port;

            DomainsList = new ObservableCollection<DomainViewModel>();

            _onvifConnectionSettingsVm = new OnvifConnectionSettingsViewModel(d.OnvifPort, d.OnvifUserName, d.OnvifPassword, this);

            InitializeDomains(d.ConnectionSettingsToDomains);

            if (!DomainsCache.IsEmpty)
            {
                LoadDomainsFromCache();
            }
        }

        #endregion

        #region public methods

        public void Dispose()
        {
            // Cancel comes before Dispose so that an in-flight test observes the cancelled token
            // rather than a disposed source.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();

            _addressValidator.ValidationStatusChanged -= HandleAddressValidationStatusChanged;
            _portValidator.ValidationStatusChanged -= HandlePortValidationStatusChanged;

            // Unsubscribes every domain's selection handler and empties the current collection in
            // place.
            ClearDomainsList();
        }

        /// <summary>
        /// Only selected domains are written back; downloaded but unselected domains are dropped
        /// from the result.
        /// </summary>
        public ParsecGeneralConnectionSettings GetConnectionSettings()
        {
            var result = CreateGeneralConnectionSettings();
            var domains = DomainsList.GetSelected();
            result.ConnectionSettingsToDomains = domains
                .Select(d => d.ToDomainConnectionSettings())
                .ToArray();
            return result;
        }

        #endregion

        #region private methods

        /// <summary>
        /// For each cache entry, the method reuses the domain with the same name or creates and
        /// subscribes a new one. An entry whose Domain is null marks that domain's territories
        /// DownloadingSuccess, and any other entry marks them NotDownloaded. The whole list then
        /// counts as downloaded.
        /// </summary>
        private void LoadDomainsFromCache()
        {
            foreach (var column in DomainsCache.GetEntries())
            {
                var targetDomain = DomainsList.FirstOrDefault(d => d.DomainName == column.DomainName);
                if (targetDomain == null)
                {
                    targetDomain = new DomainViewModel
                    {
                        DomainName = column.DomainName
                    };
                    targetDomain.IsSelectedChanged += HandleIsSelectedChanged;
                    DomainsList.Add(targetDomain);
                }
                targetDomain.TerritoriesDownloadingStatus = column.Domain == null
                    ? TerritoriesDownloadingStatus.DownloadingSuccess
                    : TerritoriesDownloadingStatus.NotDownloaded;
            }

            DomainsDownloadingStatus = DomainsDownloadingStatus.DownloadingSuccess;
            OnPropertyChanged("AreAllConnectionSettingsCorrect");
        }

        /// <summary>
        /// Takes a snapshot of the current values. A null Port becomes 0 through GetValueOrDefault
        /// before the cast to ushort.
        /// </summary>
        private ParsecGeneralConnectionSettings CreateGeneralConnectionSettings()
        {
            return new ParsecGeneralConnectionSettings
                   {
                       Address = Address,
                       Port = (ushort) Port.GetValueOrDefault(),
                       OnvifUserName = OnvifConnectionSettingsVm.OnvifUserName,
                       OnvifPassword = OnvifConnectionSettingsVm.OnvifPassword,
                       OnvifPort = OnvifConnectionSettingsVm.OnvifPort
                   };
        }

        /// <summary>
        /// Builds a new client on each call from the current Address and Port, so an edit takes
        /// effect on the next download without any other refresh.
        /// </summary>
        private ParsecHttpConnection CreateHttpConnection()
        {
            var generalConnectionSettings = CreateGeneralConnectionSettings();
            return new ParsecHttpConnection(generalConnectionSettings.Address,
                                                            generalConnectionSettings.Port);
        }

        /// <summary>
        /// async void because it is a command handler, so every exception must be caught here. The
        /// flag is checked and set before the first await, which makes a second invocation during a
        /// run return immediately.
        /// </summary>
        private async void DownloadTerritories(object _)
        {
            if (IsDownloadingTerritories)
            {
                return;
            }
            IsDownloadingTerritories = true;
            try
            {
                // If the token is already cancelled, Task.Run does not start the work and the
                // await throws OperationCanceledException, which is ignored below.
                var statuses = await Task.Run(TestSelectedDomainsConnection, _cancellationTokenSource.Token);
                if (statuses.Count > 0)
                {
                    SessionStatusesReceived?.Invoke(statuses);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ParsecLogger.LogException(ex, "The error occurred while testing connection to domains");
            }
            finally
            {
                IsDownloadingTerritories = false;
            }
        }

        /// <summary>
        /// Queries the selected domains one after another over one shared client, checking for
        /// cancellation before each. Null statuses are skipped, so three selected domains with one
        /// null result yield a list of two.
        /// </summary>
        private async Task<IList<SessionStatus>> TestDomainsConnectionAsync(CancellationToken cancellationToken)
        {
            var httpConnection = CreateHttpConnection();
            // ToList takes a snapshot of the selection, so selection changes during the awaits do
            // not disturb the loop.
            var domains = DomainsList.GetSelected().ToList();
            var statuses = new List<SessionStatus>(domains.Count);

            foreach (var domain in domains)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var status = await domain.GetDomainTerritories(httpConnection);
                if (status != null)
                {
                    statuses.Add(status);
                }
            }

            return statuses;
        }

        /// <summary>
        /// Setting the status to NotDownloaded before starting keeps
        /// AreAllConnectionSettingsCorrect false for the whole download. If the download is
        /// cancelled, the status stays NotDownloaded. On an error it becomes DownloadingError.
        /// </summary>
        private async void DownloadDomains(object _)
        {
            if (IsDownloadingDomains)
            {
                return;
            }

            IsDownloadingDomains = true;
            DomainsDownloadingStatus = DomainsDownloadingStatus.NotDownloaded;
            OnPropertyChanged("AreAllConnectionSettingsCorrect");

            try
            {
                var domains = await DownloadDomainsAsync();
                UpdateDomains(domains);
                DomainsDownloadingStatus = DomainsDownloadingStatus.DownloadingSuccess;
                // Runs only after a successful fetch and list rebuild, so a failed download leaves
                // the cache unchanged.
                DomainsCache.UpdateDomainNames(domains);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                DomainsDownloadingStatus = DomainsDownloadingStatus.DownloadingError;
                ParsecLogger.LogException(ex, "The error received while downloading domains");
            }
            finally
            {
                IsDownloadingDomains = false;
                OnPropertyChanged("AreAllConnectionSettingsCorrect");
            }
        }

        private Task<IList<String>> DownloadDomainsAsync()
        {
            var settings = CreateHttpConnection();
            return settings.GetDomains();
        }

        /// <summary>
        /// An empty array leaves the list empty and the download status unchanged. Saved domains
        /// are otherwise treated as already downloaded.
        /// </summary>
        private void InitializeDomains(DomainConnectionSettings[] d)
        {
            if (d.Length == 0)
            {
                return;
            }

            var domains = new ObservableCollection<DomainViewModel>();
            domains.AddDomains(d);
            ReplaceDomainsList(domains);
            OnPropertyChanged("AreAllConnectionSettingsCorrect");
            DomainsDownloadingStatus = DomainsDownloadingStatus.DownloadingSuccess;
        }

        /// <summary>
        /// Builds a fresh collection with one entry per downloaded name, obtained by GetOrCreate
        /// against the current list. Existing domains whose names are absent from the download do
        /// not appear in the new list.
        /// </summary>
        private void UpdateDomains(IEnumerable<String> d)
        {
            var settingsToDomains = new ObservableCollection<DomainViewModel>();
            foreach (var simpleDomain in d)
            {
                var settingsToDomain = DomainsList.GetOrCreate(simpleDomain);
                settingsToDomains.Add(settingsToDomain);
            }
            ReplaceDomainsList(settingsToDomains);
        }

        /// <summary>
        /// Callers must pass a freshly built collection. ClearDomainsList empties the current
        /// DomainsList in place, so passing that same instance would wipe it. A view model carried
        /// over into the new list is subscribed here and then unsubscribed once by the clear, which
        /// leaves it with exactly one subscription.
        /// </summary>
        private void ReplaceDomainsList(ObservableCollection<DomainViewModel> d)
        {
            foreach (var domain in d)
            {
                domain.IsSelectedChanged += HandleIsSelectedChanged;
            }
            ClearDomainsList();
            DomainsList = d;
            OnPropertyChanged("AnyDomainSelected");
        }

        private void ClearDomainsList()
        {
            foreach (var target in DomainsList)
            {
                target.IsSelectedChanged -= HandleIsSelectedChanged;
            }

            // Clears the old collection instance, so anything still holding a reference to it sees
            // it empty.
            DomainsList.Clear();
        }

        private void HandleIsSelectedChanged(DomainViewModel d)
        {
            // Selection changes the result of both computed properties, so both names are raised.
            OnPropertyChanged("AnyDomainSelected");
            OnPropertyChanged("AreAllConnectionSettingsCorrect");
        }

        private void HandlePortValidationStatusChanged(ValidationResult portValidationResult)
        {
            PortValidationStatus = portValidationResult.Status;
        }

        private void HandleAddressValidationStatusChanged(ValidationResult addressValidationResult)
        {
            AddressValidationStatus = addressValidationResult.Status;
        }

        private Task<IList<SessionStatus>> TestSelectedDomainsConnection()
        {
            // Adapts the async test into the parameterless delegate that Task.Run expects.
            // Task.Run unwraps the returned task, so the await yields the status list itself.
            return TestDomainsConnectionAsync(_cancellationTokenSource.Token);
        }
        #endregion
    }
}
