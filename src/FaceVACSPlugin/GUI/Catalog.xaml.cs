/*
 * A WPF catalog that pages through the persons held by DBClient, shows them in a list, and lets
 * the user add, edit and delete them. Each reload calls DBClient.PersonsReInitialize with the
 * current filter, page offset and configured page size inside a modal WaitDialog. It then rebuilds
 * the bound lvPersons collection from DBClient.GetPersons and resets the pager buttons. Selecting
 * a row puts its person into metaInfoControl and records currentPersonIndex, which
 * ApplyPersonChanges later uses to replace the saved row. Rows are built by
 * ListViewRecordCat.Create, and persons queued through AddRecord appear only after the next
 * Update.
 */
namespace FaceVACSPlugin.GUI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Media;

    using FaceVACSPlugin.Database;
    using FaceVACSPlugin.GUI.SelectPhoto;
    using FaceVACSPlugin.Log;

    /// <summary>
    /// Логика взаимодействия для Catalog.xaml
    /// </summary>
    public partial class Catalog : IUpdateable
    {
        /// <summary>
        /// Bound as lvRecords.ItemsSource, so its indices match lvRecords.SelectedIndex and
        /// currentPersonIndex.
        /// </summary>
        private ObservableCollection<ListViewRecordCat> lvPersons = new ObservableCollection<ListViewRecordCat>();
        /// <summary>
        /// Count of records skipped before the current page, passed to every PersonsReInitialize
        /// call; it moves in steps of RecordsPerPage and returns to 0 when the filter or the page
        /// size changes.
        /// </summary>
        private int pageOffset;

        /// <summary>
        /// Index in lvPersons of the row being edited, -1 for none; set by selection and by
        /// bAddRecord_Click, and read by ApplyPersonChanges to replace that row after a save.
        /// </summary>
        private int currentPersonIndex = -1;

        /// <summary>
        /// The same instance is the filtersControl's DataContext, is exposed through CurrentFilter,
        /// and is passed to each reload.
        /// </summary>
        private DBFilter currFilter = new DBFilter();

        /// <summary>
        /// Persons from AddRecord waiting for the next Update, which inserts them at the top of the
        /// list and then empties this list.
        /// </summary>
        private List<DBPerson> toAddList = new List<DBPerson>();

        /// <summary>
        /// Конструктор
        /// </summary>
        public Catalog()
        {
            // Setup errors are logged rather than rethrown, so the control is still constructed.
            try
            {
                InitializeComponent();

                this.pageOffset = 0;

                // A stored page size of 0 counts as unset and takes the selector's value; for
                // example, stored 0 with a selector showing 20 makes the config 20. Any other
                // stored value overrides the selector.
                if (PluginConfig.Config.CatalogConfig.RecordsPerPage == 0)
                {
                    PluginConfig.Config.CatalogConfig.RecordsPerPage = this.pageSelector.RecordsPerPage;
                }
                else
                {
                    this.pageSelector.RecordsPerPage = PluginConfig.Config.CatalogConfig.RecordsPerPage;
                }

                // Привязка ListView
                this.lvRecords.ItemsSource = this.lvPersons;

                // Привязка событий элементов
                this.metaInfoControl.ApplyHandler += this.ApplyPersonChanges;
                this.metaInfoControl.GroupsChangedHandler += this.GroupsChangedHandler;

                this.filtersControl.DataContext = this.currFilter;
                this.filtersControl.ApplyHandler += this.ApplyFilterHandler;

                // Each pager event changes pageOffset or the page size and then reloads through
                // Page_Changed.
                this.pageSelector.RecordsPerPageChanged += this.PageSelector_RecordsPerPageChanged;
                this.pageSelector.NextPageClicked += this.PageSelector_NextPageClicked;
                this.pageSelector.PrevPageClicked += this.PageSelector_PrevPageClicked;
            }
            catch (Exception ex)
            {
                AlrLogMgr.LogException(ex, string.Empty);
            }

            return;
        }

        public DBFilter CurrentFilter
        {
            get
            {
                return this.currFilter;
            }
        }

        /// <summary>
        /// Обновить каталог
        /// </summary>
        public void Update()
        {
            // Очистка
            this.metaInfoControl.DataContext = null;
            // currentPersonIndex is reset with the selection so that an index into the old list
            // isn't reused after the rebuild.
            this.lvRecords.SelectedIndex = -1;
            this.currentPersonIndex = -1;

            // Обновление аналитиков db клиента
            try
            {
                // Groups and the current page of persons are reloaded in the dialog's action, and
                // the code after ShowDialog reads the DBClient state that this action fills.
                WaitDialog dialog = new WaitDialog();
                dialog.Owner = IdentMenuItem.Instance.MainWindow;
                dialog.Initialize(
                    () =>
                        {
                            DBClient.GroupsReInitialize();
                            DBClient.PersonsReInitialize(this.currFilter, this.pageOffset, PluginConfig.Config.CatalogConfig.RecordsPerPage, true);
                        });

                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                AlrLogMgr.LogException(ex, string.Empty);
            }

            this.pageSelector.RecordsPerPage = PluginConfig.Config.CatalogConfig.RecordsPerPage;
            // Next is enabled when DBClient reports that more persons can be loaded; Prev is
            // enabled whenever the offset is not 0.
            this.pageSelector.NextPageEnabled = DBClient.PersonsMapCanBeExtended;
            this.pageSelector.PrevPageEnabled = this.pageOffset != 0;

            // Обновление аналитиков плагина
            this.metaInfoControl.Update();
            this.filtersControl.Update();

            // Добавление данных в ListView
            this.lvPersons.Clear();
            foreach (DBPerson person in DBClient.GetPersons())
            {
                this.lvPersons.Add(ListViewRecordCat.Create(person));
            }

            // Добавление только что созданных
            if (this.toAddList.Count != 0)
            {
                // Each queued person is inserted at index 0, so a queue of A then B ends up with B
                // above A. The queue is then cleared so no person is inserted twice.
                foreach (DBPerson person in this.toAddList)
                {
                    this.lvPersons.Insert(0, ListViewRecordCat.Create(person));
                }

                this.toAddList.Clear();
            }

            // When the list has rows, this raises lvRecords_SelectionChanged, which loads the
            // first person into the editor.
            this.lvRecords.SelectedIndex = 0;
        }

        private void ApplyFilterHandler(object sender, EventArgs e)
        {
            // The icon shows whether the filter has anything set; paging restarts at the first
            // page.
            this.filterStatusIcon.IsActive = !this.currFilter.IsEmpty;
            this.pageOffset = 0;

            // Reloads the first page with the new filter; the pager and list updates are queued to
            // the UI dispatcher at the plugin's default priority, so they run on the UI thread
            // after the reload.
            WaitDialog dialog = new WaitDialog();
            dialog.Owner = IdentMenuItem.Instance.MainWindow;
            dialog.Initialize(
                () =>
                {
                    DBClient.PersonsReInitialize(this.currFilter, this.pageOffset, PluginConfig.Config.CatalogConfig.RecordsPerPage, true);

                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(
                            () =>
                            {
                                this.pageSelector.NextPageEnabled = DBClient.PersonsMapCanBeExtended;
                                this.pageSelector.PrevPageEnabled = this.pageOffset != 0;

                                this.lvPersons.Clear();
                                foreach (DBPerson person in DBClient.GetPersons())
                                {
                                    this.lvPersons.Add(ListViewRecordCat.Create(person));
                                }
                            }),
                        Gardalor.SDKCommon.DefaultPluginDispatcherPriority);

                    return;
                });
            dialog.ShowDialog();
        }

        private void ApplyPersonChanges(object sender, EventArgs e)
        {
            // The person being saved is whatever the editor currently shows.
            DBPerson person = this.metaInfoControl.DataContext as DBPerson;
            // 0. Проверка на отсутствие образцов
            if (person.FacePatterns.Array.Count == 0)
            {
                MessageBox.Show(
                    global::Localization.Strings.FaceRecognitionPlugin.NeedOneSample,
                    global::Localization.Strings.FaceRecognitionPlugin.NeedOneSampleTitile,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                return;
            }

            // Stays null if the action never assigns it, which leads to the ServerFail branch
            // below.
            DBCommandResult result = null;
            WaitDialog dialog = new WaitDialog();
            dialog.Owner = IdentMenuItem.Instance.MainWindow;
            dialog.Initialize(
                () =>
                    {
                        // 1. Отправка в бд команды
                        if (DBClient.GetPerson(person.Id) == null)
                        {
                            AddPersonsCmd entity = new AddPersonsCmd(new List<DBPerson> { person });
                            result = DBCommandProcessor.Process(entity);
                        }
                        else
                        {
                            UpdatePersonsCmd entity = new UpdatePersonsCmd(new List<DBPerson> { person });
                            result = DBCommandProcessor.Process(entity);
                        }
                    });

            dialog.ShowDialog();

            // 2. Обработка результатов 
            if (result != null && result.IsOK)
            {
                // 2.1 Обновление CatalogAPI
                this.metaInfoControl.DataContext = null;
                this.lvRecords.SelectedIndex = -1;

                DBClient.AddPerson(person);
                this.lvPersons[this.currentPersonIndex] = ListViewRecordCat.Create(person);
                this.currentPersonIndex = -1;
            }
            else if (result != null &&
                     (result is PersonsCmdResult) &&
                     !(result as PersonsCmdResult).IsPatternBuilt)
            {
                ErrorBoxes.IndexQualityFail();
            }
            else
            {
                ErrorBoxes.ServerFail();
            }
        }

        // Событие обработчика групп
        // Обновляет всю инфу о персонах в случае если один из групп изменился
        private void GroupsChangedHandler(object sender, EventArgs e)
        {

            // Обновление бэкграундов во ListView
            for (int i = 0; i < this.lvPersons.Count; i++)
            {
                // Only rows whose persons DBClient knows are rebuilt, which recomputes their group
                // text and background; unsaved new rows are left as they are.
                if (DBClient.GetPerson(this.lvPersons[i].Person.Id) == null)
                {
                    continue;
                }

                // Обновление
                this.lvPersons[i] = ListViewRecordCat.Create(this.lvPersons[i].Person);
            }

            // Обновление групп в базе данных
            DBClient.GetGroups();

            // Обновление групп в фильтрах
            this.filtersControl.Update();
            // Refreshes the filter's group choices and then the text of the group box.
            this.filtersControl.cbGroups.SetText();
        }

        #region Добавление/удаление

        /// <summary>
        /// Добавление записи
        /// </summary>
        public void AddRecord(PhotoFacePattern pfp)
        {
            // Builds a new person, optionally holding the given pattern, and only queues it;
            // nothing shows until Update runs. With a null pfp the person has no pattern, so
            // saving it is refused until a sample is added.
            DBPerson person = new DBPerson();

            if (pfp != null)
            {
                person.FacePatterns.Array.Add(pfp);
            }

            this.toAddList.Add(person);
        }

        /// <summary>
        /// Обработчик нажатия кнопки "добавить запись"
        /// </summary>
        private void bAddRecord_Click(object sender, RoutedEventArgs e)
        {
            DBPerson person = new DBPerson();
            // UserId becomes the row count minus one, so five rows give 4; with an empty list the
            // default is kept.
            if (this.lvPersons.Count != 0)
            {
                person.UserId = this.lvPersons.Count - 1;
            }

            // Clearing first means the later set to 0 changes the selection from -1, so
            // SelectionChanged fires and loads the new blank person into the editor.
            this.lvRecords.SelectedIndex = -1;

            this.lvPersons.Insert(0, ListViewRecordCat.Create(person));

            this.lvRecords.SelectedIndex = 0;

            // Set explicitly so that ApplyPersonChanges replaces this new row.
            this.currentPersonIndex = 0;
        }

        #endregion

        #region События

        private void lvRecords_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            e.Handled = true;
            int selectedIndex = this.lvRecords.SelectedIndex;
            // No selection only clears the editor; currentPersonIndex keeps its last value.
            if (selectedIndex == -1)
            {
                this.metaInfoControl.DataContext = null;
                return;
            }

            this.currentPersonIndex = selectedIndex;

            // The editor works on the row's own DBPerson instance, so its edits land on that
            // object.
            this.metaInfoControl.DataContext = this.lvPersons[selectedIndex].Person;
        }

        private void bDelRecord_Click(object sender, RoutedEventArgs e)
        {
            int selectedIndex = this.lvRecords.SelectedIndex;
            if (selectedIndex == -1)
            {
                return;
            }

            bool opresult = false;

            List<Guid> toDelFromDB = new List<Guid>();
            List<ListViewRecordCat> toDelFromList = new List<ListViewRecordCat>();
            // Splits the selected rows: persons DBClient knows must be removed by a server
            // command, while the rest exist only in the list.
            foreach (object item in this.lvRecords.SelectedItems)
            {
                ListViewRecordCat record = item as ListViewRecordCat;
                if (DBClient.GetPerson(record.Person.Id) != null)
                {
                    toDelFromDB.Add(record.Person.Id);
                }
                else
                {
                    toDelFromList.Add(record);
                }
            }

            // If any selected person is stored, only the server path runs. Unsaved rows selected
            // with it are not removed one by one; they disappear because the list is rebuilt from
            // DBClient after success.
            if (toDelFromDB.Count != 0)
            {
                WaitDialog dialog = new WaitDialog();
                dialog.Owner = IdentMenuItem.Instance.MainWindow;
                dialog.Initialize(
                    () =>
                    {
                        // 1. Отправка в бд команды
                        DBCommandResult result = DBCommandProcessor.Process(new RemovePersonsCmd(toDelFromDB));

                        // 2. Обработка результатов 
                        if (result != null && result.IsOK)
                        {
                            opresult = true;

                            DBClient.PersonsReInitialize(this.currFilter, this.pageOffset, PluginConfig.Config.CatalogConfig.RecordsPerPage, true);
                        }
                    });

                dialog.ShowDialog();

                if (opresult)
                {
                    {
                        // Removes from the local cache only the person in the row that
                        // SelectedIndex pointed to when the click began.
                        DBClient.RemovePerson(this.lvPersons[selectedIndex].Person.Id);
                        // Editor, selection, pager and list are reset and rebuilt on the UI
                        // dispatcher from the reloaded page.
                        Application.Current.Dispatcher.BeginInvoke(
                            new Action(
                                () =>
                                    {
                                        // 2.1 Обновление CatalogAPI
                                        this.metaInfoControl.DataContext = null;
                                        this.lvRecords.SelectedIndex = -1;
                                        this.currentPersonIndex = -1;

                                        this.pageSelector.NextPageEnabled = DBClient.PersonsMapCanBeExtended;
                                        this.pageSelector.PrevPageEnabled = this.pageOffset != 0;

                                        this.lvPersons.Clear();
                                        foreach (DBPerson person in DBClient.GetPersons())
                                        {
                                            this.lvPersons.Add(ListViewRecordCat.Create(person));
                                        }
                                    }),
                            Gardalor.SDKCommon.DefaultPluginDispatcherPriority);
                    }
                }
                else
                {
                    ErrorBoxes.ServerFail();
                }
            }
            else
            {
                // With nothing stored among the selection, each selected row is removed from the
                // collection only, with no server call.
                foreach (ListViewRecordCat listItem in toDelFromList)
                {
                    this.lvPersons.Remove(listItem);
                }
            }
        }

        /// <summary>
        /// Обработчик нажатия кнопки "обновить"
        /// </summary>
        private void bRefresh_Click(object sender, RoutedEventArgs e)
        {
            this.Update();
        }

        /// <summary>
        /// Вызывается при переходе между страницами
        /// Рефрешит список
        /// </summary>
        private void Page_Changed()
        {
            // Shared reload for the three pager handlers. It fetches the page at the current
            // offset, then clears the editor and selection and rebuilds the pager and list on the
            // UI dispatcher.
            WaitDialog dialog = new WaitDialog();
            dialog.Owner = IdentMenuItem.Instance.MainWindow;
            dialog.Initialize(
                () =>
                    {
                        DBClient.PersonsReInitialize(this.currFilter, this.pageOffset, PluginConfig.Config.CatalogConfig.RecordsPerPage, true);

                        Application.Current.Dispatcher.BeginInvoke(
                            new Action(
                                () =>
                                    {
                                        this.metaInfoControl.DataContext = null;
                                        this.lvRecords.SelectedIndex = -1;
                                        this.currentPersonIndex = -1;

                                        this.pageSelector.NextPageEnabled = DBClient.PersonsMapCanBeExtended;
                                        this.pageSelector.PrevPageEnabled = this.pageOffset != 0;

                                        this.lvPersons.Clear();
                                        foreach (DBPerson person in DBClient.GetPersons())
                                        {
                                            this.lvPersons.Add(ListViewRecordCat.Create(person));
                                        }
                                    }),
                            Gardalor.SDKCommon.DefaultPluginDispatcherPriority);
                    });

            dialog.ShowDialog();
        }

        private void PageSelector_RecordsPerPageChanged(object sender, EventArgs args)
        {
            // Сброс страницы в 0 и сохранение нового значения
            PluginConfig.Config.CatalogConfig.RecordsPerPage = this.pageSelector.RecordsPerPage;
            // A new page size restarts at the first page; for example, offset 40 becomes 0
            // whatever the new size is.
            this.pageOffset = 0;

            this.Page_Changed();
        }

        private void PageSelector_NextPageClicked(object sender, EventArgs args)
        {
            // Прибавляем количество записей на страницу
            this.pageOffset += PluginConfig.Config.CatalogConfig.RecordsPerPage;

            this.Page_Changed();
        }

        private void PageSelector_PrevPageClicked(object sender, EventArgs args)
        {
            // Вычитаем количество записей на страницу
            this.pageOffset -= PluginConfig.Config.CatalogConfig.RecordsPerPage;

            this.Page_Changed();
        }

        #endregion
    }

    /// <summary>
    /// Данные в лист вьювер
    /// </summary>
    public class ListViewRecordCat
    {
        /// <summary>
        /// The person this row shows; the other fields are display values derived from it by
        /// Create.
        /// </summary>
        private DBPerson person;

        private DB24BitImageCompressed photo;

        private string lfp;

        private string groups;

        /// <summary>
        /// Stays null when the person has no groups.
        /// </summary>
        private SolidColorBrush backgroundColor;

        /// <summary>
        /// Holds "-" instead of an empty value once built by Create.
        /// </summary>
        private string info;

        public DBPerson Person
        {
            get { return this.person; }
            set { this.person = value; }
        }

        public DB24BitImageCompressed Photo
        {
            get { return this.photo; }
            set { this.photo = value; }
        }

        public string LFP
        {
            get { return this.lfp; }
            set { this.lfp = value; }
        }

        public string Groups
        {
            get { return this.groups; }
            set { this.groups = value; }
        }

        public SolidColorBrush BackgroundColor
        {
            get { return this.backgroundColor; }
            set { this.backgroundColor = value; }
        }

        public string AdditionalInfo
        {
            get
            {
                return this.info;
            }

            set
            {
                this.info = value;
            }
        }

        #region Создание записи

        public static ListViewRecordCat Create(DBPerson person)
        {
            ListViewRecordCat record = new ListViewRecordCat();

            record.person = person;

            // Shows the portrait from the person's patterns, or the shared no-photo image when
            // there are none.
            if (person.FacePatterns.Array.Count != 0)
            {
                record.Photo = person.FacePatterns.GetPortrait();
            }
            else
            {
                record.Photo = GUICommon.NoPhotoImage;
            }

            // Space-joined last, first and patronymic names; an empty patronymic leaves a trailing
            // space.
            record.LFP = string.Format("{0} {1} {2}", person.LastName, person.FirstName, person.Patronymic);
            record.AdditionalInfo = person.AdditionalInfo;
            if (string.IsNullOrEmpty(record.AdditionalInfo))
            {
                record.AdditionalInfo = "-";
            }

            string groups = string.Empty;
            if (person.GroupsIds.Count != 0)
            {
                List<DBGroup> pGroupList = person.GetGroups();
                List<DBGroup> dbGroups = DBClient.GetGroups();
                // Tracks the smallest position in DBClient.GetGroups among the person's non-white
                // groups, so a lower position wins. For example, if the person's groups sit at
                // positions 3 (green) and 1 (blue), the background is blue.
                int highestPriorityIndex = -1;
                foreach (DBGroup group in pGroupList)
                {
                    if (!string.IsNullOrEmpty(groups))
                    {
                        groups += " ";
                    }

                    // White groups still appear in the text but never decide the colour.
                    if (group.GetColor() != Colors.White)
                    {
                        int index = dbGroups.IndexOf(group);
                        if (highestPriorityIndex == -1)
                        {
                            highestPriorityIndex = index;
                        }
                        else if (index < highestPriorityIndex)
                        {
                            highestPriorityIndex = index;
                        }
                    }

                    // The names are joined with single spaces, so groups named A and B give "A B".
                    groups += group.Name;
                }

                // If all of the person's groups are white, this falls back to position 0, the
                // first group in DBClient.GetGroups, whatever its colour; this needs that list to
                // be non-empty.
                if (highestPriorityIndex == -1)
                {
                    highestPriorityIndex = 0;
                }

                record.BackgroundColor = new SolidColorBrush(dbGroups[highestPriorityIndex].GetColor());
            }
            else
            {
                // A person without groups shows "-" and gets no background brush.
                groups = "-";
            }

            record.Groups = groups;

            return record;
        }

        #endregion
    }
}
