/*
 * Edits one channel's settings: it holds the saved domain-to-device-id selection and the face
 * recognition settings model, and builds a TerritoriesTreeController once the view supplies its
 * tree. The tree is filled from the ParsecChannelList cache right away when that cache has
 * entries, or later from freshly received territory nodes, and IsTerritoriesDownloaded becomes
 * true whenever a tree is built. GetSettings and UpdateTerritories use the controller, so
 * SetTerritoriesTree must run before either of them.
 */
using GUISDK;
using GUISDK.Helpers;
using ParsecPlugin.Parsec;
using ParsecPlugin.Settings.ChannelSpecificSettings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ParsecPlugin
{
    internal class ChannelSpecificSettingsViewModel : BaseViewModel, IDisposable
    {
        private TerritoriesTreeController _territoriesTreeController;

        /// <summary>
        /// Saved selection from the loaded settings; it becomes the controller's starting
        /// selection, so leaves found in it come up checked.
        /// </summary>
        private readonly Dictionary<string, List<Guid>> _domainNameDeviceIdsDictionary;

        private readonly FaceRecognitionChannelSettingsViewModel _faceRecognitionChannelSettingsVm;

        public ChannelSpecificSettingsViewModel(ParsecChannelSpecificSettings settings)
        {
            _domainNameDeviceIdsDictionary = settings.DomainNameDeviceIdsDictionary;

            _faceRecognitionChannelSettingsVm = new FaceRecognitionChannelSettingsViewModel(settings.FaceRecognitionChannelSettings);
        }

        public FaceRecognitionChannelSettingsViewModel FaceRecognitionChannelSettingsVm => _faceRecognitionChannelSettingsVm;

        public bool IsTerritoriesDownloaded
        {
            get => NotifyPropertyGet(() => IsTerritoriesDownloaded);
            set => NotifyPropertySet(() => IsTerritoriesDownloaded, value);
        }
        
        public void Dispose()
        {
            _territoriesTreeController?.Dispose();
        }
        
        /// <summary>
        /// Any earlier controller is replaced by a new one, so each call starts again from the
        /// saved selection rather than from the user's current checks.
        /// </summary>
        public void SetTerritoriesTree(ExtendedTree territoriesTreeView)
        {
            _territoriesTreeController = new TerritoriesTreeController(territoriesTreeView, _domainNameDeviceIdsDictionary);

            if (!ParsecChannelList.IsEmpty)
            {
                LoadCachedTerritories();
            }
        }
        
        /// <summary>
        /// The domains are cached in ParsecChannelList before the tree is built, so a view created
        /// later can rebuild the tree from the cache through SetTerritoriesTree.
        /// </summary>
        public void UpdateTerritories(IList<TreeItemTerritory> territoryNodes)
        {
            ParsecChannelList.UpdateDomains(territoryNodes);

            _territoriesTreeController.BuildTree(territoryNodes);

            IsTerritoriesDownloaded = true;
        }
        
        public ParsecChannelSpecificSettings GetSettings()
        {
            // Only the dictionary is copied, not the device id lists inside it, so the returned
            // settings share those list objects with the controller.
            return new ParsecChannelSpecificSettings
            {
                DomainNameDeviceIdsDictionary = new Dictionary<string, List<Guid>>(_territoriesTreeController.SelectedDomainNameDeviceIdsDictionary),
                FaceRecognitionChannelSettings = FaceRecognitionChannelSettingsVm.GetSettings()
            };
        }
        
        private void LoadCachedTerritories()
        {
            // Cache entries with a null Domain are skipped; if none remain, no tree is built and
            // IsTerritoriesDownloaded keeps its value.
            var cdList = ParsecChannelList.GetEntries().Where(cachedDomain => cachedDomain.Domain != null)
                .Select(cachedDomain => cachedDomain.Domain).ToList();

            if (!cdList.Any())
            {
                return;
            }

            _territoriesTreeController.BuildTree(cdList);

            IsTerritoriesDownloaded = true;
        }
    }
}
