/*
 * Wraps one CarRecord as a bindable row and editor model. The constructor copies the record's
 * fields into change-notifying properties. The display values CarOwner, Groups and GroupsBrush are
 * computed from the kept record's group list, in the order of the full group list. Group
 * checkboxes are built lazily from the record. UpdateGroupsInRecord writes them back into the
 * record, and GetRecord then assembles a new CarRecord from the properties and those groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows.Media;
using GUISDK;
using GUISDK.Helpers;
using FaceVACSPlugin.GUI;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;

namespace PlateRecognition.Client.CarDatabase
{
    internal class CarDatabaseRecordVm : BaseViewModel
    {
        private CarRecord _carRecord;
        /// <summary>
        /// Filled only once, on the first read of GroupsItems while it is empty. Later changes to
        /// the record's groups do not rebuild it.
        /// </summary>
        private readonly ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm> _groupsItems = new ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm>();
        private readonly List<CarGroup> _allGroups;
        
        public Guid Id { get; set; }
        public string ExternalOwnerId { get; set; }
        public string ExternalSysId { get; set; }
        public string ExternalId { get; set; }

        public ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm> GroupsItems
        {
            get
            {
                // If the full group list is empty, this check passes on every read and nothing is
                // added.
                if (!_groupsItems.Any())
                {
                    foreach (CarGroup group in _allGroups)
                    {
                        _groupsItems.Add(new CarGroupComboWithCheckBoxesVm(group, _carRecord.Groups.Contains(group), group.Color.GetColorFromInt()));
                    }
                }
                return _groupsItems;
            }
        }

        public string LicensePlateNumber
        {
            get => NotifyPropertyGet(() => LicensePlateNumber);
            // The value goes through PlateNumberHelper.RemoveSpaces before it is stored, so the
            // getter returns that form rather than the raw input.
            set => NotifyPropertySet(() => LicensePlateNumber, PlateNumberHelper.RemoveSpaces(value));
        }

        public string CarModel
        {
            get => NotifyPropertyGet(() => CarModel);
            set => NotifyPropertySet(() => CarModel, value);
        }

        public string CarColor
        {
            get => NotifyPropertyGet(() => CarColor);
            set => NotifyPropertySet(() => CarColor, value);
        }

        public bool IsAlarm
        {
            get => NotifyPropertyGet(() => IsAlarm);
            private set => NotifyPropertySet(() => IsAlarm, value);
        }

        public bool IsInCarDatabase
        {
            get => NotifyPropertyGet(() => IsInCarDatabase);
            private set => NotifyPropertySet(() => IsInCarDatabase, value);
        }

        public string CarOwnerFirstName
        {
            get => NotifyPropertyGet(() => CarOwnerFirstName);
            set
            {
                NotifyPropertySet(() => CarOwnerFirstName, value);
                // Each owner name part raises CarOwner too, because that property is derived from
                // all three.
                OnPropertyChanged("CarOwner");
            }
        }

        public string CarOwnerSecondName
        {
            get => NotifyPropertyGet(() => CarOwnerSecondName);
            set
            {
                NotifyPropertySet(() => CarOwnerSecondName, value);
                OnPropertyChanged("CarOwner");
            }
        }

        public string CarOwnerThirdName
        {
            get => NotifyPropertyGet(() => CarOwnerThirdName);
            set
            {
                NotifyPropertySet(() => CarOwnerThirdName, value);
                OnPropertyChanged("CarOwner");
            }
        }

        public string AdditionalInfo
        {
            get => NotifyPropertyGet(() => AdditionalInfo);
            set => NotifyPropertySet(() => AdditionalInfo, value);
        }

        public DrawingBrush GroupsBrush
        {
            get
            {
                List<CarGroup> carGroups = _allGroups.Where(carGroup => _carRecord.Groups.Contains(carGroup)).ToList();

                if (carGroups.Any())
                {
                    return carGroups.Select(carGroup => carGroup.Color.GetColorFromInt()).ToList().GetBrushFromColor();
                }
                else
                {
                    // An empty brush stands for a record with no known groups.
                    return new DrawingBrush();
                }
            }
        }

        public string CarOwner
        {
            get
            {
                if (!string.IsNullOrEmpty(CarOwnerSecondName) || !string.IsNullOrEmpty(CarOwnerFirstName) ||
                    !string.IsNullOrEmpty(CarOwnerThirdName))
                {
                    // The parts are ordered second, first, third, and blanks are not trimmed. With
                    // only the first name X set, the result is " X ".
                    return $"{CarOwnerSecondName} {CarOwnerFirstName} {CarOwnerThirdName}";
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public string Groups
        {
            // Names follow the full group list's order, not the record's. With groups A, B and C
            // and the record holding A and C, the result is "A, C".
            get {var groups = String.Empty;
                foreach (CarGroup carGroup in _allGroups)
                {
                    if (_carRecord.Groups.Contains(carGroup))
                    {
                        if (!string.IsNullOrEmpty(groups))
                        {
                            groups += ", ";
                        }
                        groups += carGroup.Name;
                    }
                }
                return groups;
            }
        }
        
        public ICommand DoubleClickCommand
        {
            get => NotifyPropertyGet(() => DoubleClickCommand);
            set => NotifyPropertySet(() => DoubleClickCommand, value);
        }

        /// <summary>
        /// IsAlarm and IsInCarDatabase have private setters, so they are fixed here for the
        /// object's lifetime.
        /// </summary>
        public CarDatabaseRecordVm(CarRecord carRecord, List<CarGroup> allGroups, bool isAlarm = false, bool isInCarDatabase = true)
        {
            _allGroups = allGroups;
            _carRecord = carRecord;
            IsAlarm = isAlarm;
            IsInCarDatabase = isInCarDatabase;
            Id = carRecord.Id;
            ExternalId = carRecord.ExternalId;
            ExternalSysId = carRecord.ExternalSysId;
            ExternalOwnerId = carRecord.ExternalOwnerId;
            CarModel = carRecord.CarModel;
            LicensePlateNumber = _carRecord.LicensePlateNumber;
            CarColor = carRecord.CarColor;
            AdditionalInfo = carRecord.AdditionalInfo;
            CarOwnerSecondName = carRecord.CarOwnerSecondName;
            CarOwnerThirdName = carRecord.CarOwnerThirdName;
            CarOwnerFirstName = carRecord.CarOwnerFirstName;
        }

        /// <summary>
        /// Groups come from the kept record, not from the checkboxes. Checkbox edits reach the
        /// result only after UpdateGroupsInRecord.
        /// </summary>
        public CarRecord GetRecord()
        {
            return new CarRecord
                   {
                       Id = Id,
                       ExternalId = ExternalId,
                       ExternalSysId = ExternalSysId,
                       ExternalOwnerId = ExternalOwnerId,
                       LicensePlateNumber = LicensePlateNumber,
                       CarModel = CarModel, 
                       AdditionalInfo = AdditionalInfo, 
                       CarOwnerFirstName = CarOwnerFirstName, 
                       CarOwnerSecondName = CarOwnerSecondName,
                       CarOwnerThirdName = CarOwnerThirdName,
                       CarColor = CarColor,
                       Groups = _allGroups.Where(carGroup => _carRecord.Groups.Contains(carGroup)).ToList()
                   };
        }

        public CarDatabaseRecordVm GetCopy()
        {
            // The copy always has IsAlarm false and IsInCarDatabase true, whatever this instance
            // holds.
            return new CarDatabaseRecordVm(GetRecord(), _allGroups, false);
        }

        /// <summary>
        /// The kept record becomes a new record built from the other item. The checkbox states,
        /// which would not rebuild on their own, are then reset and copied over.
        /// </summary>
        public void FillItemFromAnother(CarDatabaseRecordVm item)
        {
            _carRecord = item.GetRecord();
            Id = _carRecord.Id;
            ExternalId = _carRecord.ExternalId;
            ExternalSysId = _carRecord.ExternalSysId;
            ExternalOwnerId = _carRecord.ExternalOwnerId;
            CarModel = _carRecord.CarModel;
            LicensePlateNumber = _carRecord.LicensePlateNumber;
            CarColor = _carRecord.CarColor;
            AdditionalInfo = _carRecord.AdditionalInfo;
            CarOwnerSecondName = _carRecord.CarOwnerSecondName;
            CarOwnerThirdName = _carRecord.CarOwnerThirdName;
            CarOwnerFirstName = _carRecord.CarOwnerFirstName;
            foreach (CarGroupComboWithCheckBoxesVm combo in GroupsItems)
            {
                combo.IsSelected = false;
            }

            foreach (CarGroupComboWithCheckBoxesVm group in item.GroupsItems)
            {
                // Groups are matched by Id here, and those of the other item that are missing from
                // this list are ignored.
                if (GroupsItems.Any(a => a.GroupVm.Id == group.GroupVm.Id))
                {
                    GroupsItems.First(a => a.GroupVm.Id == group.GroupVm.Id).IsSelected = group.IsSelected;
                }
            }
        }

        /// <summary>
        /// Rebuilds the kept record's group list in place from the checked boxes. The list is first
        /// cleared, and then each checked box adds the matching groups by Id, skipping any group
        /// already present.
        /// </summary>
        public void UpdateGroupsInRecord()
        {
            _carRecord.Groups.Clear();
            foreach (CarGroupComboWithCheckBoxesVm comboWithCheckBoxesItem in GroupsItems)
            {
                if (comboWithCheckBoxesItem.IsSelected)
                {
                    foreach (CarGroup cg in _allGroups.Where(gr => gr.Id == comboWithCheckBoxesItem.GroupVm.Id).ToList().Where(carGroup => !_carRecord.Groups.Contains(carGroup)))
                    {
                        _carRecord.Groups.Add(cg);
                    }
                }
            }
            // Both display properties read the group list just rewritten, so bound views must be
            // told to re-read them.
            OnPropertyChanged("GroupsBrush");
            OnPropertyChanged("Groups");
        }
    }
}
