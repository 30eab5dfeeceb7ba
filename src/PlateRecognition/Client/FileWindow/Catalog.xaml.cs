/*
 * Shows the car catalog as a paged list with a details editor and a filter panel. It also handles
 * adding, editing, deleting, importing and refreshing car records. Reads and writes go through
 * DbClient and DatabaseCommandProcessor inside a WaitDialog. After each one the list, the group
 * choices and the page buttons are rebuilt from DbClient's current car and group maps. Several
 * methods reload DbClient's car map with a different filter, so the map only reflects whatever
 * query ran last. Callers therefore refresh the list after any lookup. The paging state
 * (_currentRtFiler, _pageOffset, _recordsPerPage) is shared by Update, PageChanged and the delete
 * path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Gardalor;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Commands;
using AutoVPRSPlugin.Core.Commands.Database;
using AutoVPRSPlugin.Database;
using Interfaces.FileWindow;
using Localization;
using Microsoft.Win32;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;
using PlateRecognition.Common.Database;

namespace PlateRecognition.Client.FileWindow
{
    /// <summary>
    /// Логика взаимодействия для Catalog.xaml
    /// </summary>
    public partial class Catalog : IUpdateable
    {
        #region #fields

        /// <summary>
        /// Raised by Update when neither the group reload nor the car reload succeeds, so the host
        /// can react to an unusable catalog.
        /// </summary>
        public Action CatalogIsNotEnabled;

        /// <summary>
        /// Rows bound to LvRecords. Every rebuild clears this collection and refills it from
        /// DbClient.GetCars().
        /// </summary>
        private readonly ObservableCollection<LvMetaInfoEventRecord> _lvPersons =
           new ObservableCollection<LvMetaInfoEventRecord>();
        /// <summary>
        /// Cars queued by AddCar. They are only shown at the top of the list on the next Update and
        /// are then cleared; nothing here stores them in the database.
        /// </summary>
        private readonly List<DbCar> _toAddList = new List<DbCar>(); 
        /// <summary>
        /// Row index whose car is in the editor, or -1 when none; ApplyPersonChanges writes the
        /// saved car back into this row.
        /// </summary>
        private int _currentPersonIndex = -1;
        /// <summary>
        /// Template for the next new record. The person-related fields and groups of the previous
        /// new record are copied into the next one.
        /// </summary>
        DbCar _lastAddedCar;
        /// <summary>
        /// Filter used by Update, paging and delete reloads. It is also the DataContext of
        /// FiltersControl, so edits in the filter panel change it directly.
        /// </summary>
        DbFilter _currentRtFiler; 

        /// <summary>
        /// Offset of the first record of the current page; it moves in steps of _recordsPerPage.
        /// </summary>
        private int _pageOffset;
        private int _recordsPerPage;
        #endregion

        public Catalog()
        {
            InitializeComponent();
            _currentRtFiler = new DbFilter();

            _pageOffset = 0;
            // A configured value of 0 is replaced by a default of 50. That default is written back
            // to the config, so later instances read 50.
            _recordsPerPage = AutoVPRSPlugin.PluginConfig.Config.CatalogConfig.RecordsPerPage;
            if (AutoVPRSPlugin.PluginConfig.Config.CatalogConfig.RecordsPerPage == 0)
            {
                PageSelector.RecordsPerPage = 50;
                AutoVPRSPlugin.PluginConfig.Config.CatalogConfig.RecordsPerPage = PageSelector.RecordsPerPage;
                _recordsPerPage = PageSelector.RecordsPerPage;
            }
            else
            {
                PageSelector.RecordsPerPage = AutoVPRSPlugin.PluginConfig.Config.CatalogConfig.RecordsPerPage;
            }
            
            // The event subscriptions must be in place before any Update or page change can come
            // from the child controls.
            LvRecords.ItemsSource = _lvPersons;
            MetaInfoControl.ApplyHandler += ApplyPersonChanges;
            MetaInfoControl.GroupsChangedHandler += GroupsChangedHandler;
            FiltersControl.DataContext = _currentRtFiler;
            FiltersControl.ApplyHandler += ApplyFilterHandler;
            PageSelector.RecordsPerPageChanged += PageSelectorRecordsPerPageChanged;
            PageSelector.NextPageClicked += PageSelectorNextPageClicked;
            PageSelector.PrevPageClicked += PageSelectorPrevPageClicked;

            // The filter panel starts expanded with its cancel button shown; cancel clears the
            // filter and reloads.
            FiltersControl.BCancel.Visibility = Visibility.Visible;
            FiltersControl.Expander.IsExpanded = true;
            FiltersControl.BCancel.Click += BCancel_OnClick;

            
        }

        /// <summary>
        /// Reloads groups and the current page of cars, then rebuilds the editor, page buttons,
        /// group choices and list. Pending cars from AddCar go on top, and the first row is
        /// selected.
        /// </summary>
        public void Update()
        {
            bool resultIsOk = false;
            
            try
            {
                var add = new WaitDialog(true);
                add.Initialize(() =>
                {
                    resultIsOk = DbClient.GroupsReInitialize();
                    // CarsReInitialize is on the left of the ||, so it always runs. The result is
                    // true if either reload succeeded: a false group reload with a true car reload
                    // still gives true.
                    resultIsOk = DbClient.CarsReInitialize(_currentRtFiler, _pageOffset, _recordsPerPage) || resultIsOk;
                });
                add.ShowDialog();
                
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, String.Empty);
            }
         
            // Only a failure of both reloads, or an exception before the flag is set, stops the
            // rebuild and raises CatalogIsNotEnabled.
            if (!resultIsOk)
            {
                if (CatalogIsNotEnabled != null)
                {
                    CatalogIsNotEnabled();
                }
                return;
            }

            // The editor and selection are cleared before the list is rebuilt, so no stale car
            // stays bound to a row that is about to disappear.
            MetaInfoControl.DataContext = null;
            LvRecords.SelectedIndex = -1;
            _currentPersonIndex = -1;
            PageSelector.NextPageEnabled = DbClient.CarsMapCanBeExtended;
            // Previous is enabled for any offset other than 0; Next depends on whether DbClient
            // reports more records.
            PageSelector.PrevPageEnabled = _pageOffset != 0;

            MetaInfoControl.Update();

            FiltersControl.Groups.Clear();
            foreach (var dbGroup in DbClient.GetGroups())
            {
                FiltersControl.Groups.Add(new GroupItem(dbGroup, false));
            }
            FiltersControl.CbGroups.SetText();

           
            _lvPersons.Clear();
           foreach (DbCar car in DbClient.GetCars())
           {
               _lvPersons.Add(LvMetaInfoEventRecord.Create(car));
           }
           // Each pending car is inserted at index 0, so the last one added ends up first. Queuing
           // A then B gives B, A above the loaded page.
           if (_toAddList.Count != 0)
           {
               foreach (DbCar carToAdd in _toAddList)
               {
                   _lvPersons.Insert(0,LvMetaInfoEventRecord.Create(carToAdd));
               }
               _toAddList.Clear();
           }
           // Selecting row 0 fires LvRecordsSelectionChanged, which loads that car into the editor
           // when the list is not empty.
           LvRecords.SelectedIndex = 0;
        }

        /// <summary>
        /// Queues a new car with the given plate string for display on the next Update.
        /// </summary>
        public void AddCar(string p)
        {
            var car = new DbCar {SourcePlateString = p};
            if (_lvPersons.Count != 0)
            {
                // With 5 rows in the list UserId becomes 4. With an empty list UserId keeps the
                // DbCar default.
                car.UserId = _lvPersons.Count - 1;
            }
            
            _toAddList.Add(car);
        }

        #region #event handlers

        /// <summary>
        /// Applying a filter always returns to the first page before reloading.
        /// </summary>
        private void ApplyFilterHandler(object sender, EventArgs e)
        {
            _pageOffset = 0;
            PageChanged();


            var add = new WaitDialog(true);
            // The list is rebuilt again from DbClient.GetCars() through the dispatcher. The editor
            // is cleared only when the filtered result is empty.
            add.Initialize(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _lvPersons.Clear();
                    List<DbCar> list = DbClient.GetCars();
                    foreach (DbCar car in list)
                    {
                        _lvPersons.Add(LvMetaInfoEventRecord.Create(car));
                    }

                    if (list.Count == 0)
                    {
                        MetaInfoControl.DataContext = null;
                    }
                }), SDKCommon.DefaultPluginDispatcherPriority);
            });
            add.ShowDialog();
        }

        /// <summary>
        /// Saves the car in the editor. A car whose id DbClient does not know is added; a known one
        /// is updated. Either way the plate may not belong to another car.
        /// </summary>
        private void ApplyPersonChanges(object sender, EventArgs e)
        {
            var person = MetaInfoControl.DataContext as DbCar;
            DatabaseCommandResult result = null;
            bool isPlateNumberAlreadyExistFail = false;

            var add = new WaitDialog(true);
            add.Initialize(() =>
            {
                if (person == null)
                    return;
                // Plates are stored upper-case, and the duplicate check below uses the upper-cased
                // string.
                person.SourcePlateString = person.SourcePlateString.ToUpperInvariant();

                // This lookup replaces DbClient's car map with the plate query. The next line
                // reloads the map before the id is checked.
                var carsWithPlateNumber = GetPersonCarsWithPlateNumber(person.SourcePlateString);

                DbClient.CarsReInitialize(null, 0, 0);
                if (DbClient.GetCar(person.Id) == null)
                {
                    // For a new car, any existing car with the same plate rejects the save.
                    if (carsWithPlateNumber.Count != 0)
                    {
                        isPlateNumberAlreadyExistFail = true;
                        return;
                    }

                    var command = new AddCarsCmd(new List<DbCar> {person});
                    result = DatabaseCommandProcessor.Process(command);
                }
                else
                {
                    // Only the first car with this plate is compared. If it has the same id the
                    // update proceeds; a different id rejects the save.
                    foreach (var car in carsWithPlateNumber)
                    {
                        if (car.Id.Equals(person.Id))
                            break;

                        isPlateNumberAlreadyExistFail = true;
                        return;
                    }

                    var command = new UpdateCarsCmd(new List<DbCar> {person});
                    result = DatabaseCommandProcessor.Process(command);
                }
            });
            add.ShowDialog();

            // The duplicate-plate message is shown after the wait dialog closes, and nothing else
            // changes.
            if (isPlateNumberAlreadyExistFail)
            {
                ErrorBoxes.PersonAlreadyExistFail();
                return;
            }

            if (result != null && result.IsOk)
            {
                MetaInfoControl.DataContext = null;
                LvRecords.SelectedIndex = -1;
                DbClient.AddCar(person);
                // The saved car replaces the row at _currentPersonIndex, so the row being edited
                // shows the new values.
                _lvPersons[_currentPersonIndex] = LvMetaInfoEventRecord.Create(person);
                FiltersControl.Groups.Clear();
                foreach (var group in DbClient.GetGroups())
                {
                    FiltersControl.Groups.Add(new GroupItem(group, false));
                }
                // The filter is cleared after the group choices are rebuilt from DbClient's
                // groups.
                FiltersControl.ClearFilterClick(new object(), new RoutedEventArgs());
                FiltersControl.CbGroups.SetText();
                _currentPersonIndex = -1;
            }
            else
            {
                // A CarsCmdResult with IsPatternBuilt false gets its own message; any other
                // failure, including a null result, shows the server error.
                if (result != null && result is CarsCmdResult && !(result as CarsCmdResult).IsPatternBuilt)
                {
                    ErrorBoxes.IndexQualityFail();
                    return;
                }
                ErrorBoxes.ServerFail();
            }
        }

        /// <summary>
        /// Returns the cars matching a plate string, or an empty list when the reload fails. It
        /// replaces DbClient's car map with this query as a side effect.
        /// </summary>
        List<DbCar> GetPersonCarsWithPlateNumber(string plateString)
        {
            var filter = new DbFilter {PlateString = plateString};
            if (DbClient.CarsReInitialize(filter, 0, 0))
            {
                return DbClient.GetCars();
            }

            return new List<DbCar>();
        }

        /// <summary>
        /// Recreates every row from its own car so changed groups show in the list. Then it
        /// rebuilds the filter group choices, keeping checked those whose ids are in the current
        /// filter.
        /// </summary>
        private void GroupsChangedHandler(object sender, EventArgs e)
        {
            for (int i = 0; i < _lvPersons.Count; i++)
                _lvPersons[i] = LvMetaInfoEventRecord.Create(_lvPersons[i].Car);

            var groups = DbClient.GetGroups();

            // FiltersControl's DataContext is expected to be a DbFilter; the cast throws
            // otherwise.
            var filter = (DbFilter) FiltersControl.DataContext;
            
            FiltersControl.Groups.Clear();

            foreach (DBGroup dbGroup in groups)
            {
                FiltersControl.Groups.Add(filter.Groups.Contains(dbGroup.Id)
                    ? new GroupItem(dbGroup, true)
                    : new GroupItem(dbGroup, false));
            }

            FiltersControl.CbGroups.SetText();
        }

        #endregion
        #region #work with person cards 

        /// <summary>
        /// Inserts a new record at the top and selects it for editing. The first one is empty;
        /// later ones copy the person fields and groups of the previous new record.
        /// </summary>
        private void BAddRecordClick(object sender, RoutedEventArgs e)
        {
            if (_lastAddedCar == null)
            {
                _lastAddedCar = new DbCar();
            }
            else
            {
                // The deep-copy helper is applied to each field, so the new car does not share
                // these values with the previous one; plate and car details are not copied.
                var car = new DbCar
                {
                    AdditionalInfo = (string) FaceVACSPlugin.Common.GetObjectDeepCopy(_lastAddedCar.AdditionalInfo),
                    CompanyName = (string) FaceVACSPlugin.Common.GetObjectDeepCopy(_lastAddedCar.CompanyName),
                    OwnerFirstName = (string) FaceVACSPlugin.Common.GetObjectDeepCopy(_lastAddedCar.OwnerFirstName),
                    Job = (string) FaceVACSPlugin.Common.GetObjectDeepCopy(_lastAddedCar.Job),
                    OwnerLastName = (string) FaceVACSPlugin.Common.GetObjectDeepCopy(_lastAddedCar.OwnerLastName),
                    OwnerPatronymic = (string) FaceVACSPlugin.Common.GetObjectDeepCopy(_lastAddedCar.OwnerPatronymic),
                    Phone = (string) FaceVACSPlugin.Common.GetObjectDeepCopy(_lastAddedCar.Phone),
                    GroupsIds = (List<Guid>) FaceVACSPlugin.Common.GetObjectDeepCopy(_lastAddedCar.GroupsIds),
                    UserId = _lvPersons.Count - 1
                };
                // An empty list gives Count - 1 = -1, which is clamped to 0.
                if (car.UserId == -1) 
                {
                    car.UserId = 0;
                }
               
                _lastAddedCar = car;
            }

            // Clearing the selection first means setting it to 0 below raises a selection change
            // that binds the new car to the editor.
            LvRecords.SelectedIndex = -1;
            _lvPersons.Insert(0, LvMetaInfoEventRecord.Create(_lastAddedCar));
            LvRecords.SelectedIndex = 0;
            _currentPersonIndex = 0;
        }

        private void LvRecordsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = LvRecords.SelectedIndex;

            // -1 is set on purpose during rebuilds; ignoring it keeps the editor and
            // _currentPersonIndex unchanged until a real row is chosen.
            if (index == -1)
                return;

            _currentPersonIndex = index;
            MetaInfoControl.DataContext = _lvPersons[index].Car;
        }


        /// <summary>
        /// Deletes every selected car in one command. On success it reloads the current page; in
        /// every case it then clears the filter and runs Update.
        /// </summary>
        private void BDelRecordClick(object sender, RoutedEventArgs e)
        {
            int index = LvRecords.SelectedIndex;
            if (index == -1)
                return;

            bool opresult = false;

            // The ids are collected before the wait dialog, while the selection still reflects
            // what the user picked.
            var toDel = LvRecords.SelectedItems.Cast<LvMetaInfoEventRecord>().Select(lvi => lvi.Car.Id).ToList();

            var add = new WaitDialog(true);
            add.Initialize(() =>
            {
                var result = DatabaseCommandProcessor.Process(new RemoveCarsCmd(toDel));

                if (result != null && result.IsOk)
                {
                    opresult = true;
                    DbClient.CarsReInitialize(_currentRtFiler, _pageOffset, _recordsPerPage);
                }
            });
            add.ShowDialog();

            if (opresult)
            {
                // Only the car at the focused index is removed from DbClient's local map here; the
                // other deleted cars leave the list through the reload.
                DbClient.RemoveCar(_lvPersons[index].Car.Id);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MetaInfoControl.DataContext = null;
                    LvRecords.SelectedIndex = -1;
                    _currentPersonIndex = -1;

                    PageSelector.NextPageEnabled = DbClient.CarsMapCanBeExtended;
                    PageSelector.PrevPageEnabled = _pageOffset != 0;

                    _lvPersons.Clear();
                    foreach (var n in DbClient.GetCars())
                    {
                        _lvPersons.Add(LvMetaInfoEventRecord.Create(n));
                    }
                }), SDKCommon.DefaultPluginDispatcherPriority); 
                
            }
            else
            {
                ErrorBoxes.ServerFail();
            }

            // Clearing the filter and running Update happen even after a failed delete, so the
            // list is refreshed either way.
            FiltersControl.ClearFilterClick(new object(), new RoutedEventArgs());
            
            Update();
        }

        private void BRefreshClick(object sender, RoutedEventArgs e)
        {
            Update();
        }
        #endregion

        /// <summary>
        /// Reloads the page given by _currentRtFiler, _pageOffset and _recordsPerPage, then
        /// rebuilds the editor, page buttons and list through the dispatcher.
        /// </summary>
        private void PageChanged()
        {
            var add = new WaitDialog(true);
            add.Initialize(() =>
            {
                DbClient.CarsReInitialize(_currentRtFiler, _pageOffset, _recordsPerPage);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MetaInfoControl.DataContext = null;
                    LvRecords.SelectedIndex = -1;
                    _currentPersonIndex = -1;

                    PageSelector.NextPageEnabled = DbClient.CarsMapCanBeExtended;
                    PageSelector.PrevPageEnabled = _pageOffset != 0;

                    _lvPersons.Clear();
                    foreach (var n in DbClient.GetCars())
                    {
                        _lvPersons.Add(LvMetaInfoEventRecord.Create(n));
                    }
                }), SDKCommon.DefaultPluginDispatcherPriority); 
            });
            add.ShowDialog();
        }

        /// <summary>
        /// A new page size is saved to the config and paging restarts at offset 0, since the old
        /// offset may not be a multiple of the new size.
        /// </summary>
        private void PageSelectorRecordsPerPageChanged(object sender, EventArgs args)
        {
            AutoVPRSPlugin.PluginConfig.Config.CatalogConfig.RecordsPerPage = PageSelector.RecordsPerPage;
            _recordsPerPage = PageSelector.RecordsPerPage;
            _pageOffset = 0;
            PageChanged();
        }

        private void PageSelectorNextPageClicked(object sender, EventArgs args)
        {
            // With 50 per page, two Next clicks move the offset from 0 to 100.
            _pageOffset += _recordsPerPage;
            PageChanged();
        }

        private void PageSelectorPrevPageClicked(object sender, EventArgs args)
        {
            // From offset 100 with 50 per page, Prev gives 50. Prev is disabled at 0, which keeps
            // the offset from going negative through the buttons.
            _pageOffset -= _recordsPerPage;
            PageChanged();
        }


        /// <summary>
        /// Opens the catalog filtered to one car id and fills the filter fields with that car's
        /// values and groups. It then reloads and checks the matching group choices.
        /// </summary>
        internal void EditCar(Guid guid)
        {
            _currentRtFiler = new DbFilter { Id = guid };
            FiltersControl.DataContext = _currentRtFiler;

            var add = new WaitDialog(true);
            add.Initialize(() =>
            {
                // A separate filter holding only the id is used for the lookup, so the fields
                // written into _currentRtFiler below do not narrow this query.
                DbClient.CarsReInitialize(new DbFilter{Id = guid}, 0, 0);
                List<DbCar> list = DbClient.GetCars();

                if (list.Count > 0)
                {
                    _currentRtFiler.Id = list[0].Id;
                    _currentRtFiler.AdditionalInfo = list[0].AdditionalInfo;
                    _currentRtFiler.FirstName = list[0].OwnerFirstName;
                    _currentRtFiler.LastName = list[0].OwnerLastName;
                    _currentRtFiler.Patronymic = list[0].OwnerPatronymic;
                    _currentRtFiler.PlateString = list[0].SourcePlateString;
                    _currentRtFiler.CarVinCode = list[0].CarVinCode;
                    _currentRtFiler.CarBrand = list[0].CarBrand;
                    _currentRtFiler.CarColor = list[0].CarColor;
                    // The car's group ids are added to the filter so the group choices rebuilt
                    // below come up checked.
                    foreach (var dbGroup in list[0].GetGroups())
                    {
                        _currentRtFiler.Groups.Add(dbGroup.Id);
                    }
                }
            });
            add.ShowDialog();

            
            // The DataContext is set again after the fields were filled, so the filter panel shows
            // the copied values.
            FiltersControl.DataContext = _currentRtFiler;
            Update();

            // Update rebuilt the group choices unchecked; this rebuild restores the check marks
            // from the filter.
            var groups = DbClient.GetGroups();
            var filter = (DbFilter)FiltersControl.DataContext;
            FiltersControl.Groups.Clear();

            foreach (DBGroup dbGroup in groups)
            {
                FiltersControl.Groups.Add(filter.Groups.Contains(dbGroup.Id)
                    ? new GroupItem(dbGroup, true)
                    : new GroupItem(dbGroup, false));
            }

            FiltersControl.CbGroups.SetText();
        }

        private void BCancel_OnClick(object sender, RoutedEventArgs e)
        {
            FiltersControl.ClearFilterClick(new object(), new RoutedEventArgs());
            Update();
        }


        /// <summary>
        /// Reads a semicolon-separated file, one car per line. Fields 0 to 11 are plate, plate
        /// format, last name, first name, patronymic, company, job, phone, additional info, brand,
        /// color and comma-separated group names.
        /// </summary>
        List<DbCar> GetRecordsToImportFromFile(string fileName)
        {
            var carList = new List<DbCar>();
            using (var file = new StreamReader(fileName))
            {
                string line = file.ReadLine();

                while ( line != null)
                {
                    string[] parseStr = line.Split(';');
                    // One line with fewer than 12 fields empties the whole result. The caller then
                    // reports an incorrect format and imports nothing.
                    if (parseStr.Length < 12)
                    {
                        carList.Clear();
                        break;
                    }

                    var car = new DbCar
                    {
                        AdditionalInfo = parseStr[8],
                        CarBrand = parseStr[9],
                        CarColor = parseStr[10],
                        CompanyName = parseStr[5],
                        Job = parseStr[6],
                        OwnerFirstName = parseStr[3],
                        OwnerLastName = parseStr[2],
                        OwnerPatronymic = parseStr[4],
                        Phone = parseStr[7],
                        SourcePlateString = parseStr[0].ToUpperInvariant(),
                        SourcePlateStringFormat = parseStr[1],
                    };
                    // Group names are matched exactly against DbClient's group names. Unknown
                    // names are ignored, and a name listed twice adds its id once.
                    var groupNames = parseStr[11].Split(',');
                    foreach (DBGroup dbGroup in DbClient.GetGroups())
                    {
                        foreach (var groupName in groupNames)
                        {
                            if ((groupName == dbGroup.Name) && (!car.GroupsIds.Contains(dbGroup.Id)))
                                car.GroupsIds.Add(dbGroup.Id);
                        }
                    }

                    carList.Add(car);

                    line = file.ReadLine();
                }
            }
            return carList;
        }

        /// <summary>
        /// Drops records whose plate repeats an earlier kept record, ignoring case, or that already
        /// exists in the database.
        /// </summary>
        List<DbCar> FilterImportedRecords(List<DbCar> recordsForImport)
        {
            var filteredRecords = new List<DbCar>();

            foreach (var car in recordsForImport)
            {
                bool alreadyContains = false;
                foreach (var firstRemovedCar in filteredRecords)
                {
                    if (firstRemovedCar.SourcePlateString.Equals(car.SourcePlateString, StringComparison.OrdinalIgnoreCase))
                    {
                        alreadyContains = true;
                        break;
                    }
                }

                // The database check runs only for plates not already rejected. Each check
                // replaces DbClient's car map, so the list must be refreshed afterwards.
                if (!alreadyContains && GetPersonCarsWithPlateNumber(car.SourcePlateString).Count > 0)
                {
                    alreadyContains = true;
                }

                if (!alreadyContains)
                {
                    filteredRecords.Add(car);
                }

            }

            return filteredRecords;
        }

        /// <summary>
        /// Lets the user pick a CSV file, adds its new cars in one command, shows a result message
        /// and reloads the catalog.
        /// </summary>
        private void Import_OnClick(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                CheckPathExists = true,
                Title = Localization.Strings.AutoVPRSPlugin.Catalog.ImportFile,
                Filter = @"Csv Files (*.csv)|*.csv"
            };

            bool? dialogResult = dlg.ShowDialog();

            // Cancelling or closing the dialog gives false or no value; both end the import
            // without changes.
            if (!dialogResult.HasValue)
            {
                return;
            }

            if (!dialogResult.Value)
            {
               return;
            }

            string  importFileName = dlg.FileName;

            string importResultText = "";

            var add = new WaitDialog(true);
            add.Initialize(() =>
            {
                try
                {
                    var carList = GetRecordsToImportFromFile(importFileName);
                    var filteredRecords = FilterImportedRecords(carList);
                    // An empty filtered list, from a short line, an empty file or only duplicates,
                    // is reported as an incorrect format.
                    if (filteredRecords.Count > 0)
                    {
                        var result = DatabaseCommandProcessor.Process(new AddCarsCmd(filteredRecords));
                        if (result != null && result.IsOk)
                        {
                            importResultText = Localization.Strings.AutoVPRSPlugin.Catalog.ImportSuccess;
                        }
                        else
                        {
                            importResultText = Localization.Strings.AutoVPRSPlugin.Catalog.ImportFail;
                        }

                    }
                    else
                    {
                        importResultText = Localization.Strings.AutoVPRSPlugin.Catalog.IncorrectFormat;
                    }
                }
                catch (IOException)
                {
                     importResultText = Localization.Strings.AutoVPRSPlugin.Catalog.ImportFileAccessErrore;
                }

                
            });
            add.ShowDialog();

            MessageBox.Show(importResultText);
            // Update reloads the current page, which also replaces the car map left by the
            // duplicate lookups.
            Update();
        }
        /// <summary>
        /// Empties the bound rows and the pending list when the view is unloaded.
        /// </summary>
        public void Catalog_OnUnloaded()
        {
            _lvPersons.Clear();
            _toAddList.Clear();
        }



    }
}
