/*
 * Edits which groups the car in the data context belongs to, and manages the group list. A
 * check-box combo holds one GroupItem per database group, checked when the car's group ids contain
 * that group. Apply copies the checked ids back into the car and raises ApplyHandler. The
 * management dialog's result is diffed into additions, updates and deletions, which are sent to
 * the server and mirrored in the local group cache; the combo is then rebuilt and
 * GroupsChangedHandler is raised. The constructor leaves the combo empty, so Update must be called
 * to fill it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Database;
using AutoVPRSPlugin.Core.Commands;
using AutoVPRSPlugin.Core.Commands.Database;
using PlateRecognition.Client.Common;
using PlateRecognition.Common.Database;
using Gardalor;

namespace PlateRecognition.Client.FileWindow
{
    public partial class MetaInfoControl : IUpdateable
    {
        /// <summary>
        /// Bound as the combo's source in the constructor; Update clears and refills it, and the
        /// field itself is never replaced.
        /// </summary>
        private readonly ComboWithCheckBoxesItems<GroupItem> _gbItems =
            new ComboWithCheckBoxesItems<GroupItem>();

        /// <summary>
        /// The car being edited, or null when the data context is not a car.
        /// </summary>
        private DbCar _person;

        private bool _isModifyModeOn;

        /// <summary>
        /// Setting it also enables or disables the extra panel and the Apply button, so Apply can
        /// be clicked only while a car is set.
        /// </summary>
        public bool IsModifyModeOn
        {
            get { return _isModifyModeOn; }
            set
            {
                SpAdditional.IsEnabled = value;
                BApply.IsEnabled = value;
                _isModifyModeOn = value;
            }
        }

        public event EventHandler ApplyHandler;
        public event EventHandler GroupsChangedHandler;

        public MetaInfoControl()
        {
            InitializeComponent();
            IsModifyModeOn = false;
            CbGroups.ItemsSource = _gbItems;
        }

        /// <summary>
        /// A non-car context unchecks every group; otherwise the checks follow the car's group ids.
        /// SetText is called after the checks change so the combo's text matches them.
        /// </summary>
        private void UserControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _person = e.NewValue as DbCar;
            if (_person == null)
            {
                IsModifyModeOn = false;

                foreach (var groupItem in _gbItems)
                    groupItem.IsSelected = false;
                CbGroups.SetText();

                return;
            }

            foreach (var groupItem in _gbItems)
                groupItem.IsSelected = _person.GroupsIds.Contains(groupItem.Group.Id);
            CbGroups.SetText();


            IsModifyModeOn = true;
        }

        /// <summary>
        /// The id list is rebuilt from scratch in combo order, so unchecked groups are dropped. The
        /// car object is changed in place, and saving is left to ApplyHandler subscribers.
        /// </summary>
        private void BApplyClick(object sender, RoutedEventArgs e)
        {
            _person.GroupsIds.Clear();
            foreach (var groupItem in _gbItems)
            {
                if (groupItem.IsSelected)
                    _person.GroupsIds.Add(groupItem.Group.Id);
            }

            if (ApplyHandler != null)
                ApplyHandler(sender, e);
        }

        /// <summary>
        /// Reloads the groups from DbClient. Each item is checked from the current car's ids, or
        /// unchecked when there is no car.
        /// </summary>
        public void Update()
        {
            _gbItems.Clear();

            List<DBGroup> groups = DbClient.GetGroups();
            if (_person == null)
            {
                foreach (DBGroup dbgroup in groups)
                    _gbItems.Add(new GroupItem(dbgroup, false));
            }
            else
            {
                foreach (DBGroup dbgroup in groups)
                    _gbItems.Add(new GroupItem(dbgroup, _person.GroupsIds.Contains(dbgroup.Id)));
            }
            CbGroups.SetText();
        }

        /// <summary>
        /// Old and new groups are matched with DBGroup equality through IndexOf and Contains. A
        /// group is updated when its name, color, alarm flag or barrier-access flag differs. Any
        /// old group missing from the dialog's result is deleted.
        /// </summary>
        private void GroupManageClick(object sender, RoutedEventArgs e)
        {
            var groupManagement = new GroupManagement();
            groupManagement.Initialize(DbClient.GetGroups());
            bool? showDialogRes = groupManagement.ShowDialog();

            if (true == showDialogRes && groupManagement.Result != null)
            {
                List<DBGroup> oldGroups = DbClient.GetGroups();
                List<DBGroup> newGroups = groupManagement.Result;
                List<DBGroup> toAdd = new List<DBGroup>();
                List<DBGroup> toUpdate = new List<DBGroup>();

                foreach (var newGroup in newGroups)
                {
                    int oldGroupIndex = oldGroups.IndexOf(newGroup);
                    if (oldGroupIndex == -1)
                        toAdd.Add(newGroup);
                    else
                    {
                        if (newGroup.Name != oldGroups[oldGroupIndex].Name ||
                            newGroup.GetNativeColor() != oldGroups[oldGroupIndex].GetNativeColor() ||
                            newGroup.IsAlarm != oldGroups[oldGroupIndex].IsAlarm ||
                            newGroup.IsBarrierAccess != oldGroups[oldGroupIndex].IsBarrierAccess)
                            toUpdate.Add(newGroup);
                    }
                }

                List<Guid> toDel = oldGroups.Where(gr => !newGroups.Contains(gr)).Select(gr => gr.Id).ToList();

                // Nothing changed, so no server call is made.
                if (toDel.Count + toAdd.Count + toUpdate.Count == 0)
                    return;

                bool opResult = false;
                var dialog = new WaitDialog(true);
                // Steps run in order: add, update, delete. A failed step returns early with
                // opResult false, so later steps are skipped while earlier ones stay applied, and
                // the error box is shown. The local cache changes only after the server confirms a
                // step.
                dialog.Initialize(() =>
                {
                    if (toAdd.Count != 0)
                    {
                        DatabaseCommandResult cmdResult =
                            DatabaseCommandProcessor.Process(new AddGroupsCmd(toAdd));
                        if (cmdResult == null || !cmdResult.IsOk)
                            return;
                        foreach (var group in toAdd)
                            DbClient.AddGroup(group);
                    }

                    if (toUpdate.Count != 0)
                    {
                        DatabaseCommandResult cmdResult =
                            DatabaseCommandProcessor.Process(new UpdateGroupsCmd(toUpdate));
                        if (cmdResult == null || !cmdResult.IsOk)
                            return;
                        foreach (var group in toUpdate)
                        {
                            DBGroup curGroup = DbClient.GetGroup(group.Id);
                            curGroup.Name = group.Name;
                            curGroup.IsAlarm = group.IsAlarm;
                            curGroup.IsBarrierAccess = group.IsBarrierAccess;
                            curGroup.SetColor(group.GetNativeColor());
                        }
                    }

                    if (toDel.Count != 0)
                    {
                        DatabaseCommandResult cmdResult =
                            DatabaseCommandProcessor.Process(new RemoveGroupsCmd(toDel));
                        if (cmdResult == null || !cmdResult.IsOk)
                            return;
                        foreach (var groupId in toDel)
                            DbClient.RemoveGroup(groupId);
                    }
                    // Queued on the dispatcher so the combo is rebuilt and handlers run on the UI
                    // thread only after every step succeeded.
                    Application.Current.Dispatcher.BeginInvoke(new Action(OnGroupChange),
                                                               Gardalor.SDKCommon.DefaultPluginDispatcherPriority);
                    opResult = true;
                });

                // Blocks until the wait dialog closes, so opResult holds the final outcome.
                dialog.ShowDialog();

                if (!opResult)
                    ErrorBoxes.ServerFail();
            }
        }

        /// <summary>
        /// The combo is rebuilt before the cache is reinitialised; subscribers get a null sender
        /// and null args.
        /// </summary>
        private void OnGroupChange()
        {
            Update();
            DbClient.GroupsReInitialize();

            if (GroupsChangedHandler != null)
                GroupsChangedHandler(null, null);
        }
    }

    /// <summary>
    /// A check-box entry labelled with the group's name and coloured with its brush, forwarding the
    /// base StateChanged to SelectionChange.
    /// </summary>
    public class GroupItem : ComboWithCheckBoxesItem
    {
        public DBGroup Group;

        /// <summary>Raised when the group is checked or unchecked (091's unified search, AutoSearchParams).</summary>
        public event Action SelectionChange;

        public GroupItem(DBGroup group, bool isSelected)
            : base(group.Name)
        {
            Group = group;
            IsSelected = isSelected;
            Color = new System.Windows.Media.SolidColorBrush(group.GetColor());
            StateChanged += item => SelectionChange?.Invoke();
        }
    }
}
