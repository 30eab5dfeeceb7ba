/*
 * Backs the car group editor: it loads groups from the plate database cache into Groups, and lets
 * the user add, edit and delete them through five commands. Adding and editing both work on a
 * separate CarDatabaseGroupVm held in SelectedCarGroup while IsInEditMode is true, and SaveGroup
 * chooses between add and update by whether that item's Id is already in Groups. Each add, update
 * or delete is sent to the cache first, and the local Groups list changes only after that call
 * returns, with GroupsUpdated raised afterwards. Failed cache calls are logged, not rethrown, and
 * duplicate names are reported through ShowErrorInfo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Gardalor.GUI;

using GUISDK.Controls;
using GUISDK.Helpers;

using PlateRecognition.Client.Common;
using PlateRecognition.Common;

namespace PlateRecognition.Client.CarDatabase
{
    /// <summary>
    /// Вью-модель редактора групп
    /// </summary>
    internal class CarDatabaseGroupsEditorVm : BaseViewModel
    {
        /// <summary>
        /// Every load, add, update and remove of groups in this view model goes through this cache.
        /// </summary>
        private readonly PlateDatabaseClientCache _plateDatabaseClientCache;

        public CarDatabaseGroupsEditorVm(PlateDatabaseClientCache plateDatabaseClientCache)
        {
            // Starts empty, so the Count checks in DeleteGroup and OnCarGroupDoubleClick do not
            // meet null.
            SelectedCarGroupList = new List<CarDatabaseGroupVm>();
            _plateDatabaseClientCache = plateDatabaseClientCache;
            SaveGroupCommand = new RelayCommand((o) => SaveGroup(o));
            CancelEditingCommand = new RelayCommand((o) => CancelEditing(o));
            AddGroupCommand = new RelayCommand((o) => StartAddingGroupMode(o));
            DeleteGroupCommand = new RelayCommand((o) => DeleteGroup(o));
            EditGroupCommand = new RelayCommand((o) => EditGroup(o));
            Groups = new ObservableCollection<CarDatabaseGroupVm>();
        }

        /// <summary>
        /// Вызывается по завершению обновления групп
        /// </summary>
        public event Action GroupsUpdated;

        /// <summary>
        /// Вызывается по началу обновления групп
        /// </summary>
        public event Action GroupsUpdating;

        /// <summary>
        /// Вызывается когда производится редактирование группы
        /// </summary>
        public event Action<SolidColorBrush> ColorSetted;

        /// <summary>
        /// Вызывается когда нужно показать информацию об ошибке
        /// </summary>
        public event Action<string> ShowErrorInfo;

        /// <summary>
        /// Зажата ли клавиша Ctrl, чтобы разрешить множественное выделение в ListView
        /// </summary>
        public bool IsCtrlPressed { get; set; }

        /// <summary>
        /// Находится ли модель в режиме редактирования
        /// </summary>
        public bool IsInEditMode
        {
            get => NotifyPropertyGet(() => IsInEditMode);
            set => NotifyPropertySet(() => IsInEditMode, value);
        }

        /// <summary>
        /// Список выбранных для редактирования груп
        /// </summary>
        public List<CarDatabaseGroupVm> SelectedCarGroupList
        {
            get => NotifyPropertyGet(() => SelectedCarGroupList);
            private set => NotifyPropertySet(() => SelectedCarGroupList, value);
        }

        /// <summary>
        /// Выбранная группа
        /// </summary>
        public CarDatabaseGroupVm SelectedCarGroup
        {
            get => NotifyPropertyGet(() => SelectedCarGroup);
            set => NotifyPropertySet(() => SelectedCarGroup, value);
        }

        /// <summary>
        /// Список групп должен быть обновляемым
        /// </summary>
        public ObservableCollection<CarDatabaseGroupVm> Groups
        {
            get => NotifyPropertyGet(() => Groups);
            private set => NotifyPropertySet(() => Groups, value);
        }

        /// <summary>
        /// Редактировать группу
        /// </summary>
        public ICommand EditGroupCommand { get; }

        /// <summary>
        /// Удалить группу
        /// </summary>
        public ICommand DeleteGroupCommand { get; }

        /// <summary>
        /// Добавление новой группы
        /// </summary>
        public ICommand AddGroupCommand { get; }

        /// <summary>
        /// Отмена редактирования
        /// </summary>
        public ICommand CancelEditingCommand { get; }

        /// <summary>
        /// Сохранить результаты редактирования
        /// </summary>
        public ICommand SaveGroupCommand { get; }

        /// <summary>
        /// Отмена редактирования или создания, установка флага в положение, при котором список показывается
        /// </summary>
        public void CancelEditing(object o)
        {
            IsInEditMode = false;
            // Dropping SelectedCarGroup discards the working copy; the listed item itself was not
            // changed, because EditGroup and StartAddingGroupMode both edit a separate object.
            SelectedCarGroup = null;
        }

        /// <summary>
        /// Начало загрузки списка групп
        /// </summary>
        public void StartLoadingGroups()
        {
            // Runs the load without waiting for it; an exception that escapes LoadGroupsAsync is
            // logged here instead of going unobserved.
            Task.Run(
                  async () =>
                  {
                      try
                      {
                          await LoadGroupsAsync();
                      }
                      catch (Exception ex)
                      {
                          PlateRecognitionCommon.Logger.LogException(ex, "Failed to load group");
                      }
                  });
        }

        /// <summary>
        /// Загрузить список групп
        /// </summary>
        public async Task LoadGroupsAsync()
        {
            // The list is cleared before the request, so if the request fails the list stays empty
            // instead of keeping the previous groups.
            Groups.Clear();
            try
            {
                var groups = await _plateDatabaseClientCache.GetGroupsAsync();
                foreach (var carGroup in groups)
                {
                    // Each item gets its own double-click command whose can-execute check is false
                    // while Ctrl is held, so a double-click made during multi-selection does not
                    // open the editor.
                    var carDatabaseGroupVm = new CarDatabaseGroupVm(carGroup)
                    {
                        DoubleClickCommand = new RelayCommand(OnCarGroupDoubleClick, o => !IsCtrlPressed),
                    };
                    Groups.Add(carDatabaseGroupVm);
                }
            }
            catch (CarCommandLicenseException ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "LoadGroupsAsync"); 
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "LoadGroupsAsync");
            }
        }

        private void StartAddingGroupMode(object o)
        {
            // The fresh Guid keeps this item out of Groups, so SaveGroup later takes the add path
            // for it.
            var carGroup = new CarGroup(Guid.NewGuid(), string.Empty, -1);
            SelectedCarGroup = new CarDatabaseGroupVm(carGroup)
            {
                DoubleClickCommand = new RelayCommand(OnCarGroupDoubleClick, o2 => !IsCtrlPressed)
            };
            // Subscribers receive the starting colour as a brush before edit mode is switched on.
            var color = new SolidColorBrush(BrushColorIntConverterHelper.GetColorFromInt(SelectedCarGroup.ArgbColor));
            ColorSetted?.Invoke(color);
            IsInEditMode = true;
        }

        private async Task DeleteGroupAsync(Guid groupIdToRemove)
        {
            // Lookup is by id, not by reference; an id that is no longer in Groups is skipped
            // without a server call.
            var group = Groups.FirstOrDefault(a => a.Id == groupIdToRemove);
            if (group == null)
            {
                return;
            }

            // The server call receives a CarGroup rebuilt from the item's current field values.
            var carGroup = new CarGroup(group.Id, group.ExternalId, group.ExternalSysId, group.Name, group.ArgbColor, group.IsAlarm, group.IsBarrierAccess);
            try
            {
                // The item is removed locally only after the server call returns; if the call
                // throws, the group stays listed and GroupsUpdated is not raised.
                await _plateDatabaseClientCache.RemoveGroupAsync(carGroup);
                Groups.Remove(group);
                GroupsUpdated?.Invoke();
            }
            catch (CarCommandLicenseException ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "DeleteGroup");
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException( ex, "DeleteGroup");
            }
        }

        /// <summary>
        /// Edit mode is left and GroupsUpdating raised before anything is saved. GroupsUpdated
        /// comes only from AddNewGroup or UpdateGroupAsync on success, so a duplicate name or a
        /// failed call raises GroupsUpdating with no matching GroupsUpdated.
        /// </summary>
        private async void SaveGroup(object o)
        {
            IsInEditMode = false;

            GroupsUpdating?.Invoke();

            // ReSharper disable once PossibleNullReferenceException
            var isNewGroup = Groups.FirstOrDefault(a => a.Id == SelectedCarGroup.Id) == null;

            // Snapshot of the edited values sent to the server; the callees still read
            // SelectedCarGroup afterwards for the item they add or copy back into.
            var carGroup = new CarGroup(
                SelectedCarGroup.Id,
                SelectedCarGroup.ExternalId,
                SelectedCarGroup.ExternalSysId,
                SelectedCarGroup.Name,
                SelectedCarGroup.ArgbColor,
                SelectedCarGroup.IsAlarm,
                SelectedCarGroup.IsBarrierAccess);

            try
            {
                if (isNewGroup)
                {
                    await AddNewGroup(carGroup);
                }
                else
                {
                    await UpdateGroupAsync(carGroup);
                }
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "Failed to save group"); 
            }
        }

        private async void DeleteGroup(object o)
        {
            var infoString = "";
            // With nothing selected the command does nothing, not even a prompt.
            if (SelectedCarGroupList.Count == 0)
            {
                return;
            }
            else if (SelectedCarGroupList.Count == 1)
            {
                // For a single selection the message names SelectedCarGroup, not the list's one
                // entry.
                infoString = string.Format(Localization.Strings.AutoVPRSPlugin.CarCatalog.SureRemoveGroup, SelectedCarGroup.Name);
            }
            else if (SelectedCarGroupList.Count > 1)
            {
                // For two or more selections the message shows only the count, for example 3.
                infoString = string.Format(Localization.Strings.AutoVPRSPlugin.CarCatalog.SureRemoveCatalogAll, SelectedCarGroupList.Count);
            }

            // The prompt is shown over the active window; declining leaves every group untouched.
            bool response = McMessageBox.ConfirmDlg(AncestorHelper.FindActiveWindow(), infoString);
            if (!response)
            {
                return;
            }

            try
            {
                // Each selected group is removed by its own id, taken from a snapshot of
                // SelectedCarGroupList, so the view updating that list does not affect the pass.
                foreach (var selectedGroup in SelectedCarGroupList.ToList())
                {
                    // Groups are deleted one at a time; DeleteGroupAsync logs its own failures, so
                    // a failed group does not stop the loop from moving on to the next.
                    await DeleteGroupAsync(selectedGroup.Id);
                }
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "Failed to delete group");
            }
        }

        private void OnCarGroupDoubleClick(object obj)
        {
            // Editing opens only when exactly one group is selected, so a double-click inside a
            // multi-selection is ignored.
            if (SelectedCarGroupList.Count == 1)
            {
                EditGroup(obj);
            }
        }

        private void EditGroup(object o)
        {
            // The current selection is captured before SelectedCarGroup is replaced by the working
            // copy.
            CarDatabaseGroupVm editingGroup = SelectedCarGroup;
            if (editingGroup == null)
            {
                return;
            }

            // The copy wraps the same CarGroup but takes the four editable values from the
            // selected item, so editor changes stay off the listed item until UpdateGroupAsync
            // copies them back.
            SelectedCarGroup = new CarDatabaseGroupVm(editingGroup.CarGroup)
            {
                Name = editingGroup.Name, ArgbColor = editingGroup.ArgbColor, IsAlarm = editingGroup.IsAlarm, IsBarrierAccess = editingGroup.IsBarrierAccess,
                    DoubleClickCommand = new RelayCommand(OnCarGroupDoubleClick, o2 => !IsCtrlPressed)
            };

            var color = new SolidColorBrush(BrushColorIntConverterHelper.GetColorFromInt(SelectedCarGroup.ArgbColor));
            ColorSetted?.Invoke(color);
            IsInEditMode = true;
        }

        private async Task AddNewGroup(CarGroup carGroup)
        {
            try
            {
                // Names are compared with ==, which is case-sensitive: with "Trucks" listed, a new
                // "Trucks" is rejected and nothing is sent, but "trucks" is accepted. The group's
                // own Id is excluded, so keeping a name unchanged is not a clash.
                if (Groups.Any(gr => gr.Name == carGroup.Name && gr.Id != carGroup.Id))
                {
                    ShowErrorInfo?.Invoke(Localization.Strings.AutoVPRSPlugin.CarCatalog.ErorrTheSameGroupName);
                    // On rejection SelectedCarGroup is kept, while SaveGroup has already switched
                    // edit mode off.
                    return;
                }

                await _plateDatabaseClientCache.AddGroupAsync(carGroup);

                // The working item itself, not the CarGroup sent to the server, joins the list, so
                // the double-click command set in StartAddingGroupMode comes with it.
                Groups.Add(SelectedCarGroup);

                SelectedCarGroup = null;

                GroupsUpdated?.Invoke();
            }
            catch (CarCommandLicenseException ex)
            {
                PlateRecognitionCommon.Logger.LogException( ex, "AddNewGroupAsync");
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException( ex, "AddNewGroupAsync");
            }
        }

        private async Task UpdateGroupAsync(CarGroup carGroup)
        {
            try
            {
                if (Groups.Any(gr => gr.Name == carGroup.Name && gr.Id != carGroup.Id))
                {
                    ShowErrorInfo?.Invoke(Localization.Strings.AutoVPRSPlugin.CarCatalog.ErorrTheSameGroupName);
                    return;
                }

                // The listed item is found by the working copy's Id; if no listed item has that
                // Id, nothing is sent to the server.
                var removedGroup = Groups.FirstOrDefault(a => a.Id == SelectedCarGroup.Id);

                if (removedGroup == null)
                {
                    return;
                }

                await _plateDatabaseClientCache.UpdateGroupAsync(carGroup);

                // The listed item is changed only after the server accepts the update; if the
                // update fails, the list keeps the old values.
                removedGroup.ArgbColor = SelectedCarGroup.ArgbColor;
                removedGroup.IsAlarm = SelectedCarGroup.IsAlarm;
                removedGroup.IsBarrierAccess = SelectedCarGroup.IsBarrierAccess;
                // Only these four fields are copied back; the listed item's ExternalId and
                // ExternalSysId stay as they were.
                removedGroup.Name = SelectedCarGroup.Name;
                // Clearing the selection ends the edit once its values have been merged into the
                // listed item.
                SelectedCarGroup = null;

                GroupsUpdated?.Invoke();
            }
            catch (CarCommandLicenseException ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "UpdateGroupAsync");
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException( ex, "UpdateGroupAsync");
            }
        }
    }
}
