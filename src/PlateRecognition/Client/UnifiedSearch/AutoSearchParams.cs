/*
 * Holds the search form's filter values for the plate search UI and announces each change through
 * PropertyChanged for bindings and through SettingsChange for whoever owns the form. The
 * constructor rebuilds the form from a flat settings object, matching the stored comma-separated
 * direction and group titles against the checkbox items. Those items are built lazily the first
 * time the Groups or Directions getter is read, with groups loaded from the database. ClearCommand
 * runs Clear, which blanks the text fields and unchecks every item through the same setters.
 */
using System;
using GUISDK;
using Gardalor.GUI;
using Gardalor.Search;
using AutoVPRSPlugin;
using static Localization.Strings.AutoVPRSPlugin;
using PlateRecognition.Common.Database;
using AutoVPRSPlugin.Database;
using GUISDK.Controls;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.FileWindow;
using System.ComponentModel;
using System.Windows.Input;

namespace PlateRecognition.Client.UnifiedSearch
{
    /// <summary>
    /// Bindable search form state. Every effective change raises PropertyChanged and
    /// SettingsChange, including toggling any group or direction checkbox.
    /// </summary>
    public class AutoSearchParams : SearchParams, INotifyPropertyChanged
    {
        /// <summary>
        /// A plain delegate field rather than an event, so any holder can replace or null it. It is
        /// invoked with no arguments after PropertyChanged, and also directly by checkbox items
        /// whose SelectionChange was wired in the getters.
        /// </summary>
        public Action SettingsChange;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler into a local means that a subscriber removed on another thread
            // between the null check and the call cannot cause a null dereference.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SettingsChanged()
        {
            // The same local-copy pattern as in OnPropertyChanged, for the same reason.
            Action change = SettingsChange;
            if (change != null)
                change();
        }

        private string _plateString;

        public string PlateString
        {
            get
            {
                return _plateString;
            }
            set
            {
                // Assigning the same value raises no notifications. The constructor relies on
                // this, since it sets every property through its setter.
                if (value != _plateString)
                {
                    _plateString = value;
                    OnPropertyChanged("PlateString");
                    SettingsChanged();
                }
            }
        }

        private string _carBrand;

        public string CarBrand
        {
            get
            {
                return _carBrand;
            }
            set
            {
                // String comparison here is by value, so null and "" count as different. Setting
                // "" over a null field therefore raises both notifications.
                if (value != _carBrand)
                {
                    _carBrand = value;
                    OnPropertyChanged("CarBrand");
                    SettingsChanged();
                }
            }
        }

        private string _carColor;

        public string CarColor
        {
            get
            {
                return _carColor;
            }
            set
            {
                if (value != _carColor)
                {
                    _carColor = value;
                    OnPropertyChanged("CarColor");
                    SettingsChanged();
                }
            }
        }

        private string _lastName;

        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                if (value != _lastName)
                {
                    _lastName = value;
                    OnPropertyChanged("LastName");
                    SettingsChanged();
                }
            }
        }

        private string _firstName;

        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                if (value != _firstName)
                {
                    _firstName = value;
                    OnPropertyChanged("FirstName");
                    SettingsChanged();
                }
            }
        }

        private string _patronymic;

        public string Patronymic
        {
            get
            {
                return _patronymic;
            }
            set
            {
                if (value != _patronymic)
                {
                    _patronymic = value;
                    OnPropertyChanged("Patronymic");
                    SettingsChanged();
                }
            }
        }



        private string _additionalInfo;

        public string AdditionalInfo
        {
            get
            {
                return _additionalInfo;
            }
            set
            {
                if (value != _additionalInfo)
                {
                    _additionalInfo = value;
                    OnPropertyChanged("AdditionalInfo");

                    SettingsChanged();
                }
            }
        }

        private ICommand _clearCommand;
        public ICommand ClearCommand
        {
            get{return _clearCommand;}
            // Unlike the filter properties, this setter has no equality check and does not raise
            // SettingsChange, because the command is not a search filter.
            set
            {
                _clearCommand = value;
                OnPropertyChanged("ClearCommand");
            }
        }

        /// <summary>
        /// Both lists start empty, and their getters fill them on first read, so code that reads
        /// the properties always sees populated lists.
        /// </summary>
        private ComboWithCheckBoxesItems<GroupItem> _groups = new ComboWithCheckBoxesItems<GroupItem>();
        private ComboWithCheckBoxesItems<DirectionItem> _directions = new ComboWithCheckBoxesItems<DirectionItem>();

        public ComboWithCheckBoxesItems<PlateRecognition.Client.FileWindow.GroupItem> Groups
        {
            get
            {
                // The list is filled lazily from the database on first read. If the database has
                // no groups, it is queried again on every read.
                if (_groups.Count == 0)
                {
                    // The groups are reinitialised before GetGroups is read each time the list has
                    // to be filled.
                    DbClient.GroupsReInitialize();
                    foreach (DBGroup group in DbClient.GetGroups())
                    {
                        // Every database group starts unchecked; the constructor then checks the
                        // ones named in the saved settings.
                        var groupItem = new GroupItem(group, false);
                        _groups.Add(groupItem);
                        // Handlers are attached only to items created here. Items in a list
                        // assigned through the setter do not raise SettingsChange on selection.
                        groupItem.SelectionChange += SettingsChanged;
                    }
                }
                return _groups;
            }
            set
            {
                // Assigning a list always raises both notifications, even when it is the same
                // instance.
                _groups = value;
                OnPropertyChanged("Groups");
                SettingsChanged();
            }
        }

        public ComboWithCheckBoxesItems<DirectionItem> Directions
        {
            get
            {
                if (_directions.Count == 0)
                {
                    // Direction values are 1 for In, -1 for Out and 0 for Unknown. They must match
                    // the list built in AutoSearchLogic.GetArchiveFiltersOptions.
                    var isItem = new DirectionItem(1, Enums.In, false);
                    isItem.SelectionChange += SettingsChanged;
                    _directions.Add(isItem);
                    isItem = new DirectionItem(-1, Enums.Out, false);
                    isItem.SelectionChange += SettingsChanged;
                    _directions.Add(isItem);
                    isItem = new DirectionItem(0, Enums.Unknown, false);
                    isItem.SelectionChange += SettingsChanged;
                    _directions.Add(isItem);
                }
                return _directions;
            }
            set
            {
                // Assigning an empty list makes the next read rebuild the three default direction
                // items.
                _directions = value;
                OnPropertyChanged("Directions");
                SettingsChanged();
            }
        }

        /// <summary>
        /// Restores the form from saved settings. Directions and groups are stored as
        /// comma-separated titles, and a title with no matching item is ignored.
        /// </summary>
        public AutoSearchParams(AutoSearchFilterSettingsBase settings)
        {
            // The command can always execute, and the parameter it receives is passed to Clear,
            // which ignores it.
            ClearCommand = new RelayCommand(p => Clear(p), p => true);

            // All fields start null, so every saved value that is not null raises PropertyChanged
            // and SettingsChange as it is applied.
            CarBrand = settings.CarBrand;
            CarColor = settings.CarColor;
            AdditionalInfo = settings.AdditionalInfo;
            FirstName = settings.FirstName;
            LastName = settings.LastName;
            Patronymic = settings.Patronymic;
            PlateString = settings.PlateString;

            // For example, a saved value of "In,Out" splits into two titles, which check the In
            // and Out items and leave Unknown unchecked. Reading Directions here builds the items
            // if they do not exist yet.
            string[] directionsSelected = settings.Directions.Split(',');
            
            foreach(DirectionItem dirItem in Directions)
            {
                // Each item is cleared before matching, so an item checked earlier ends up
                // unchecked unless its title is listed.
                dirItem.IsSelected = false;
                foreach(string he in directionsSelected)
                {
                    if(he == dirItem.Title)
                    {
                        dirItem.IsSelected = true;
                    }
                }
            }

            // Reading Groups on the next line may query the database if no groups have been loaded
            // yet.
            string[] groupsSelected = settings.Groups.Split(',');

            foreach(PlateRecognition.Client.FileWindow.GroupItem group in Groups)
            {
                group.IsSelected = false;
                foreach (string he in groupsSelected)
                {
                    if (he == group.Title)
                    {
                        group.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Resets every filter. Each change raises its own notifications, so SettingsChange may
        /// fire many times.
        /// </summary>
        void Clear(object obj)
        {
            // Empty strings are used rather than null, and GetArchiveFiltersOptions adds no
            // condition for an empty field, so a cleared form filters on nothing.
            AdditionalInfo = "";
            FirstName = "";
            LastName = "";
            Patronymic = "";
            PlateString = "";
            CarBrand = "";
            CarColor = "";
            // Unchecking goes through IsSelected, so items wired in the getters each raise
            // SettingsChange when they change.
            foreach (PlateRecognition.Client.FileWindow.GroupItem groupItem in Groups)
            {
                groupItem.IsSelected = false;
            }
            foreach (var dirItem in Directions)
            {
                dirItem.IsSelected = false;
            }
        }
    }
}
