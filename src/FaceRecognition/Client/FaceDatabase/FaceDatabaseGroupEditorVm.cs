/*
 * View model for editing face database groups: it keeps an observable list of group view models
 * built from FaceDatabaseClientCache, tracks the selected group and passes it to a color picker,
 * and exposes commands to add, save, refresh and export groups. Edits are written back lazily:
 * changing the selection, refreshing or the save command calls SaveGroupAsync, which sends the
 * selected group only if it is flagged as modified. Every item put into Groups has its
 * GroupDeleting event wired to OnGroupDeleting, and FillGroups, delete and update keep that
 * subscription in step as items leave or are rebuilt. Add, delete and update raise GroupsUpdated,
 * and a duplicate group name raises ShowErrorInfo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Gardalor.GUI;
using FaceRecognition.Client.Common;
using FaceRecognition.Client.FaceDatabase.ColorPicker;
using FaceRecognition.Common;
using GUISDK.Controls;
using GUISDK.Helpers;
using Localization.Strings;

namespace FaceRecognition.Client.FaceDatabase
{
    using FaceRecognitionPlugin = Localization.Strings.FaceRecognitionPlugin;

    internal class FaceDatabaseGroupEditorVm : BaseViewModel
    {
        private readonly FaceDatabaseClientCache _faceDatabaseCache;

        public FaceDatabaseGroupEditorVm(FaceDatabaseClientCache faceDatabaseCache)
        {
            _faceDatabaseCache = faceDatabaseCache;

            SaveGroupCommand = new RelayCommand(SaveGroupAsync);
            AddGroupCommand = new RelayCommand(AddNewGroupAsync);
            UpdateGroupsCommand = new RelayCommand(UpdateGroupsListAsync);
            ExportFaceGroupsReportCommand = new RelayCommand(ExportFaceGroupsReportAsync);
            Groups = new ObservableCollection<FaceDatabaseGroupVm>();
            ColorPickerVm = new ColorPickerForGroupsVm();
        }

        /// <summary>
        /// GroupsUpdated fires after a group is added, deleted or updated; ShowErrorInfo carries
        /// the localized duplicate-name message.
        /// </summary>
        public event Action GroupsUpdated;
        public event Action<string> ShowErrorInfo;

        public FaceDatabaseGroupVm SelectedFaceGroup
        {
            get => NotifyPropertyGet(() => SelectedFaceGroup);
            set
            {
                // The pending save is queued before the new value is stored, and SaveGroupAsync
                // reads SelectedFaceGroup, so which group it saves depends on whether the delegate
                // runs before NotifyPropertySet.
                Invoking.BeginInvokeIfRequired(async () => 
                {
                    await SaveGroupAsync(); 
                    return;
                });
                
                NotifyPropertySet(() => SelectedFaceGroup, value);
                // Keeps the color picker pointed at the same group as the editor.
                ColorPickerVm.SelectedFaceGroup = SelectedFaceGroup;
            }
        }

        public ObservableCollection<FaceDatabaseGroupVm> Groups
        {
            get => NotifyPropertyGet(() => Groups);
            private set => NotifyPropertySet(() => Groups, value);
        }

        public ColorPickerForGroupsVm ColorPickerVm
        {
            get => NotifyPropertyGet(() => ColorPickerVm);
            set => NotifyPropertySet(() => ColorPickerVm, value);
        }

        public ICommand AddGroupCommand { get; }
        public ICommand SaveGroupCommand { get; }
        public ICommand UpdateGroupsCommand { get; }
        public ICommand ExportFaceGroupsReportCommand { get; }

        /// <summary>
        /// Command entry point: async void cannot be awaited, so exceptions are caught and logged
        /// here instead of escaping to the dispatcher.
        /// </summary>
        public async void SaveGroupAsync(object o)
        {
            try
            {
                await SaveGroupAsync();
            }
            catch (Exception exception)
            {
                LogManager.LogException(exception, "Error while saving group");
            }
        }

        public async Task SaveGroupAsync()
        {
            if (SelectedFaceGroup == null)
                return;

            if (!SelectedFaceGroup.IsModified)
                return;

            // The flag is cleared before the save, so a rejected save is not retried on the next
            // selection change; a failed save sets it again.
            SelectedFaceGroup.IsModified = false;

            // Rebuilds the domain object from the view model's current fields, which is the shape
            // the cache update expects.
            var faceGroup = new FaceGroup(SelectedFaceGroup.Id, SelectedFaceGroup.ExternalId,
                SelectedFaceGroup.Name, SelectedFaceGroup.Color, SelectedFaceGroup.IsAlarm, "");

            await UpdateGroupAsync(faceGroup);
        }

        /// <summary>
        /// With needUpdateCache true, the cache is refreshed before groups and records are read,
        /// and then the whole list is rebuilt.
        /// </summary>
        public async Task UpdateGroupsListAsync(bool needUpdateCache = false)
        {
            var groups = await GetGroupsAsync(needUpdateCache);
            
            var records = await _faceDatabaseCache.GetRecordsAsync();
            FillGroups(groups, records.Values);
        }

        public void UpdateGroupsFacesCounter(GroupsAttachEventArgs eventArgs)
        {
            if (eventArgs == null)
                return;

            var modifiedGroup = eventArgs.Group;
            var isAttached = eventArgs.IsAttached;
            
            // Groups not shown in the list are ignored; otherwise the count moves by exactly one
            // per attach or detach event.
            var existedGroup = Groups.FirstOrDefault(g => g.Id == modifiedGroup.Id);
            if (existedGroup == null)
                return;

            if (isAttached)
            {
                existedGroup.FaceCount++;
            }
            else
            {
                existedGroup.FaceCount--;
            }
        }

        private async void UpdateGroupsListAsync(object o)
        {
            try
            {
                // Pending edits are saved first so the reload from the refreshed cache does not
                // discard them.
                await SaveGroupAsync();
                await UpdateGroupsListAsync(true);
            }
            catch (Exception exception)
            {
                LogManager.LogException(exception, "Error while loading groups");
            }
        }
        
        private async void OnGroupDeleting(FaceDatabaseGroupVm selectedFaceGroup)
        {
            try
            {
                // Selecting the group first lets DeleteGroupAsync work on SelectedFaceGroup, and
                // the setter also saves any pending edit.
                SelectedFaceGroup = selectedFaceGroup;
                await DeleteGroupAsync();
            }
            catch
            {
                LogManager.LogError("Error while deleting group");
            }
        }

        private async void AddNewGroupAsync(object o)
        {
            try
            {
                // The default color is parsed from a hex string and converted to the int form
                // FaceGroup stores.
                var groupColor = BrushColorIntConverterHelper.GetIntFromColor(
                    ColorStringToBrushConverter.Convert("#FF5C00").Color);
                
                var faceGroup = new FaceGroup(Guid.NewGuid(), string.Empty, 
                    string.Empty, groupColor, false, "");

                // The new group's name is empty, so adding is refused whenever a listed group
                // already has an empty name.
                if (Groups.Any(gr => gr.Name == faceGroup.Name && gr.Id != faceGroup.Id))
                {
                    ShowErrorInfo?.Invoke(Localization.Strings.AutoVPRSPlugin.CarCatalog
                        .ErorrTheSameGroupName);

                    return;
                }

                // The cache is updated before the local list, so a failed add leaves Groups
                // unchanged.
                await _faceDatabaseCache.AddGroupsAsync(new List<FaceGroup> { faceGroup });

                SelectedFaceGroup = new FaceDatabaseGroupVm(faceGroup);
                SelectedFaceGroup.GroupDeleting += OnGroupDeleting;
                // New groups go to the top rather than into name order; the next FillGroups sorts
                // them.
                Groups.Insert(0, SelectedFaceGroup);
                GroupsUpdated?.Invoke();
            }
            catch (Exception exception)
            {
                LogManager.LogException(exception, "Error while adding group");
            }
        }
        
        private async Task<List<FaceGroup>> GetGroupsAsync(bool needUpdateCache)
        {
            if (needUpdateCache)
                await _faceDatabaseCache.UpdateCacheAsync();

            return await _faceDatabaseCache.GetGroupsAsync();
        }

        private async Task DeleteGroupAsync()
        {
            var faceGroup = SelectedFaceGroup;
            if (faceGroup == null)
                return;

            // The user must confirm; declining leaves both the cache and the list unchanged.
            var result = McMessageBox.ConfirmDlg(AncestorHelper.FindActiveWindow(),
                string.Format(FaceRecognitionPlugin.Catalog.SureRemoveGroup, faceGroup.Name));

            if (result == false)
                return;

            var group = Groups.FirstOrDefault(a => a.Id == faceGroup.Id);
            if (group == null)
                return;

            try
            {
                await _faceDatabaseCache.RemoveGroupsAsync(new List<Guid> { group.Id });

                // Unsubscribing before removal stops the discarded item from calling back into
                // this view model.
                group.GroupDeleting -= OnGroupDeleting;
                Groups.Remove(group);
                GroupsUpdated?.Invoke();
                // Selection falls back to the first remaining group, or null when the list is
                // empty.
                SelectedFaceGroup = Groups.FirstOrDefault();
            }
            catch (Exception exception)
            {
                LogManager.LogException(exception, "Error while deleting face database group");
            }
        }

        private async Task UpdateGroupAsync(FaceGroup faceGroup)
        {
            try
            {
                // A name already used by another group is rejected: the cache is not updated and
                // the list is reloaded from the cache, which replaces the edited item with fresh
                // view models.
                if (Groups.Any(gr => gr.Name == faceGroup.Name && gr.Id != faceGroup.Id))
                {
                    ShowErrorInfo?.Invoke(Localization.Strings.AutoVPRSPlugin.CarCatalog
                        .ErorrTheSameGroupName);
                    
                    await UpdateGroupsListAsync();
                }
                else
                {
                    await _faceDatabaseCache.UpdateGroupsAsync(new List<FaceGroup> { faceGroup });
                }

                if (SelectedFaceGroup == null)
                    return;

                // After a reload SelectedFaceGroup may be a rebuilt instance, so the list item is
                // looked up by id before copying values onto it.
                var group = Groups.FirstOrDefault(a => a.Id == SelectedFaceGroup.Id);
                if (group == null)
                    return;

                // Removing before adding leaves exactly one subscription whether or not the
                // handler was already attached.
                SelectedFaceGroup.GroupDeleting -= OnGroupDeleting;
                SelectedFaceGroup.GroupDeleting += OnGroupDeleting;

                group.Color = SelectedFaceGroup.Color;
                group.IsAlarm = SelectedFaceGroup.IsAlarm;
                group.Name = SelectedFaceGroup.Name;
                GroupsUpdated?.Invoke();
            }
            catch (Exception exception)
            {
                // The lookup is by id, so the flag lands on the item currently in the list even if
                // it was rebuilt.
                var failedGroup = Groups.FirstOrDefault(a => a.Id == faceGroup.Id);
                if (failedGroup != null)
                    failedGroup.IsModified = true;

                LogManager.LogException(exception, "Error while updating face database group");
            }
        }

        private void FillGroups(IReadOnlyCollection<FaceGroup> groups, 
            IReadOnlyCollection<FaceRecord> records)
        {
            // The selected id is kept so the same group can be reselected after the list is
            // rebuilt; Guid.Empty stands for no selection.
            var selectedFaceGroupId = SelectedFaceGroup != null ? SelectedFaceGroup.Id : Guid.Empty;
            
            foreach (var faceDatabaseGroupVm in Groups)
            {
                // Old items are unsubscribed before clearing so they cannot raise deletions after
                // being dropped.
                faceDatabaseGroupVm.GroupDeleting -= OnGroupDeleting;
            }

            Groups.Clear();

            // With null input the list stays empty and the selection is left as it was.
            if (groups == null)
                return;

            foreach (var group in groups
                .OrderBy(group => group.Name)
                .Select(faceGroup => new FaceDatabaseGroupVm(faceGroup)))
            {
                Groups.Add(group);
                group.GroupDeleting += OnGroupDeleting;
            }
            
            foreach (var group in Groups)
            {
                // Each record counts once for every group whose id is in its Groups, e.g. records
                // A in {g1, g2} and B in {g1} give g1 = 2 and g2 = 1.
                group.FaceCount = records.Count(r => r.Groups.Select(faceGroup => faceGroup.Id)
                    .Contains(group.Id));
            }

            // Reselects the previously selected group by id, else the first group, else null.
            SelectedFaceGroup = Groups.FirstOrDefault(group => group.Id == selectedFaceGroupId)
                ?? Groups.FirstOrDefault();
        }

        private async void ExportFaceGroupsReportAsync(object obj)
        {
            try
            {
                var faceGroupsReportExporter = new FaceGroupsReportExporter();
                var records = await _faceDatabaseCache.GetRecordsAsync();
                // The report receives the current list items plus the total number of records in
                // the cache.
                await faceGroupsReportExporter.ExportReportAsync(Groups, records.Count);
            }
            catch (Exception exception)
            {
                LogManager.LogException(exception, "Error while exporting face groups report");
            }
        }
    }
}
