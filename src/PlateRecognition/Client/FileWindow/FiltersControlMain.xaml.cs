/*
 * Backs a filter panel that keeps three check-box combo lists (groups, channels, directions) in
 * step with a DbFilter taken from the DataContext. When the DataContext changes, or Update is
 * called, the checks are rebuilt from the filter. Apply copies the checked items back into the
 * filter. Apply, clear and DataContext changes all raise ApplyHandler so listeners can rerun the
 * query. The Use*Filter flags raise PropertyChanged for bindings. The expander handlers move a
 * panel between two grids.
 */
namespace PlateRecognition.Client.FileWindow
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Common;
    using PlateRecognition.Common.Database;
    using static Localization.Strings.AutoVPRSPlugin;
    using AutoVPRSPlugin.Database;

    /// <summary>
    /// Interaction logic for FiltersControlMain.xaml
    /// </summary>
    public partial class FiltersControlMain : INotifyPropertyChanged, IUpdateable
    {
        /// <summary>
        /// Raised with null sender and null arguments after the filter is applied, cleared or
        /// replaced through the DataContext.
        /// </summary>
        public event EventHandler ApplyHandler;

        /// <summary>
        /// The combo boxes are bound to these exact collection instances in the constructor.
        /// </summary>
        private ComboWithCheckBoxesItems<GroupItem> _groups = new ComboWithCheckBoxesItems<GroupItem>();
        private ComboWithCheckBoxesItems<ChannelItem> _channels = new ComboWithCheckBoxesItems<ChannelItem>();
        private ComboWithCheckBoxesItems<DirectionItem> _directions = new ComboWithCheckBoxesItems<DirectionItem>();

        public FiltersControlMain()
        {
            InitializeComponent();

            CbGroups.ItemsSource = _groups;
            CbChannels.ItemsSource = _channels;
            CbDirections.ItemsSource = _directions;

            // The direction codes are 1 for in, -1 for out and 0 for unknown; the same values are
            // copied into Filter.Directions and matched against it.
            _directions.Add(new DirectionItem(1, Enums.In, false));
            _directions.Add(new DirectionItem(-1, Enums.Out, false));
            _directions.Add(new DirectionItem(0, Enums.Unknown, false));

            // Fills the group list from the database before the first DataContext change can call
            // Update.
            GroupReinit();
        }

        /// <summary>
        /// Asks DbClient to reload its groups, then adds one unchecked GroupItem per group returned
        /// and refreshes the combo's display text.
        /// </summary>
        public void GroupReinit()
        {
            FiltersControl.Groups.Clear();
            DbClient.GroupsReInitialize();

            foreach (var group in DbClient.GetGroups())
            {
                Groups.Add(new GroupItem(group, false));
            }
            CbGroups.SetText();
        }

        private bool _useChannelsFilter;
        /// <summary>
        /// Each Use*Filter setter raises PropertyChanged on every assignment, even when the value
        /// is unchanged; these flags belong to the control and are separate from
        /// Filter.UseTimeFilter.
        /// </summary>
        public bool UseChannelsFilter
        {
            get { return _useChannelsFilter; }
            set
            {
                _useChannelsFilter = value;
                NotifyPropertyChanged("UseChannelsFilter");
            }
        }

        private bool _useVinCodeFilter;
        public bool UseVinCodeFilter
        {
            get { return _useVinCodeFilter; }
            set
            {
                _useVinCodeFilter = value;
                NotifyPropertyChanged("UseVinCodeFilter");
            }
        }

        private bool _useMetaInfoFilter;
        public bool UseMetaInfoFilter
        {
            get { return _useMetaInfoFilter; }
            set
            {
                _useMetaInfoFilter = value;
                NotifyPropertyChanged("UseMetaInfoFilter");
            }
        }

        private bool _useSpeedFilter;
        public bool UseSpeedFilter
        {
            get { return _useSpeedFilter; }
            set
            {
                _useSpeedFilter = value;
                NotifyPropertyChanged("UseSpeedFilter");
            }
        }

        private bool _useTimeFilter;
        public bool UseTimeFilter
        {
            get { return _useTimeFilter; }
            set
            {
                _useTimeFilter = value;
                NotifyPropertyChanged("UseTimeFilter");
            }
        }

        private bool _useColorFilter;
        public bool UseColorFilter
        {
            get { return _useColorFilter; }
            set
            {
                _useColorFilter = value;
                NotifyPropertyChanged("UseColorFilter");
            }
        }

        private bool _useDirectionFilter;
        public bool UseDirectionFilter
        {
            get { return _useDirectionFilter; }
            set
            {
                _useDirectionFilter = value;
                NotifyPropertyChanged("UseDirectionFilter");
            }
        }

        public ComboWithCheckBoxesItems<GroupItem> Groups
        {
            get
            {
                return _groups;
            }

            set
            {
                _groups = value;
            }
        }

        public ComboWithCheckBoxesItems<ChannelItem> Channels
        {
            get
            {
                return _channels;
            }

            set
            {
                _channels = value;
            }
        }

        public ComboWithCheckBoxesItems<DirectionItem> Directions
        {
            get
            {
                return _directions;
            }

            set
            {
                _directions = value;
            }
        }

        public DbFilter Filter;

        /// <summary>
        /// Does nothing until a DbFilter has arrived through the DataContext. Each list in Filter
        /// is emptied and refilled with the ids or codes of the checked items, so an unchecked list
        /// leaves that filter list empty.
        /// </summary>
        public void ApplyFilterClick(object sender, EventArgs e)
        {
            if (Filter == null)
                return;

            Filter.Groups.Clear();
            foreach (var item in _groups)
            {
                if (item.IsSelected)
                    Filter.Groups.Add(item.Group.Id);
            }
            CbGroups.SetText();

            Filter.Channels.Clear();
            foreach (var item in _channels)
            {
                if (item.IsSelected)
                    Filter.Channels.Add(item.ChannelId);
            }
            CbChannels.SetText();

            Filter.Directions.Clear();
            foreach (var item in _directions)
            {
                if (item.IsSelected)
                    Filter.Directions.Add(item.Direction);
            }
            CbDirections.SetText();

            // Spaces are removed from the plate text before listeners query, so "AB 123" is
            // searched as "AB123".
            if (Filter.PlateString != null)
            {
                Filter.PlateString = Filter.PlateString.Replace(" ", "");
            }

            if (ApplyHandler != null)
            {
                ApplyHandler(null, null);
            }
        }

        /// <summary>
        /// Resets the text fields and Id to empty values and unchecks every combo item, then raises
        /// ApplyHandler. The Use*Filter flags and the time range are left as they are.
        /// </summary>
        public void ClearFilterClick(object sender, RoutedEventArgs e)
        {
            Filter.Id = Guid.Empty;
            Filter.AdditionalInfo = string.Empty;
            Filter.FirstName = string.Empty;
            Filter.LastName = string.Empty;
            Filter.Patronymic = string.Empty;
            Filter.PlateString = string.Empty;
            Filter.CarVinCode = string.Empty;
            Filter.CarBrand = string.Empty;
            Filter.CarColor = string.Empty;

            Filter.Channels.Clear();
            foreach (var item in _channels)
            {
                item.IsSelected = false;
            }

            Filter.Groups.Clear();
            foreach (var item in _groups)
            {
                item.IsSelected = false;
            }

            Filter.Directions.Clear();
            foreach (var item in _directions)
            {
                item.IsSelected = false;
            }

            if (ApplyHandler != null)
            {
                ApplyHandler(null, null);
            }
        }

        /// <summary>
        /// Rebuilds the checks from Filter, the reverse of ApplyFilterClick. An id in Filter with
        /// no matching item is ignored, and a duplicate id just checks the same item again.
        /// </summary>
        public void Update()
        {
            if (Filter == null)
                return;

            // Every selection is cleared first and then rebuilt from Filter, so items absent from
            // Filter end up unchecked.
            foreach (var item in _groups)
            {
                item.IsSelected = false;
            }
            foreach (var guid in Filter.Groups)
            {
                foreach (var item in _groups)
                {
                    if (guid == item.Group.Id)
                        item.IsSelected = true;
                }
            }
            CbGroups.SetText();

            foreach (var item in _channels)
            {
                item.IsSelected = false;
            }
            foreach (var guid in Filter.Channels)
            {
                foreach (var item in _channels)
                {
                    if (guid == item.ChannelId)
                        item.IsSelected = true;
                }
            }
            CbChannels.SetText();

            foreach (var item in _directions)
            {
                item.IsSelected = false;
            }
            foreach (var direction in Filter.Directions)
            {
                foreach (var item in _directions)
                {
                    if (item.Direction == direction)
                        item.IsSelected = true;
                }
            }
            CbDirections.SetText();
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raising through a null check keeps a set from failing when nothing is subscribed.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// DataContext is cast with "as", so a context that is not a DbFilter sets Filter to null;
        /// Update then returns early, but ApplyHandler is still raised.
        /// </summary>
        private void FiltersControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Filter = DataContext as DbFilter;
            // Update runs before the plate text is normalized, so the combos reflect the new
            // filter before listeners are notified.
            Update();

            if (Filter != null && Filter.PlateString != null)
            {
                Filter.PlateString = Filter.PlateString.Replace(" ", "");
            }

            if (ApplyHandler != null)
            {
                ApplyHandler(null, null);
            }
        }

        /// <summary>
        /// Turns on the time filter. If either bound is still DateTime.MinValue, both are set to
        /// the last five minutes; for example, at 12:00 the range becomes 11:55 to 12:00.
        /// DateTime.Now is read twice, so the end can be a tick later than start plus five minutes.
        /// </summary>
        private void rbSetDTInterval_Checked(object sender, RoutedEventArgs e)
        {
            Filter.UseTimeFilter = true;
            if (Filter.StartTime == DateTime.MinValue || Filter.EndTime == DateTime.MinValue)
            {
                Filter.StartTime = DateTime.Now.AddMinutes(-5);
                Filter.EndTime = DateTime.Now;
            }
        }

        private void rbLastEvents_Checked(object sender, RoutedEventArgs e)
        {
            Filter.UseTimeFilter = false;
        }

        /// <summary>
        /// Filter is passed by ref so the preset handler can replace the filter instance held here.
        /// </summary>
        private void Presets_Click(object sender, RoutedEventArgs e)
        {
            Common.Presets.Presets_Click(sender, e, ref Filter, this);
        }

        /// <summary>
        /// The panel is removed from MainGrid before being added to FilterGrid because a WPF
        /// element can have only one parent panel at a time. It is docked to the bottom right, and
        /// ResizedColumn is collapsed to zero width while expanded.
        /// </summary>
        private void Expander_OnExpanded(object sender, RoutedEventArgs e)
        {
            MainGrid.Children.Remove(ExpandedPanel);
            FilterGrid.Children.Add(ExpandedPanel);
            ExpandedPanel.HorizontalAlignment = HorizontalAlignment.Right;
            ExpandedPanel.VerticalAlignment = VerticalAlignment.Bottom;
            ResizedColumn.Width = new GridLength(0);
        }

        /// <summary>
        /// Moves the panel back to MainGrid in the same remove-then-add order and restores
        /// ResizedColumn to 140. The alignments set on expand are not reset here.
        /// </summary>
        private void Expander_OnCollapsed(object sender, RoutedEventArgs e)
        {
            FilterGrid.Children.Remove(ExpandedPanel);
            MainGrid.Children.Add(ExpandedPanel);
            ResizedColumn.Width = new GridLength(140);
        }
    }
}
