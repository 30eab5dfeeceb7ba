/*
 * Builds a tree of networks, their servers and the servers' drivers, with child drivers nested
 * recursively, then restores checked drivers from DriverFilterSettings and collects the IDs of
 * checked driver nodes. Network and server nodes are created with the driver flag false and
 * Guid.Empty, so only driver nodes carry real IDs and can count as selected or be matched against
 * AllowedDevices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GUISDK;
using GUISDK.Controls.Trees.ViewModels.RusGuard;
using static Localization.Strings.Plugins.Integration.RusGuard.Settings;

namespace MiteNo
{
	internal class NetworkTreeViewBuilder
	{
		private readonly TreeViewModel _root;
		private NetworkTreeViewModel _header;

		public NetworkTreeViewBuilder(TreeViewModel root)
		{
			_root = root;
		}

		public void BuildTree(IEnumerable<NetworkViewModel> networks, DriverFilterSettings driverFilterSettings)
		{
			// A null source leaves _header null, so AreAllNetworkDriversAllowed reports false.
			if (networks == null)
				return;

			var headerName = ChannelSettingsTab.AllowAllDevices;
			_header = new NetworkTreeViewModel(headerName);
			_root.Children.Add(_header);
			foreach (var network in networks)
			{
				// Labelled by gateway URL.
				var netNode = new NetworkTreeViewModel(network.NetworkInfo.GatewayUrl, false, default(Guid));
				_header.Children.Add(netNode);

				foreach (var server in network.Servers)
				{
					var serverNode = new NetworkTreeViewModel(server.ServerInfo.Url, false, default(Guid));
					netNode.Children.Add(serverNode);

					AddDrivers(server.Drivers, serverNode.Children);
				}
			}

			_root.SetExpandRecursiveFromParent(true);
			// Runs after all nodes exist because the restore walks the finished tree.
			SetSelectedDrivers(driverFilterSettings);
		}

		public bool AreAllNetworkDriversAllowed
		{
			get { return _header?.IsChecked == true; }
		}

		public IEnumerable<Guid> GetSelectedDrivers(TreeViewModel parent = null)
		{
			// The default starts from _root; the result is a lazy query, and the cast in Select
			// holds because the predicate admits only NetworkTreeViewModel driver nodes.
			if (parent == null)
				return GetSelectedDrivers(_root);

			return
				parent.GetNodesByPredicate(
					treeVm =>
					{
						var vm = treeVm as NetworkTreeViewModel;
						return vm != null && vm.IsChecked == true && vm.IsDriver;
					}, false)
					.Select(item => ((NetworkTreeViewModel) item).Id);
		}

		private static void AddDrivers(IEnumerable<DriverViewModel> drivers, ChildNodeCollection parentDriveChilds)
		{
			foreach (var driver in drivers)
			{
				var driverFullInfo = driver.DriverFullInfo;
				var driverId = driverFullInfo.Id;
				var driverNode = new NetworkTreeViewModel(driverFullInfo.Name, true, driverId);
				parentDriveChilds.Add(driverNode);
				// Recursion ends at a driver whose ChildDrivers is null or empty, so depth follows
				// the driver nesting.
				if (driver.ChildDrivers != null && driver.ChildDrivers.Count > 0)
				{
					AddDrivers(driver.ChildDrivers, driverNode.Children);
				}
			}
		}

		private void SetSelectedDrivers(DriverFilterSettings driverFilterSettings, TreeViewModel parent = null)
		{
			if (driverFilterSettings.AllowAllDevices)
			{
				_header.IsChecked = true;
			}
			else
			{
				if (parent == null)
				{
					SetSelectedDrivers(driverFilterSettings, _root);
				}
				else
				{
					foreach (var child in parent.Children)
					{
						var networkChild = child as NetworkTreeViewModel;
						if (networkChild != null)
						{
							// A matching driver is checked and its subtree skipped; anything else
							// is descended into, so a listed child driver under an unlisted parent
							// driver is still checked; children that are not NetworkTreeViewModel
							// are ignored.
							if (networkChild.IsDriver && driverFilterSettings.AllowedDevices.Contains(networkChild.Id))
								networkChild.IsChecked = true;
							else
								SetSelectedDrivers(driverFilterSettings, networkChild);
						}
					}
				}
			}
		}
	}
}
