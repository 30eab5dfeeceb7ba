/*
 * Hosts the filter panel that edits a shared DBFilter object taken from the control's DataContext.
 * Two checkbox combo collections mirror the filter's id lists: groups, and channels for real-time
 * filters. DataContextChanged and Update copy ids from the filter into item selections, and Apply
 * copies the selections back and raises ApplyHandler. Reset clears the name, group, channel and
 * identification fields before raising the same event. For archive filters, the radio buttons and
 * the presets menu write the time range straight into the filter.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FaceVACSPlugin.Database;
using static Localization.Strings.FaceRecognitionPlugin;
using AutoVPRSPluginStrings = Localization.Strings.AutoVPRSPlugin;

namespace FaceVACSPlugin.GUI
{
    public partial class FiltersControl : UserControl, IUpdateable, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound as the ItemsSource of cbGroups in the constructor, rebuilt by Update and kept in
        /// step with filter.Groups by the handlers below.
        /// </summary>
        private readonly ComboWithCheckBoxesItems<GroupItem> groups = new ComboWithCheckBoxesItems<GroupItem>();
        /// <summary>
        /// Channel choices for cbChannels; they are read or written only when the filter is a
        /// DBFilterRT.
        /// </summary>
        private readonly ComboWithCheckBoxesItems<ChannelItem> channels = new ComboWithCheckBoxesItems<ChannelItem>();
        /// <summary>
        /// Set from DataContext whenever it changes; Update does nothing while it is null, and the
        /// click handlers use it directly.
        /// </summary>
        public DBFilter filter;

        /// <summary>
        /// Backing fields of the Use* properties below; each setter raises PropertyChanged with the
        /// property's own name so bound views refresh.
        /// </summary>
        private bool useChannelsFilter;
        private bool useIdentFilter;
        private bool useNotIdentFilter;
        private bool useTimeFilter;

        /// <summary>
        /// Raised after Apply or Reset has written the current selections into filter, so listeners
        /// see the updated filter when they run.
        /// </summary>
        public event EventHandler ApplyHandler;

        #region Constructor

        public FiltersControl()
        {
            InitializeComponent();

            // Later items are added to these same collection instances, so the combos never need
            // to be re-bound.
            cbGroups.ItemsSource = groups;
            cbChannels.ItemsSource = channels;
        }
        #endregion

        #region Properties

        public bool UseChannelsFilter
        {
            get => useChannelsFilter;
            set
            {
                useChannelsFilter = value;
                NotifyPropertyChanged("UseChannelsFilter");
            }
        }

        public bool UseIdentFilter
        {
            get => useIdentFilter;
            set
            {
                useIdentFilter = value;
                NotifyPropertyChanged("UseIdentFilter");
            }
        }

        public bool UseNotIdentFilter
        {
            get => useNotIdentFilter;
            set
            {
                useNotIdentFilter = value;
                NotifyPropertyChanged("UseNotIdentFilter");
            }
        }

        /// <summary>
        /// This flag belongs to the control and is separate from DBFilterARC.UseTimeFilter, which
        /// Reset and the radio button handlers set instead.
        /// </summary>
        public bool UseTimeFilter
        {
            get => useTimeFilter;
            set
            {
                useTimeFilter = value;
                NotifyPropertyChanged("UseTimeFilter");
            }
        }

        public ComboWithCheckBoxesItems<GroupItem> Groups => groups;

        public ComboWithCheckBoxesItems<ChannelItem> Channels => channels;
        #endregion

        #region EventHandlers

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            //внутренние хендлеры на событие применения фильтров

            filter.Ids.Clear();
            // Ids is cleared as well as Groups, and Groups is then rebuilt from the checked items
            // only, so unchecked groups drop out of the filter.
            filter.Groups.Clear();

            foreach (GroupItem group in groups)
                if (group.IsSelected) filter.Groups.Add(group.Group.Id);

            // Only a DBFilterRT has a channel list, so other filter types skip this step.
            if (filter is DBFilterRT)
            {
                DBFilterRT filterRt = filter as DBFilterRT;
                filterRt.Channels.Clear();

                foreach (ChannelItem channel in channels)
                    if (channel.IsSelected) filterRt.Channels.Add(channel.ChannelId);
            }

            // Listeners are called only after filter holds the new ids.
            if (ApplyHandler != null) ApplyHandler(this, new EventArgs());
        }

        /// <summary>
        /// Marks as selected the items whose ids are already in the new filter. Items not in it are
        /// unchecked, so selections from an earlier filter do not carry over.
        /// </summary>
        private void filtersControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            filter = DataContext as DBFilter;
            foreach (GroupItem group in groups)
            {
                group.IsSelected = filter.Groups.Contains(group.Group.Id);
            }

            // Called after the selections change so the closed combo shows the new selection.
            cbGroups.SetText();

            if (filter is DBFilterRT)
            {
                DBFilterRT filterRt = filter as DBFilterRT;
                foreach (ChannelItem channel in channels)
                {
                    channel.IsSelected = filterRt.Channels.Contains(channel.ChannelId);
                }

                cbChannels.SetText();
            }
        }

        /// <summary>
        /// Returns the filter to an unrestricted state and applies it at once: text criteria are
        /// emptied, group and channel items are unchecked together with the id lists they mirror,
        /// and the identification and time flags of the filter subtypes are switched off.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            //сбрасываем все лишние фильтры
            filter.Ids.Clear();
            filter.AdditionalInfo = string.Empty;
            filter.FirstName = string.Empty;
            filter.LastName = string.Empty;
            filter.Patronymic = string.Empty;
            filter.Groups.Clear();
            // Unchecking the items keeps the combo in step with the emptied filter.Groups; without
            // it, the next Apply would add the old groups back.
            foreach (GroupItem group in groups)
                group.IsSelected = false;

            cbGroups.SetText();

            if (filter is DBFilterRT)
            {
                foreach (ChannelItem channel in channels)
                    channel.IsSelected = false;

                cbChannels.SetText();
                (filter as DBFilterRT).Channels.Clear();
                (filter as DBFilterRT).IsOnlyIdentifiedFaces = false;
                (filter as DBFilterRT).IsOnlyNotIdentifiedFaces = false;
            }

            // An archive filter has no channels but has a time flag; turning the flag off leaves
            // the filter as rbLastEvents_Checked would.
            if (filter is DBFilterARC)
            {
                (filter as DBFilterARC).UseTimeFilter = false;
            }

            //применяем новые установки
            if (ApplyHandler != null) ApplyHandler(this, new EventArgs());
        }

        private void NotifyPropertyChanged(string info)
        {
            // A null PropertyChanged means nothing has subscribed, and the check avoids invoking a
            // null delegate.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// This handler and the next one make the two checkboxes mutually exclusive: checking one
        /// unchecks the other, so at most one identification restriction is shown as active.
        /// </summary>
        private void cbOnlyIdentFaces_Checked(object sender, RoutedEventArgs e)
        {
            cbOnlyNotIdentFaces.IsChecked = false;
        }

        private void cbOnlyNotIdentFaces_Checked(object sender, RoutedEventArgs e)
        {
            cbOnlyIdentFaces.IsChecked = false;
        }

        /// <summary>
        /// Reloads the group list from the database. The first entry is a synthetic "no group" with
        /// Guid.Empty, selected when filter.Groups contains Guid.Empty.
        /// </summary>
        public void Update()
        {
            // Clearing first means a repeated call doesn't duplicate items; with no filter set,
            // the list stays empty.
            filtersControl.Groups.Clear();
            if (filter != null)
            {
                // This local groups shadows the groups field: it holds DBGroup records read from
                // the database, while filtersControl.Groups is the combo collection.
                var groups = Database.DBClient.GetGroups();
                filtersControl.Groups.Add(new GroupItem(new DBGroup(Guid.Empty, Localization.Strings.FaceRecognitionPlugin.FiltersControl.NoGroup), filter.Groups.Contains(Guid.Empty)));
                foreach (var g in groups)
                {
                    // Each item starts checked when filter.Groups already holds its id, so
                    // reloading keeps the user's choice.
                    filtersControl.Groups.Add(new GroupItem(g, filter.Groups.Contains(g.Id)));
                }

                cbGroups.SetText();
            }
        }

        /// <summary>
        /// При выборе даты включаем интервал в фильтре
        /// </summary>
        private void rbSetDTInterval_Checked(object sender, RoutedEventArgs e)
        {
            var arcFilter = filter as DBFilterARC;

            arcFilter.UseTimeFilter = true;

            // MinValue on either bound means the range was never set, so a default window of the
            // last five minutes is used; checked at 14:30, it gives 14:25 to 14:30. An existing
            // range is kept.
            if (arcFilter.StartTime == DateTime.MinValue || arcFilter.EndTime == DateTime.MinValue)
            {
                arcFilter.StartTime = DateTime.Now.AddMinutes(-5);
                arcFilter.EndTime = DateTime.Now;
            }

        }

        /// <summary>
        /// При выборе последних отметок, выключаем интервал в фильтре
        /// </summary>
        private void rbLastEvents_Checked(object sender, RoutedEventArgs e)
        {
            var arcFilter = filter as DBFilterARC;
            arcFilter.UseTimeFilter = false;
        }
        #endregion
        /// <summary>
        /// The field: target puts NonSerialized on the event's backing delegate field, which keeps
        /// subscribers out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Builds a fresh context menu of time presets on every click and opens it under the
        /// button; each item's handler writes StartTime and EndTime into the archive filter
        /// captured when the menu was built.
        /// </summary>
        private void Presets_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var cntxMenu = new ContextMenu();
            var arcFilter = filter as DBFilterARC;

            var subMenu_1 = new MenuItem()
            {
                Header = AutoVPRSPluginStrings.FiltersControlMain.Last10min
            };
            subMenu_1.Click += (snd, args) =>
            {
                arcFilter.EndTime = DateTime.Now;
                // StartTime is computed from EndTime so both bounds come from one clock reading.
                arcFilter.StartTime = arcFilter.EndTime.AddMinutes(-10);
            };
            cntxMenu.Items.Add(subMenu_1);

            var subMenu_2 = new MenuItem()
            {
                Header = AutoVPRSPluginStrings.FiltersControlMain.Last30min
            };
            subMenu_2.Click += (snd, args) =>
            {
                arcFilter.EndTime = DateTime.Now;
                arcFilter.StartTime = arcFilter.EndTime.AddMinutes(-30);
            };
            cntxMenu.Items.Add(subMenu_2);

            var subMenu_3 = new MenuItem()
            {
                Header = AutoVPRSPluginStrings.FiltersControlMain.LastHour
            };
            subMenu_3.Click += (snd, args) =>
            {
                arcFilter.EndTime = DateTime.Now;
                arcFilter.StartTime = arcFilter.EndTime.AddHours(-1);
            };
            cntxMenu.Items.Add(subMenu_3);

            var subMenu_4 = new MenuItem()
            {
                Header = AutoVPRSPluginStrings.FiltersControlMain.Today
            };
            subMenu_4.Click += (snd, args) =>
            {
                arcFilter.EndTime = DateTime.Now;
                // The range runs from today's midnight to the current moment.
                arcFilter.StartTime = DateTime.Today;
            };
            cntxMenu.Items.Add(subMenu_4);

            var subMenu_5 = new MenuItem()
            {
                Header = AutoVPRSPluginStrings.FiltersControlMain.Tomorrow
            };
            subMenu_5.Click += (snd, args) =>
            {
                // This preset covers the whole previous day, from yesterday's midnight to today's
                // midnight, and does not use the current time.
                arcFilter.StartTime = DateTime.Today.AddDays(-1);
                arcFilter.EndTime = DateTime.Today;
            };
            cntxMenu.Items.Add(subMenu_5);

            var subMenu_6 = new MenuItem()
            {
                Header = AutoVPRSPluginStrings.FiltersControlMain.ThisWeek
            };
            subMenu_6.Click += (snd, args) =>
            {
                var today = DateTime.Now;
                // DayOfWeek counts Sunday as 0 and Monday as 1, so 1 minus the day gives the
                // offset back to Monday; on Wednesday (3) it is -2. On Sunday that would be +1, so
                // -6 is used to reach the Monday six days earlier.
                var monday = today.DayOfWeek != DayOfWeek.Sunday
                ? 1 - (int)today.DayOfWeek
                : -6;
                // The start is Monday at midnight because it is built from DateTime.Today, while
                // the end is the current time.
                arcFilter.StartTime = DateTime.Today.AddDays(monday);
                arcFilter.EndTime = today;
            };
            cntxMenu.Items.Add(subMenu_6);

            var subMenu_7 = new MenuItem()
            {
                Header = AutoVPRSPluginStrings.FiltersControlMain.LastWeek
            };
            subMenu_7.Click += (snd, args) =>
            {
                // EndTime is this week's Monday at midnight and StartTime is seven days before it.
                // Sunday uses -6, as in the "this week" preset.
                var today = DateTime.Today;
                var monday = today.DayOfWeek != DayOfWeek.Sunday
                ? 1 - (int)today.DayOfWeek
                : -6;
                arcFilter.EndTime = today.AddDays(monday);
                arcFilter.StartTime = arcFilter.EndTime.AddDays(-7);
            };
            cntxMenu.Items.Add(subMenu_7);

            cntxMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
            // Custom placement puts the menu's top-left corner at the button's bottom-left corner,
            // converted into this control's coordinates because the placement target is this
            // control rather than the button.
            cntxMenu.CustomPopupPlacementCallback = new CustomPopupPlacementCallback((popupSize, targetSize, offset) =>
            {
                // Computed when the menu opens, from the button's actual height, so the offset
                // follows the current layout.
                var pos = button.TransformToAncestor(this).Transform(new Point(0, button.ActualHeight));
                var placement = new CustomPopupPlacement(pos, System.Windows.Controls.Primitives.PopupPrimaryAxis.None);

                return new CustomPopupPlacement[] { placement };
            });

            cntxMenu.PlacementTarget = this;
            cntxMenu.IsOpen = true;
        }
    }
}
