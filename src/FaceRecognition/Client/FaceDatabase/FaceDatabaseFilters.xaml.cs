/*
 * Holds the state of the face database filters behind a WPF control. The code-behind only loads
 * the XAML, and FaceDatabaseFiltersVm keeps the name, additional info, group, unrecognized and
 * selected-records filters as change-notifying properties. Photo search values come from a nested
 * FaceFilterPanelVm and are passed through read-only. Callers fill the group list with
 * UpdateGroups, then read derived values such as the split name terms, the selected group ids and
 * AreFiltersApplied, and reset everything with ClearFilters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using FaceRecognition.Client.Common;
using FaceRecognition.Common;
using GUISDK;
using FaceVACSPlugin.GUI;
using GUISDK.Controls;
using GUISDK.GuiEngine;
using GUISDK.Helpers;
using Localization.Strings;

namespace FaceRecognition.Client.FaceDatabase
{
    /// <summary>
    /// Interaction logic for FaceDatabaseFilter.xaml
    /// </summary>
    public partial class FaceDatabaseFilters : UserControl
    {
        public FaceDatabaseFilters()
        {
            this.InitializeComponent();
        }
    }

    /// <summary>
    /// View model for the filter control; it creates its own group list and photo filter panel, so
    /// both are non-null from the start.
    /// </summary>
    internal class FaceDatabaseFiltersVm : BaseViewModel
    {
        #region
        /// <summary>
        /// The cache and presenter are only handed on to FaceFilterPanelVm; this class uses neither
        /// itself.
        /// </summary>
        public FaceDatabaseFiltersVm(FaceDatabaseClientCache faceDatabaseClientCache, IWindowPresenter windowPresenter)
        {
            GroupsFilter = new ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm>();
            FaceFilterPanelVm = new FaceFilterPanelVm(faceDatabaseClientCache, windowPresenter);
        }

        #endregion
        public string FullNameFilter 
        {
            get { return NotifyPropertyGet(() => FullNameFilter); }
            set { NotifyPropertySet(() => FullNameFilter, value); }
        }

        /// <summary>
        /// Splits the name filter on spaces and drops empty pieces, so "  John  Smith " gives the
        /// two terms "John" and "Smith".
        /// </summary>
        public string[] FullNameFilters
        {
            get
            {
                return FullNameFilter.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        /// <summary>
        /// Ids of the checked groups only, in list order; unchecked groups are left out.
        /// </summary>
        public List<Guid> SelectedGroupsIds
        {
            get
            {
                return GroupsFilter.Where(a => a.IsSelected).Select(a => a.Group.Id).ToList();
            }
        }
        /// <summary>
        /// Read-only pass-through from the photo filter panel, like SearchIndex and
        /// IsFacePhotoLoaded below.
        /// </summary>
        public int UnknownFaceThreshold
        {
            get { return FaceFilterPanelVm.UnknownFaceThreshold; }
        }

        public byte[] SearchIndex
        {
            get { return FaceFilterPanelVm.SearchIndex; }
        }
        public bool IsFacePhotoLoaded
        {
            get
            {
                return FaceFilterPanelVm.IsFacePhotoLoaded;
            }
        }

        /// <summary>
        /// True as soon as any one criterion is set: name text, a checked group, the unrecognized
        /// flag, additional info text, a loaded face photo or the selected-records flag. The
        /// unknown face threshold alone does not count as a filter.
        /// </summary>
        public bool AreFiltersApplied
        {
            get
            {
                bool isFullNameSelected = !string.IsNullOrEmpty(FullNameFilter);
                bool isAnyGroupSelected = GroupsFilter.Any(a=>a.IsSelected);
                bool isAdditionalInfoFilled = !string.IsNullOrEmpty(AdditionalInfoFilter);
                bool isSearchIndexSelected = FaceFilterPanelVm.IsFacePhotoLoaded;
                return isFullNameSelected || isAnyGroupSelected || IsUnrecognizedFilterApplied || isAdditionalInfoFilled || isSearchIndexSelected || IsSelectedRecordsFilterEnabled;
            }
        }

        public ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm> GroupsFilter
        {
            get { return NotifyPropertyGet(() => GroupsFilter); }
            set { NotifyPropertySet(() => GroupsFilter, value); }
        }

        public string AdditionalInfoFilter
        {
            get { return NotifyPropertyGet(() => AdditionalInfoFilter); }
            set { NotifyPropertySet(() => AdditionalInfoFilter, value); }
        }
        public bool IsUnrecognizedFilterApplied
        {
            get { return NotifyPropertyGet(() => IsUnrecognizedFilterApplied); }
            set { NotifyPropertySet(() => IsUnrecognizedFilterApplied, value); }
        }
        public bool IsSelectedRecordsFilterEnabled
        {
            get { return NotifyPropertyGet(() => IsSelectedRecordsFilterEnabled); }
            set { NotifyPropertySet(() => IsSelectedRecordsFilterEnabled, value); }
        }
        public FaceFilterPanelVm FaceFilterPanelVm
        {
            get { return NotifyPropertyGet(() => FaceFilterPanelVm); }
            set { NotifyPropertySet(() => FaceFilterPanelVm, value); }
        }

        #region Methods
        /// <summary>
        /// Resets every filter that AreFiltersApplied checks, so it returns false afterwards.
        /// Groups are unchecked but stay in the list.
        /// </summary>
        public void ClearFilters()
        {
            FullNameFilter = string.Empty;
            AdditionalInfoFilter = string.Empty;
            foreach(var item in GroupsFilter)
            {
                item.IsSelected = false;
            }
            IsUnrecognizedFilterApplied = false;
            IsSelectedRecordsFilterEnabled = false;
            FaceFilterPanelVm.ClearFacePhoto();
        }

        /// <summary>
        /// Appends one unchecked item per group, colored from the group's stored integer color,
        /// after any items already in the list.
        /// </summary>
        public void UpdateGroups(ICollection<FaceGroup> groups)
        {
            foreach (var group in groups)
            {
                GroupsFilter.Add(new FaceGroupComboWithCheckBoxesVm(group, false, group.Color.GetColorFromInt()));
            }
        }
        #endregion
    }
}
