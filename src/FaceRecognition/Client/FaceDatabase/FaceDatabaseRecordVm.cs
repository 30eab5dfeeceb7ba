/*
 * Presents one face-database record for viewing and editing. It copies the name fields from a
 * FaceRecord, shows group membership as checkboxes and coloured chips, and holds a list of face
 * photos, each with its own face selector. The first read of Photo starts an asynchronous load of
 * stored patterns from the cache. After that, NotifyRecordUpdated re-raises every derived property
 * and reselects a photo. Each change of SelectedItem moves the face-menu event handlers from the
 * old photo's selector to the new one. Edits are tracked by a flag plus the checkboxes' initial
 * states, and GetRecord and GetFacePatterns build the values to store.
 */
namespace FaceRecognition.Client.FaceDatabase
{
    using Strings = Localization.Strings;
    using System;
    using FaceVACSPlugin.GUI;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Gardalor.GUI;

    using FaceRecognition.Client.Common;
    using FaceRecognition.Common;
    using FaceRecognition.Events;

    using GUISDK;
    using GUISDK.Controls;
    using GUISDK.Helpers;

    using Localization;

    using Points = System.Collections.Generic.List<System.Windows.Point>;

    /// <summary>
    /// Owns the handlers it attaches to photos, group items, the face menu and the rounded photo
    /// list, and Dispose detaches the photo, group and menu handlers.
    /// </summary>
    internal class FaceDatabaseRecordVm : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Raised as plain notifications for the owner, mostly forwarded from face-menu actions or
        /// raised by confirm and remove logic below.
        /// </summary>
        public event Action PhotoDuplicatesFinding;
        public event Action RecordDeleting;
        public event Action RecordConfirmed;
        public event Action UnrecognizedPhotoAdding;
        public event Action UnrecognizedPhotoDeleting;
        public event Action<FaceDatabaseRecordVm> SelectedRecordChanged;
        public event Action<GroupsAttachEventArgs> GroupsAttachStatusChanged;

        /// <summary>
        /// Caps how many group chips CreateFaceDatabaseGroupItems builds. Any further groups only
        /// set IsGroupsCountExceeded.
        /// </summary>
        private const int MaxGroupsCountInList = 3;
        /// <summary>
        /// Pixel size passed to every FaceSelectorHelper and FacePhotoVm created here.
        /// </summary>
        private const int PhotoWidth = 360;
        private const int PhotoHeight = 360;
        /// <summary>
        /// Full group catalog. The record's groups are always filtered through this list, so names,
        /// colours and chips follow catalog order.
        /// </summary>
        private readonly List<FaceGroup> _allGroups;
        private readonly FaceDatabaseClientCache _cache;
        /// <summary>
        /// Filled lazily by GroupsItems on first read.
        /// </summary>
        private readonly ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm> _groupsItems;
        /// <summary>
        /// Fallback selector used while no photo is selected, so FaceSelectorVm never returns null
        /// and subscription code can run without a null check.
        /// </summary>
        private readonly FaceSelectorVm _emptySelectorVm;
        /// <summary>
        /// Chips cache: null until FaceDatabaseGroupItems is first read, and replaced whole by
        /// FaceGroupStateChanged.
        /// </summary>
        private List<FaceDatabaseGroupItemVm> _groupVms;
        private FaceRecord _faceRecord;
        /// <summary>
        /// Set while FillFacePatterns is running, so repeated reads of Photo do not start a second
        /// load.
        /// </summary>
        private bool _isLoadingStarted;
        /// <summary>
        /// Becomes true once at least one stored pattern has been added by FillFacePatterns.
        /// </summary>
        private bool _isFilledPhoto;
        /// <summary>
        /// False during construction so the property setters below do not run NotifyRecordUpdated,
        /// which reads Photo and would start loading early.
        /// </summary>
        private bool _isRecordInitialized;
        /// <summary>
        /// Set by field setters and photo edits, and cleared by UpdateFaceDatabaseRecord.
        /// </summary>
        private bool _isRecordChanged;
        /// <summary>
        /// Built once per process and shared by all instances.
        /// </summary>
        private static readonly List<string> LandmarksHintsBold = FillLandmarksHintsList();

        public FaceDatabaseRecordVm(FaceDatabaseClientCache cache, FaceRecord faceRecord, List<FaceGroup> allGroups, ICommand saveCommand)
        {
            // Both flags start false so that the FirstName, SecondName and Patronymic assignments
            // below only store values.
            _isRecordInitialized = false;
            _isFilledPhoto = false;
            _faceRecord = faceRecord;
            _allGroups = allGroups;
            _cache = cache;
            _groupsItems = new ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm>();
            FacePhotos = new ComboWithCheckBoxesItems<FacePhotoVm>();
            var landMarksHelper = new FaceSelectorHelper(PhotoWidth, PhotoHeight);
            _emptySelectorVm = new FaceSelectorVm(_cache, _faceRecord, null, null, landMarksHelper);
            SaveRecordCommand = saveCommand;
            Id = faceRecord.Id;
            FirstName = faceRecord.FirstName;
            SecondName = faceRecord.LastName;
            Patronymic = faceRecord.Patronymic;
            AdditionalInfo = faceRecord.AdditionalInfo;
            ConfirmSelectedPhotoCommand = new RelayCommand(ConfirmPhoto);
            GotoReadonlyModeCommand = new RelayCommand(GotoReadonlyMode);
            DeleteRecordCommand = new RelayCommand(DeleteRecord);
            LandmarksHints = LandmarksHintsBold;
            // Initialization is over: from here on, setters refresh the derived properties.
            _isRecordInitialized = true;
            // The name setters above may have set the flag, so it is reset to make a freshly
            // loaded record count as unchanged.
            _isRecordChanged = false;
        }

        /// <summary>
        /// Splits both hint strings at each "&lt;b&gt;" and appends the pieces in order. For
        /// example, "a&lt;b&gt;b" gives "a" and "b", and a string that starts with "&lt;b&gt;"
        /// gives a leading empty string.
        /// </summary>
        private static List<string> FillLandmarksHintsList()
        {
            var hints = new List<string>();
            var hintString1 = Strings.FaceRecognitionPlugin.Reports.SampleImageHint1;
            var hintString2 = Strings.FaceRecognitionPlugin.Reports.SampleImageHint2;
            ParseStringWithBoldTags(hintString1, hints);
            ParseStringWithBoldTags(hintString2, hints);
            return hints;
        }

        private static void ParseStringWithBoldTags(string hintString, List<string> hints)
        {
            var splittedStrings = Regex.Split(hintString, "<b>");
            hints.AddRange(splittedStrings);
        }

        public Guid Id { get; set; }

        public ICommand DeleteRecordCommand { get; }
        public ICommand ConfirmSelectedPhotoCommand { get; }
        public ICommand SaveRecordCommand { get; }
        public ICommand GotoReadonlyModeCommand { get; }

        /// <summary>
        /// Follows the current selection; with no selected photo it returns the shared empty
        /// selector.
        /// </summary>
        public FaceSelectorVm FaceSelectorVm => SelectedItem?.FaceSelectorVm ?? _emptySelectorVm;

        public ComboWithCheckBoxesItems<FacePhotoVm> FacePhotos
        {
            get { return NotifyPropertyGet(() => FacePhotos); }
            private set
            {
                // The two derived flags read FacePhotos, so they are re-raised whenever the
                // collection is replaced.
                NotifyPropertySet(() => FacePhotos, value);
                NotifyPropertySet(() => AreAllPhotoConfirmed, AreAllPhotoConfirmed);
                NotifyPropertySet(() => AreAllPhotosRecognizable, AreAllPhotosRecognizable);
            }
        }

        /// <summary>
        /// Built on first read from the record's groups, then served from _groupVms until
        /// FaceGroupStateChanged replaces it.
        /// </summary>
        public List<FaceDatabaseGroupItemVm> FaceDatabaseGroupItems
        {
            get
            {
                if (_groupVms == null)
                {
                    CreateFaceDatabaseGroupItems();
                }

                return _groupVms;
            }
        }

        public string Title
        {
            get { return NotifyPropertyGet(() => Title); }
            set { NotifyPropertySet(() => Title, value); }
        }

        public List<string> LandmarksHints
        {
            get { return NotifyPropertyGet(() => LandmarksHints); }
            set { NotifyPropertySet(() => LandmarksHints, value); }
        }

        public RoundedPhotoListVm RoundedPhotoListVm
        {
            get { return NotifyPropertyGet(() => RoundedPhotoListVm); }
            set { NotifyPropertySet(() => RoundedPhotoListVm, value); }
        }

        /// <summary>
        /// The equality check keeps a redundant assignment from marking the record changed or
        /// triggering a full refresh.
        /// </summary>
        public string FirstName
        {
            get { return NotifyPropertyGet(() => FirstName); }
            set
            {
                if (FirstName == value)
                {
                    return;
                }

                NotifyPropertySet(() => FirstName, value);
                _isRecordChanged = true;
                NotifyRecordUpdated();
            }
        }

        public string SecondName
        {
            get { return NotifyPropertyGet(() => SecondName); }
            set
            {
                if (SecondName == value)
                {
                    return;
                }

                NotifyPropertySet(() => SecondName, value);
                _isRecordChanged = true;
                NotifyRecordUpdated();
            }
        }

        public string Patronymic
        {
            get { return NotifyPropertyGet(() => Patronymic); }
            set
            {
                if (Patronymic == value)
                {
                    return;
                }

                NotifyPropertySet(() => Patronymic, value);
                _isRecordChanged = true;
                NotifyRecordUpdated();
            }
        }

        /// <summary>
        /// Only flags the change: none of the properties refreshed by NotifyRecordUpdated read
        /// AdditionalInfo.
        /// </summary>
        public string AdditionalInfo
        {
            get { return NotifyPropertyGet(() => AdditionalInfo); }
            set
            {
                if (AdditionalInfo == value)
                {
                    return;
                }

                NotifyPropertySet(() => AdditionalInfo, value);
                _isRecordChanged = true;
            }
        }

        public bool IsPhotoConfirmed
        {
            get { return NotifyPropertyGet(() => IsPhotoConfirmed); }
            set { NotifyPropertySet(() => IsPhotoConfirmed, value); }
        }

        public bool IsGroupsCountExceeded
        {
            get { return NotifyPropertyGet(() => IsGroupsCountExceeded); }
            set { NotifyPropertySet(() => IsGroupsCountExceeded, value); }
        }

        /// <summary>
        /// Raises SelectedRecordChanged on every assignment, even when the value does not change.
        /// </summary>
        public bool IsSelected
        {
            get { return NotifyPropertyGet(() => IsSelected); }
            set
            {
                NotifyPropertySet(() => IsSelected, value);
                SelectedRecordChanged?.Invoke(this);
            }
        }

        public FacePhotoVm SelectedItem
        {
            get { return NotifyPropertyGet(() => SelectedItem); }
            // FaceSelectorVm is derived from SelectedItem, so handlers must be removed from the
            // old menu before the value changes and added to the new menu afterwards. Otherwise a
            // replaced selector would keep calling back into this record. With a null value the
            // handlers end up on the empty selector's menu.
            set
            {
                UnsubscribeFromFaceSelectorEvents();
                NotifyPropertySet(() => SelectedItem, value);
                NotifyPropertySet(() => FaceSelectorVm, FaceSelectorVm);
                SubscribeToFaceSelectorEvents();
                if (SelectedItem == null)
                {
                    return;
                }

                var faceSelectorVm = FaceSelectorVm;
                var faceMenu = faceSelectorVm.FaceMenuVm;
                // Deleting is allowed only while another photo would remain, and marking as main
                // only for photos that are not already first. For example, with photos [A, B] and
                // B selected, both are enabled.
                faceMenu.CanDeletePhoto = FacePhotos.Count > 1;
                faceMenu.CanMarkPhotoAsMain = SelectedItem != FacePhotos.First();
                if (FacePhotos.Count > 1)
                {
                    FacePhotos.First().IsMainPhoto = true;
                }
            }
        }

        /// <summary>
        /// On first read, creates one checkbox per catalog group, checked when the record already
        /// belongs to it, and wires FaceGroupStateChanged. While the catalog is empty, the check
        /// runs again on every read and yields an empty list.
        /// </summary>
        public ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm> GroupsItems
        {
            get
            {
                if (!_groupsItems.Any())
                {
                    foreach (var faceCatalogGroup in _allGroups)
                    {
                        var isChecked = _faceRecord.Groups.Contains(faceCatalogGroup);
                        var item = new FaceGroupComboWithCheckBoxesVm(faceCatalogGroup, isChecked, faceCatalogGroup.Color.GetColorFromInt());
                        item.StateChanged += FaceGroupStateChanged;
                        _groupsItems.Add(item);
                    }
                }

                return _groupsItems;
            }
        }

        /// <summary>
        /// Brush with base group of person colors.
        /// </summary>
        public DrawingBrush GroupsBrush
        {
            // Combines the colours of the record's groups in catalog order into one brush. A
            // record with no groups gets an empty DrawingBrush.
            get
            {
                var groups = _allGroups.Where(faceCatalogGroup => _faceRecord.Groups.Contains(faceCatalogGroup)).ToList();
                if (groups.Any())
                {
                    return BrushColorIntConverterHelper.GetBrushFromColor(groups.Select(faceGroup => faceGroup.Color.GetColorFromInt()).ToList());
                }

                return new DrawingBrush();
            }
        }

        public string UserFullName
        {
            // Orders the parts as last name, first name, patronymic. Trim only removes outer
            // spaces: with just FirstName "Ann" the result is "Ann", while "Smith" with no first
            // name and patronymic "P" keeps the inner gap, as "Smith  P".
            get
            {
                var userFullName = string.Empty;
                if (!string.IsNullOrEmpty(SecondName) || !string.IsNullOrEmpty(FirstName) || !string.IsNullOrEmpty(Patronymic))
                {
                    userFullName = $"{SecondName} {FirstName} {Patronymic}";
                }

                return userFullName.Trim();
            }
        }

        public BitmapFrame Photo
        {
            // The first read with nothing loaded starts FillFacePatterns and returns null; the
            // load's own refresh reads Photo again later. Each later read also rebuilds
            // RoundedPhotoListVm, so every NotifyRecordUpdated call replaces the list view model.
            get
            {
                if (!_isLoadingStarted && !FacePhotos.Any() && !_isFilledPhoto)
                {
                    _isLoadingStarted = true;
                    FillFacePatterns();
                    return null;
                }

                RecreateRoundedPhotoListVm();
                return FacePhotos.Any() ? GetPhoto() : null;
            }
        }

        public string GroupsStr
        {
            // Group names in catalog order, one per line, and empty when the record has no groups.
            get
            {
                var result = new StringBuilder();
                foreach (var faceCatalogGroup in _allGroups.Where(faceCatalogGroup => _faceRecord.Groups.Contains(faceCatalogGroup)))
                {
                    if (result.Length > 0)
                    {
                        result.Append(Environment.NewLine);
                    }

                    result.Append(faceCatalogGroup.Name);
                }

                return result.ToString();
            }
        }

        public bool IsEditingMode
        {
            get { return NotifyPropertyGet(() => IsEditingMode); }
            // Title is switched before the flag, so both are current when the refresh runs.
            set
            {
                Title = value ? Strings.FaceRecognitionPlugin.Catalog.EditRecord : Strings.FaceRecognitionPlugin.Catalog.AddingRecord;
                NotifyPropertySet(() => IsEditingMode, value);
                NotifyRecordUpdated();
            }
        }

        public ICommand OpenGroupsEditorCommand { get; set; }

        /// <summary>
        /// One entry per photo, in list order: the stored binary index, or, when that is null (new
        /// or edited photos), the index computed by the photo's face selector.
        /// </summary>
        public List<byte[]> Indices => FacePhotos.Select(vm => vm.FacePattern.BinaryIndex.Bytes ?? vm.FaceSelectorVm.FaceData.Index).ToList();

        public bool AreAllPhotoConfirmed
        {
            get
            {
                // An empty list counts as all confirmed. AreAllPhotosRecognizable below is
                // likewise true for no photos, through All.
                if (!FacePhotos.Any())
                {
                    return true;
                }

                return FacePhotos.All(vm => vm.PhotoState == FacePhotoState.Confirmed);
            }
        }

        public DateTime CreationTimeLocal => _faceRecord.CreationTimeUtc.ToLocalTime();
        public string CreationDateLocal => CreationTimeLocal.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

        public bool AreAllPhotosRecognizable
        {
            get { return FacePhotos.All(vm => vm.FaceSelectorVm.IsRecognizableFace); }
        }

        /// <summary>
        /// Only confirmed photos are exported. Each is decompressed, cropped to the face rectangle
        /// found by its selector, resized with ResizeFrame(300), recompressed and paired with a new
        /// empty index. The capacity is just an upper bound.
        /// </summary>
        public FacePatterns GetFacePatterns()
        {
            var patterns = new List<FacePattern>(FacePhotos.Count);
            foreach (var facePhotoVm in FacePhotos)
            {
                if (facePhotoVm.PhotoState == FacePhotoState.Confirmed)
                {
                    Rect rect = facePhotoVm.FaceSelectorVm.FoundRelativeFaceRectangle;
                    FacePattern pattern = new FacePattern(facePhotoVm.FacePattern.CompressedFrame.GetDecompressedImage().CreateCroppedFrame(rect).ResizeFrame(300).GetCompressedImage(), new FaceCompressedIndex());
                    patterns.Add(pattern);
                }
            }

            return new FacePatterns { Array = patterns };
        }

        /// <summary>
        /// Takes the edited name fields, but keeps the external ids and creation time from the
        /// source record. Groups come from _faceRecord.Groups, so checkbox edits only appear here
        /// after UpdateGroupsInRecord has run.
        /// </summary>
        public FaceRecord GetRecord()
        {
            return new FaceRecord
            {
                Id = Id,
                ExternalId = _faceRecord.ExternalId,
                ExternaSyslId = _faceRecord.ExternaSyslId,
                FirstName = FirstName,
                LastName = SecondName,
                Patronymic = Patronymic,
                AdditionalInfo = AdditionalInfo,
                Groups = _allGroups.Where(faceCatalogGroup => _faceRecord.Groups.Contains(faceCatalogGroup)).ToList(),
                CreationTimeUtc = _faceRecord.CreationTimeUtc
            };
        }

        /// <summary>
        /// Besides the field flag, any checkbox whose state differs from its initial state counts
        /// as a change.
        /// </summary>
        public bool IsFaceDataBaseRecordChanged()
        {
            if (_isRecordChanged)
            {
                return true;
            }

            return GroupsItems.Any(group => group.IsInitialCheckedStateChanged());
        }

        /// <summary>
        /// Ids not present in the catalog are ignored. Matching items get the new state through
        /// UpdateSelectedStateWithSaving, and the record's group list is then rewritten from all
        /// checkboxes.
        /// </summary>
        public void ChangeMembershipInGroups(IEnumerable<Guid> groupIds, bool isMember)
        {
            var filteredGroups = GroupsItems.Where(item => groupIds.Contains(item.Group.Id));
            foreach (var faceGroupComboWithCheckBoxesVm in filteredGroups)
            {
                faceGroupComboWithCheckBoxesVm.UpdateSelectedStateWithSaving(isMember);
            }

            UpdateGroupsInRecord();
        }

        /// <summary>
        /// Rewrites the group list of the FaceRecord passed to the constructor, so whoever holds
        /// that same instance sees the change. Each selected checkbox is mapped by Id back to the
        /// catalog instance, and groups already added are skipped.
        /// </summary>
        public void UpdateGroupsInRecord()
        {
            _faceRecord.Groups.Clear();
            var selectedGroupsVm = GroupsItems.Where(gr => gr.IsSelected);
            foreach (var groupItem in selectedGroupsVm)
            {
                var groups = _allGroups.Where(faceGroup => faceGroup.Id == groupItem.Group.Id).ToList();
                foreach (var faceGroup in groups.Where(faceGroup => !_faceRecord.Groups.Contains(faceGroup)))
                {
                    _faceRecord.Groups.Add(faceGroup);
                }
            }

            NotifyRecordUpdated();
        }

        /// <summary>
        /// Clears the field flag and passes each checkbox's current state to
        /// UpdateSelectedStateWithSaving.
        /// </summary>
        public void UpdateFaceDatabaseRecord()
        {
            _isRecordChanged = false;
            foreach (var groupItem in GroupsItems)
            {
                groupItem.UpdateSelectedStateWithSaving(groupItem.IsSelected);
            }
        }

        /// <summary>
        /// The new photo starts NotProcessed with an empty index, so GetPhoto and Indices fall back
        /// to its face selector.
        /// </summary>
        public void AddFacePhotoFromFrame(BitmapFrame originalFrame, FaceDetectedNotifyEvent faceEvent = null)
        {
            var originalPattern = new FacePattern(originalFrame.GetCompressedImage(), new FaceCompressedIndex());
            var facePhotoState = FacePhotoState.NotProcessed;
            var facePhotoVm = new FacePhotoVm(originalPattern, _faceRecord, _cache, facePhotoState, PhotoWidth, PhotoHeight);
            facePhotoVm.OnMarkedToRemove += FacePhotoOnMarkedToRemove;
            FacePhotos.Add(facePhotoVm);
            _isRecordChanged = true;
            // The refresh reads Photo, which rebuilds RoundedPhotoListVm, so the selection below
            // is set on the fresh list.
            NotifyRecordUpdated();
            RoundedPhotoListVm.SelectedFacePhotoVm = facePhotoVm;
        }

        /// <summary>
        /// Leaves the selected photo Rejected with processing and landmark-failure flags cleared.
        /// It does nothing without a selection.
        /// </summary>
        public void GotoReadonlyMode(object o = null)
        {
            if (FaceSelectorVm == null || SelectedItem == null)
            {
                return;
            }
            SelectedItem.FaceSelectorVm.ProcessingFace = false;
            SelectedItem.FaceSelectorVm.LandmarkVm.IsLandmarkProcessingFailed = false;
            SelectedItem.PhotoState = FacePhotoState.Rejected;
        }

        /// <summary>
        /// Example: a record in 5 catalog groups gets chips for the first 3 in catalog order, and
        /// IsGroupsCountExceeded is set to true.
        /// </summary>
        private void CreateFaceDatabaseGroupItems()
        {
            _groupVms = new List<FaceDatabaseGroupItemVm>();
            var groups = _allGroups.Where(faceCatalogGroup => _faceRecord.Groups.Contains(faceCatalogGroup)).ToList();
            IsGroupsCountExceeded = groups.Count > MaxGroupsCountInList;
            for (var i = 0; i < groups.Count; i++)
            {
                if (i == MaxGroupsCountInList)
                {
                    break;
                }

                var faceGroup = groups[i];
                var brush = new SolidColorBrush(faceGroup.Color.GetColorFromInt());
                var groupItem = new FaceDatabaseGroupItemVm(faceGroup.Name, brush);
                _groupVms.Add(groupItem);
            }
        }

        /// <summary>
        /// Rebuilds the chips as one per selected checkbox, in GroupsItems order, titled by the
        /// item's Title. Because _groupVms is then non-null, the notification reads this list
        /// rather than rebuilding it.
        /// </summary>
        private void FaceGroupStateChanged(ComboWithCheckBoxesItem item)
        {
            _groupVms = new List<FaceDatabaseGroupItemVm>();
            foreach (var gr in GroupsItems.Where(gr => gr.IsSelected))
            {
                var brush = new SolidColorBrush(gr.Group.Color.GetColorFromInt());
                var groupItem = new FaceDatabaseGroupItemVm(gr.Title, brush);
                _groupVms.Add(groupItem);
            }

            NotifyPropertySet(() => FaceDatabaseGroupItems, FaceDatabaseGroupItems);
            // The attach event is raised only for items of the face-group type, carrying the group
            // and its new selected state.
            if (!(item is FaceGroupComboWithCheckBoxesVm faceGroupItem))
            {
                return;
            }

            var railwayFaceGroup = faceGroupItem.Group;
            var isSelected = faceGroupItem.IsSelected;
            var args = new GroupsAttachEventArgs(railwayFaceGroup, isSelected);
            GroupsAttachStatusChanged?.Invoke(args);
        }

        /// <summary>
        /// Must remove exactly the handlers SubscribeToFaceSelectorEvents adds. It is called before
        /// SelectedItem changes and from Dispose.
        /// </summary>
        private void UnsubscribeFromFaceSelectorEvents()
        {
            var faceMenu = FaceSelectorVm.FaceMenuVm;
            faceMenu.PhotoDuplicatesFinding -= OnPhotoDuplicatesFinding;
            faceMenu.FaceFinding -= OnFaceFinding;
            faceMenu.PhotoReplacing -= OnPhotoReplacing;
            faceMenu.PhotoRemoving -= OnPhotoRemoving;
            faceMenu.PhotoExporting -= OnPhotoExporting;
            faceMenu.MarkingPhotoAsMain -= OnMarkingPhotoAsMain;
        }

        /// <summary>
        /// The first photo is the main one, as GetPhoto shows it. For example, [A, B, C] with C
        /// selected becomes [C, A, B]. The refresh afterwards may select a different photo, because
        /// it prefers NotProcessed ones.
        /// </summary>
        private void OnMarkingPhotoAsMain()
        {
            var newMainPhoto = SelectedItem;
            FacePhotos.Remove(SelectedItem);
            FacePhotos.Insert(0, newMainPhoto);
            _isRecordChanged = true;
            NotifyRecordUpdated();
        }

        /// <summary>
        /// async void: any failure is logged here, since no caller can observe it. The file name
        /// uses the source record's names, not the edited fields.
        /// </summary>
        private async void OnPhotoExporting()
        {
            try
            {
                var photoName = $"{_faceRecord.LastName} {_faceRecord.FirstName} {_faceRecord.Patronymic}";
                await FacePhotoExporter.ExportPhotoAsync(FaceSelectorVm.Image, photoName);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, "Couldn't export photo from face database");
            }
        }

        private void SubscribeToFaceSelectorEvents()
        {
            var faceMenu = FaceSelectorVm.FaceMenuVm;
            faceMenu.PhotoDuplicatesFinding += OnPhotoDuplicatesFinding;
            faceMenu.FaceFinding += OnFaceFinding;
            faceMenu.PhotoReplacing += OnPhotoReplacing;
            faceMenu.PhotoRemoving += OnPhotoRemoving;
            faceMenu.PhotoExporting += OnPhotoExporting;
            faceMenu.MarkingPhotoAsMain += OnMarkingPhotoAsMain;
        }

        private void OnPhotoDuplicatesFinding()
        {
            PhotoDuplicatesFinding?.Invoke();
        }

        private void OnFaceFinding()
        {
            EditPhoto();
        }

        /// <summary>
        /// If no file is picked, the current photo is kept. Otherwise the selected photo is removed
        /// first and the new one is appended as NotProcessed.
        /// </summary>
        private void OnPhotoReplacing()
        {
            try
            {
                var newFrame = BitmapImageUtils.TryGetPhotoFromFile(true);
                if (newFrame == null)
                {
                    return;
                }

                FacePhotoOnMarkedToRemove(SelectedItem);
                AddFacePhotoFromFrame(newFrame);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, "Failed to add photos");
            }
        }

        private void OnPhotoRemoving()
        {
            FacePhotoOnMarkedToRemove(SelectedItem);
        }

        /// <summary>
        /// The record-level event is raised before the photo selection changes.
        /// </summary>
        private void OnSelectedFacePhotoVmChanged(FacePhotoVm facePhotoVm)
        {
            SelectedRecordChanged?.Invoke(this);
            SelectedItem = facePhotoVm;
        }

        private void OnPhotoAdding()
        {
            // Extra adds are silently ignored once the per-person limit is reached.
            if (FacePhotos.Count >= FacePatterns.MaxPhotosPerPersonCount)
            {
                return;
            }

            AddPhoto();
        }

        /// <summary>
        /// Does nothing until the constructor has finished. Afterwards, reading Photo here either
        /// starts the first load or rebuilds the rounded photo list.
        /// </summary>
        private void NotifyRecordUpdated()
        {
            if (!_isRecordInitialized)
            {
                return;
            }

            NotifyPropertySet(() => Photo, Photo);
            NotifyPropertySet(() => FacePhotos, FacePhotos);
            NotifyPropertySet(() => GroupsItems, GroupsItems);
            NotifyPropertySet(() => FaceDatabaseGroupItems, FaceDatabaseGroupItems);
            NotifyPropertySet(() => GroupsBrush, GroupsBrush);
            NotifyPropertySet(() => GroupsStr, GroupsStr);
            NotifyPropertySet(() => UserFullName, UserFullName);
            NotifyPropertySet(() => RoundedPhotoListVm, RoundedPhotoListVm);
            NotifyPropertySet(() => AreAllPhotosRecognizable, AreAllPhotosRecognizable);
            // Selection prefers photos still NotProcessed; the sort is stable, so among equals the
            // earlier photo wins. For example, states [Confirmed, NotProcessed, Confirmed] select
            // the second photo, and an empty list selects null.
            SelectedItem = FacePhotos.OrderByDescending(vm => vm.PhotoState == FacePhotoState.NotProcessed).FirstOrDefault();
        }

        /// <summary>
        /// async void: errors are logged, not thrown. ConfigureAwait(true) resumes on the captured
        /// context, so FacePhotos and the bindings are updated there.
        /// </summary>
        private async void FillFacePatterns()
        {
            try
            {
                var photoResult = await _cache.GetFacePatternsAsync(new List<Guid> { Id }).ConfigureAwait(true);
                var patterns = photoResult.FirstOrDefault().Value;
                // A null pattern set ends the load with _isLoadingStarted still set, so Photo does
                // not retry.
                if (patterns == null)
                {
                    return;
                }

                foreach (var facePattern in patterns.Array)
                {
                    // Stored patterns arrive already Confirmed.
                    var pattern = new FacePhotoVm(facePattern, _faceRecord, _cache, FacePhotoState.Confirmed, PhotoWidth, PhotoHeight);
                    pattern.OnMarkedToRemove += FacePhotoOnMarkedToRemove;
                    FacePhotos.Add(pattern);
                    _isFilledPhoto = true;
                }

                FaceSelectorVm.FaceMenuVm.CanDeletePhoto = FacePhotos.Count > 1;

                // Cleared before the refresh, which reads Photo; because photos now exist, that
                // read rebuilds the list instead of loading again.
                _isLoadingStarted = false;
                NotifyRecordUpdated();
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, "Error while filling face patterns");
            }
        }

        /// <summary>
        /// Handlers are detached from the old list before it is replaced, so an old list cannot
        /// select photos or add photos on this record. The new list gets a snapshot copy of
        /// FacePhotos.
        /// </summary>
        private void RecreateRoundedPhotoListVm()
        {
            if (RoundedPhotoListVm != null)
            {
                RoundedPhotoListVm.SelectedFacePhotoVmChanged -= OnSelectedFacePhotoVmChanged;
                RoundedPhotoListVm.PhotoAdding -= OnPhotoAdding;
            }

            var pattersList = FacePhotos.ToList();
            RoundedPhotoListVm = new RoundedPhotoListVm(pattersList);
            RoundedPhotoListVm.SelectedFacePhotoVmChanged += OnSelectedFacePhotoVmChanged;
            RoundedPhotoListVm.PhotoAdding += OnPhotoAdding;
        }

        /// <summary>
        /// Shows the first photo. Without a stored index, it is cropped to the detected face and
        /// resized with ResizeFrame(300), as GetFacePatterns does; otherwise the stored frame is
        /// returned as is.
        /// </summary>
        private BitmapFrame GetPhoto()
        {
            var firstPhotoVm = FacePhotos.First();
            var photo = firstPhotoVm.Photo;
            BitmapFrame photo2;
            if (firstPhotoVm.FacePattern.BinaryIndex.Bytes == null)
            {
                var croppedFrame = photo.CreateCroppedFrame(firstPhotoVm.FaceSelectorVm.FoundRelativeFaceRectangle);
                photo2 = croppedFrame.ResizeFrame(300);
            }
            else
            {
                photo2 = photo;
            }

            return photo2;
        }

        private void AddPhoto()
        {
            try
            {
                var fileName = BitmapImageUtils.TryGetPhotoFileName(true);
                // An empty file name means nothing was chosen. A file that yields no frame marks
                // the current selector Rejected.
                if (fileName == string.Empty)
                {
                    return;
                }

                var frame = BitmapImageUtils.TryGetPhotoFromFile(fileName);
                if (frame == null)
                {
                    FaceSelectorVm.PhotoState = FacePhotoState.Rejected;
                    return;
                }

                AddFacePhotoFromFrame(frame);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, "Failed to add photos");
            }
        }

        private void DeleteRecord(object o)
        {
            RecordDeleting?.Invoke();
        }

        /// <summary>
        /// For an unrecognizable face, the user must confirm keeping it. UnrecognizedPhotoAdding is
        /// raised when exactly one photo is unrecognizable, whatever the user answers.
        /// </summary>
        private void ConfirmPhoto(object o)
        {
            if (SelectedItem == null)
            {
                return;
            }

            var isRecognizable = true;

            if (!FaceSelectorVm.IsRecognizableFace)
            {
                isRecognizable = McMessageBox.Show(AncestorHelper.FindActiveWindow(),
                    Strings.FaceRecognitionPlugin.HintAboutUnrecognizablePhotos,
                    Strings.GUI.GUIcommon.InformationTitle, McMessageBoxButton.OkCancel,
                    MessageBoxType.Question) == MessageBoxResult.OK;

                if (FacePhotos.Count(vm => !vm.FaceSelectorVm.IsRecognizableFace) == 1)
                {
                    UnrecognizedPhotoAdding?.Invoke();
                }
            }

            // The refresh reselects by state, so the current selection is saved and restored
            // around it.
            var selectedItem = SelectedItem;
            NotifyRecordUpdated();
            SelectedItem = selectedItem;

            if (!isRecognizable)
            {
                GotoReadonlyMode();
                return;
            }

            // Confirming toggles: a Confirmed photo goes back to NotProcessed, and any other state
            // becomes Confirmed.
            SelectedItem.PhotoState = SelectedItem.PhotoState == FacePhotoState.Confirmed
                ? FacePhotoState.NotProcessed
                : FacePhotoState.Confirmed;
            IsPhotoConfirmed = SelectedItem.PhotoState == FacePhotoState.Confirmed;
            RecordConfirmed?.Invoke();
        }

        private void EditPhoto()
        {
            if (FaceSelectorVm == null || SelectedItem == null)
            {
                return;
            }

            // Dropping the stored index makes Indices and GetPhoto use the selector's freshly
            // found face, and the photo must be confirmed again.
            SelectedItem.FacePattern.BinaryIndex = new FaceCompressedIndex(null);
            SelectedItem.PhotoState = FacePhotoState.NotProcessed;
            IsPhotoConfirmed = SelectedItem.PhotoState == FacePhotoState.Confirmed;

            _isRecordChanged = true;
        }

        private void FacePhotoOnMarkedToRemove(FacePhotoVm facePhotoVm)
        {
            // The neighbour is selected before removal: the previous photo, or the next one when
            // removing the first. For example, index 0 of 3 selects index 1, and index 2 selects
            // index 1. A single photo is removed with no reselection, and the refresh then leaves
            // nothing selected.
            if (FacePhotos.Count > 1)
            {
                var index = FacePhotos.IndexOf(facePhotoVm);
                var nextIndex = index > 0 ? index - 1 : index + 1;
                SelectedItem = FacePhotos[nextIndex];
            }

            facePhotoVm.FaceSelectorVm.Dispose();
            facePhotoVm.OnMarkedToRemove -= FacePhotoOnMarkedToRemove;
            // Recognizability is compared before and after removal. UnrecognizedPhotoDeleting
            // fires only when removing this photo made all remaining photos recognizable.
            var hadUnregcCount = AreAllPhotosRecognizable;
            FacePhotos.Remove(facePhotoVm);
            var nowUnregcCount = AreAllPhotosRecognizable;
            if (!hadUnregcCount && nowUnregcCount)
            {
                UnrecognizedPhotoDeleting?.Invoke();
            }

            FaceSelectorVm.FaceMenuVm.CanDeletePhoto = FacePhotos.Count > 1;
            _isRecordChanged = true;
            NotifyRecordUpdated();
        }

        /// <summary>
        /// Detaches from the current face menu, the photos and the group items, disposes the
        /// selectors, and drops the RecordDeleting and SelectedRecordChanged subscribers.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeFromFaceSelectorEvents();
            FaceSelectorVm.Dispose();
            _emptySelectorVm.Dispose();
            RecordDeleting = null;
            SelectedRecordChanged = null;
            foreach (var photoVm in FacePhotos)
            {
                photoVm.OnMarkedToRemove -= FacePhotoOnMarkedToRemove;
                photoVm.FaceSelectorVm.Dispose();
            }

            foreach (var faceGroupComboWithCheckBoxesVm in GroupsItems)
            {
                faceGroupComboWithCheckBoxesVm.StateChanged -= FaceGroupStateChanged;
            }
        }
    }
}
