/*
 * Checkable leaf for one door or sensor, carrying the device id and the domain name that the tree
 * controller uses as the selection key when this leaf is checked or unchecked.
 */
using GUISDK.Controls.Trees.ViewModels.TreeViewModels;
using System;

namespace ParsecPlugin
{
    internal class TerritoryTreeElementViewModel : CheckableTreeViewModelWithIcon
    {
        private readonly string _domainName;

        private readonly Guid _deviceId;

        public TerritoryTreeElementViewModel(Guid deviceId, string name, string domainName,
            string imagePath)
            : base(name, imagePath)
        {
            _deviceId = deviceId;

            _domainName = domainName;
        }

        public string DomainName => _domainName;

        public Guid DeviceId => _deviceId;
    }
}
