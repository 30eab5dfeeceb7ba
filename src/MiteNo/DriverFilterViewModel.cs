/*
 * Loads the network, device-server and driver hierarchy from a service client into view models,
 * hands it to a tree builder, and then reads the user's choice back as a DriverFilterSettings.
 * LoadDriverFilterViewModelAsync must run first, so that BuildTree passes the loaded networks and
 * the saved settings to the builder. GetDriverFilterSettings uses the builder that BuildTree
 * stored, so it must come after that call. Each DriverViewModel starts selected when its id is in
 * the saved AllowedDevices list. The result takes its all-allowed flag and its selected drivers
 * from the builder, not from the view models.
 */
using GUISDK.Helpers;
using CalraTec;
using SyteLin.BeltaNo.DAL.Entities.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MiteNo
{
    internal class DriverFilterViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by LoadDriverFilterViewModelAsync and null until then.
        /// </summary>
        private List<NetworkViewModel> _networks;
        /// <summary>
        /// Flat list of every driver view model created while loading, kept next to the nested
        /// tree.
        /// </summary>
        private readonly List<DriverViewModel> _allDrivers = new List<DriverViewModel>();

        private NetworkTreeViewBuilder _networksTreeBuilder;

        private DriverFilterSettings _driverFilterSettings;

        public bool AllowAll
        {
            get { return NotifyPropertyGet(() => AllowAll); }
            set { NotifyPropertySet(() => AllowAll, value); }
        }

        public void BuildTree(NetworkTreeViewBuilder networksTreeBuilder)
        {
            _networksTreeBuilder = networksTreeBuilder;
            _networksTreeBuilder.BuildTree(_networks, _driverFilterSettings);
        }

        public DriverFilterSettings GetDriverFilterSettings()
        {
            // The returned settings are a new object built from the builder's current state, so
            // _driverFilterSettings is not reused here.
            var settings = new DriverFilterSettings {AllowAllDevices = _networksTreeBuilder.AreAllNetworkDriversAllowed};
            var selectedDrivers = _networksTreeBuilder.GetSelectedDrivers(null);
            settings.AllowedDevices.AddRange(selectedDrivers);
            return settings;
        }

        public async Task LoadDriverFilterViewModelAsync(DriverFilterSettings driverFilterSettings,
            RusGuardClient authorizedClient)
        {
            _driverFilterSettings = driverFilterSettings;
            // The result is stored only after every network, server and driver request has
            // finished.
            _networks = await GetNetworksAsync(authorizedClient, driverFilterSettings, _allDrivers);
        }

        private static async Task<List<NetworkViewModel>> GetNetworksAsync(LNetworkServiceClient client,
            DriverFilterSettings driverFilterSettings, ICollection<DriverViewModel> allDriverViewModels)
        {
            var networkViewModels = new List<NetworkViewModel>();

            // Requests run one after another: one for the network list, one per network for its
            // servers, and one per device server for its drivers.
            var getAllNetsResponse = await client.GetAllNetsAsync();
            foreach (var network in getAllNetsResponse.GetAllNetsResult)
            {
                var netViewModel = new NetworkViewModel(network);
                networkViewModels.Add(netViewModel);

                var getNetServersResponse = await client.GetNetServersAsync(network.Id.ToString());
                // Only servers of type DeviceServer are kept; other server types get no view model
                // and no driver request.
                var servers = getNetServersResponse.GetNetServersResult.Where(s => s.ServerType == ServerType.DeviceServer);
                foreach (var server in servers)
                {
                    var serverViewModel = new ServerViewModel(server);
                    netViewModel.Servers.Add(serverViewModel);

                    var getServerDriversFullInfoResponse =
                        await client.GetServerDriversFullInfoAsync(server.Id.ToString(), null);
                    var driverFullInfos = getServerDriversFullInfoResponse.GetServerDriversFullInfoResult;
                    // Drivers with no ParentId are the roots, and AddDrivers finds their
                    // descendants in the same array.
                    var firstLvlDrivers = driverFullInfos.Where(d => d.ParentId == null);
                    AddDrivers(driverFilterSettings, allDriverViewModels, firstLvlDrivers, serverViewModel.Drivers, driverFullInfos);
                }
            }
            return networkViewModels;
        }

        /// <summary>
        /// Builds the driver tree depth first. Each driver is appended to the flat list and to its
        /// parent's child list, and then its children are added beneath it; they are found by
        /// scanning the whole array for a matching ParentId. For example, root A, then B with
        /// parent A and C with parent B, give server Drivers [A], A.ChildDrivers [B],
        /// B.ChildDrivers [C], and the flat list A, B, C.
        /// </summary>
        private static void AddDrivers(DriverFilterSettings driverFilterSettings, ICollection<DriverViewModel> allDriverViewModels, IEnumerable<LDriverFullInfo> firstLvlDrivers, ICollection<DriverViewModel> parentDriveChilds, LDriverFullInfo[] allDrivers)
        {
            foreach (var info in firstLvlDrivers)
            {
                // The recursion runs only for drivers that are added, so a skipped driver also
                // drops all of its descendants.
                if (string.IsNullOrWhiteSpace(info.Name))
                    continue; //Пропуск устройства с пустым именем.
                var guid = info.Id;
                var driverView = new DriverViewModel(info)
                {
                    IsSelected = driverFilterSettings.AllowedDevices.Contains(guid)
                };
                allDriverViewModels.Add(driverView);
                parentDriveChilds.Add(driverView);

                var childDrivers = allDrivers.Where(d => d.ParentId == info.Id);
                AddDrivers(driverFilterSettings, allDriverViewModels, childDrivers, driverView.ChildDrivers,
                    allDrivers);
            }
        }
    }

    internal class DriverViewModel
    {
        public DriverViewModel(LDriverFullInfo driverFullInfo)
        {
            DriverFullInfo = driverFullInfo;
            ChildDrivers = new List<DriverViewModel>();
        }

        public LDriverFullInfo DriverFullInfo { get; private set; }

        public List<DriverViewModel> ChildDrivers { get; set; }

        public bool IsSelected { get; set; }
    }

    internal class NetworkViewModel
    {
        public NetworkViewModel(LNetInfo networkInfo)
        {
            NetworkInfo = networkInfo;
            Servers = new List<ServerViewModel>();
        }

        public LNetInfo NetworkInfo { get; private set; }


        public List<ServerViewModel> Servers { get; private set; }
    }

    internal class ServerViewModel
    {
        public ServerViewModel(LServerInfo serverInfo)
        {
            ServerInfo = serverInfo;
            Drivers = new List<DriverViewModel>();
        }

        public LServerInfo ServerInfo { get; private set; }

        public List<DriverViewModel> Drivers { get; private set; }
    }
}
