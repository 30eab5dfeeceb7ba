/*
 * Presents face groups for selection: each FaceGroup is wrapped in a FaceDatabaseGroupVm, and
 * delayed search text filters which groups are shown. Selecting, unselecting and counting all work
 * on _allGroups, so groups hidden by the filter keep and report their state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Gardalor.GUI;
using FaceRecognition.Common;
using GUISDK.Helpers;
using RelayCommand = GUISDK.Controls.RelayCommand;

namespace FaceRecognition.Client.FaceDatabase
{
    internal class FaceGroupsSelectionPanelVm : BaseViewModel
    {
        private readonly List<FaceDatabaseGroupVm> _allGroups;

        public FaceGroupsSelectionPanelVm(ICollection<FaceGroup> faceGroups)
        {
            UnselectAllGroupsCommand = new RelayCommand(o => UnselectAllGroups());
            CountSelectedGroupsCommand = new RelayCommand(o => CountSelectedGroups());
            SearchVm = new GUISDK.SearchVm();
            SearchVm.TextChangedDelayed += OnSearchTextChanged;
            _allGroups = faceGroups.Select(g => new FaceDatabaseGroupVm(g)).ToList();
            // At first Groups is the same list instance as _allGroups.
            Groups = _allGroups;
        }

        public ICommand UnselectAllGroupsCommand { get; }

        public ICommand CountSelectedGroupsCommand { get; }

        public GUISDK.SearchVm SearchVm { get; }

        public List<FaceDatabaseGroupVm> Groups
        {
            get => NotifyPropertyGet(() => Groups);
            set => NotifyPropertySet(() => Groups, value);
        }

        public int SelectedGroupsCount
        {
            get => NotifyPropertyGet(() => SelectedGroupsCount);
            set => NotifyPropertySet(() => SelectedGroupsCount, value);
        }

        /// <summary>
        /// Evaluated on each enumeration, so it reflects selections made after the property is
        /// read.
        /// </summary>
        public IEnumerable<Guid> SelectedGroupIds => _allGroups.Where(g => g.IsSelected)
            .Select(g => g.Id);

        public void UnselectAllGroups()
        {
            foreach (var group in _allGroups)
            {
                group.IsSelected = false;
            }
        }

        private void OnSearchTextChanged(object sender, EventArgs e)
        {
            // Assigns a new list so that the Groups setter runs. Groups keep their selection while
            // filtered out.
            Groups = _allGroups.Where(g => g.Name.ContainsInvariantIgnoreCase(SearchVm.Text)).ToList();
        }

        private void CountSelectedGroups()
        {
            // SelectedGroupsCount changes only when this command runs, not when a single group's
            // selection changes.
            SelectedGroupsCount = _allGroups.Count(g => g.IsSelected);
        }
    }
}
