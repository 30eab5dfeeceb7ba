/*
 * Lets the user choose which countries, and which plate templates within each country, are used,
 * as paired lists of available and used countries, and of unused and used templates per country.
 * Callers set the parser with SetCountryParser and the AvailableCountries filter, then assign
 * CheckedCountries, which clears both country collections and rebuilds them through SetCountry and
 * SetTemplate. Click handlers move items between the paired collections, drag and drop reorders
 * the used countries, and the GetChecked methods read the result back from the used list in its
 * current order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AutoVPRSPlugin;
using PlateRecognition.Common.CountryParsing;

namespace PlateRecognition.Client.Configurator.Common
{
    public partial class CountriesSettings
    {
        #region AvailableCountries

        /// <summary>
        /// Country ids allowed to appear in either list; while it is null, SetCountriesAndTemplates
        /// adds no countries at all.
        /// </summary>
        private List<string> _availableCountries;
        public List<string> AvailableCountries
        {
            get { return _availableCountries; }
            set { _availableCountries = value; }
        }

        #endregion AvailableCountries

        #region CheckedCountries

        /// <summary>
        /// Write-only map from a country id to the ids of its checked templates; its keys mark the
        /// used countries, and their enumeration order sets the starting order of the used list.
        /// Assigning it rebuilds both lists, so the parser and AvailableCountries must already be
        /// set, or the lists stay empty.
        /// </summary>
        public Dictionary<string, List<string>> CheckedCountries
        {
            set
            {
                _checkedCountries = value;
                _countriesWithTemplates.Clear();
                _usedCountriesWithTemplates.Clear();
                SetCountriesAndTemplates();
            }
        }

        private Dictionary<string, List<string>> _checkedCountries = new Dictionary<string, List<string>>();

        #endregion CheckedCountries

        #region Member Data

        private readonly ObservableCollection<CountriesWithTemplates> _countriesWithTemplates = new ObservableCollection<CountriesWithTemplates>();
        private readonly ObservableCollection<CountriesWithTemplates> _usedCountriesWithTemplates = new ObservableCollection<CountriesWithTemplates>();
        private ICountriesParser _parser;

        #endregion Member Data

        public CountriesSettings()
        {
            InitializeComponent();

            // Bound once here; later updates clear and refill these readonly collections rather
            // than replacing them, so the bindings keep working.
            Countries.ItemsSource = _countriesWithTemplates;
            UsedCountries.ItemsSource = _usedCountriesWithTemplates;
        }

        public void SetCountryParser(ICountriesParser parser)
        {
            _parser = parser;
        }

        public void SetAllChannelsSettingsTextBoxVisible()
        {
            AllChannelsSettingsTextBlock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Splits curTemplates by whether their Id appears in checkedTemplates: with needUsed true
        /// it returns the matches, otherwise the rest, keeping parser order. Example: templates
        /// 1,2,3 with checked "2" give [2] for used and [1,3] for unused.
        /// </summary>
        private ObservableCollection<Stencil> SetTemplate(List<string> checkedTemplates, List<Stencil> curTemplates, bool needUsed)
        {
            var result = new ObservableCollection<Stencil>();
            var findTemplate = false;
            foreach (var curTemplate in curTemplates)
            {
                foreach (var checkedTemplate in checkedTemplates)
                {
                    if (checkedTemplate == curTemplate.Id)
                    {
                        findTemplate = true;
                        break;
                    }
                }

                if (needUsed && findTemplate || (!needUsed && !findTemplate))
                {
                    result.Add(curTemplate);
                }
                // Reset for each template so one match does not carry over to the next.
                findTemplate = false;
            }

            return result;
        }

        private void SetCountry(Country currentCountry)
        {
            // Checked ids come from this country's CheckedCountries entry; a country with no entry
            // gets an empty list, so all its templates start unused.
            var templates = _parser.GetTemplatesForCountry(currentCountry);
            var checkedTemplates = new List<string>();
            if (_checkedCountries != null)
            {
                foreach (var pair in _checkedCountries)
                {
                    if (pair.Key == currentCountry.Id)
                    {
                        checkedTemplates = pair.Value;
                    }
                }
            }

            ExistTemplateChecking(checkedTemplates, templates);

            var countriesWithTemplates = new CountriesWithTemplates
            {
                Country = currentCountry,
                AutoTemplate = SetTemplate(checkedTemplates, templates, false),
                UsedAutoTemplate = SetTemplate(checkedTemplates, templates, true)
            };

            // A country counts as used whenever it has a key in CheckedCountries, even if its
            // template list is empty.
            var isUsed = false;
            if (_checkedCountries != null)
            {
                foreach (var pair in _checkedCountries)
                {
                    if (pair.Key == currentCountry.Id)
                    {
                        isUsed = true;
                    }
                }
            }

            if (isUsed)
            {
                _usedCountriesWithTemplates.Add(countriesWithTemplates);
            }
            else
            {
                _countriesWithTemplates.Add(countriesWithTemplates);
            }
        }

        /// <summary>
        /// Shows the warning text when any checked template id is not among the parser's templates
        /// for the country; SetTemplate iterates only parser templates, so such ids appear in
        /// neither list.
        /// </summary>
        private void ExistTemplateChecking(List<string> checkedTemplates, List<Stencil> curTemplates)
        {
            foreach (var checkedTemplate in checkedTemplates)
            {
                if (!curTemplates.Any(curTemplate => checkedTemplate == curTemplate.Id))
                {
                    TemplatesCheckingTextBlock.Visibility = Visibility.Visible;
                    break;
                }
            }
        }

        /// <summary>
        /// Fills both lists from the parser's countries whose ids are in AvailableCountries.
        /// Returns at once without a parser and adds nothing while GetAllCountries or
        /// AvailableCountries is null. It does not clear the lists itself; the CheckedCountries
        /// setter does that first.
        /// </summary>
        public void SetCountriesAndTemplates()
        {
            if (_parser == null)
                return;

            var countries = _parser.GetAllCountries;

            if (countries != null)
            {
                if (AvailableCountries != null)
                {
                    foreach (var curCountry in countries)
                    {
                        var findCountry = false;
                        foreach (var availableCountry in AvailableCountries)
                        {
                            if (availableCountry == curCountry.Id)
                            {
                                findCountry = true;
                            }
                        }
                        if (findCountry)
                        {
                            SetCountry(curCountry);
                        }
                    }
                    // Runs after all countries are added, because each move places the next used
                    // country in the key order of _checkedCountries.
                    SortUsedCountriesByPriority();
                    SortCountriesByName();
                    // Preselects the first item of each nonempty list.
                    if (Countries.Items.Count > 0)
                    {
                        Countries.SelectedIndex = 0;
                    }

                    if (UsedCountries.Items.Count > 0)
                    {
                        UsedCountries.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        ///     Сортировка используемых стран по приоритету.
        /// </summary>
        private void SortUsedCountriesByPriority()
        {
            // Moves each used country to the next position in the key order of _checkedCountries.
            // Example: keys "7","3" with list [3,7]: "7" moves from index 1 to 0, giving [7,3]. A
            // key whose country was filtered out takes no position.
            var newIndex = 0;
            foreach (var pair in _checkedCountries)
            {
                foreach (var obj in _usedCountriesWithTemplates.Where(obj => obj.Country.Id == pair.Key))
                {
                    var oldIndex = _usedCountriesWithTemplates.IndexOf(obj);
                    _usedCountriesWithTemplates.Move(oldIndex, newIndex++);
                    // Only the first match is moved, so each key takes at most one position.
                    break;
                }
            }
        }

        /// <summary>
        ///     Сортировка доступных стран по имени.
        /// </summary>
        private void SortCountriesByName()
        {
            // Sorts a copy, then moves each live item to its sorted index, so the bound collection
            // is reordered in place; once the first Count-1 items are placed, the last is already
            // right. Example: [C,A,B] sorts to [A,B,C]; moving A from 1 to 0 gives [A,C,B], and
            // moving B from 2 to 1 gives [A,B,C].
            var countriesWithTemplates = _countriesWithTemplates.ToList();
            countriesWithTemplates = countriesWithTemplates.OrderBy(x => x.Country.Name).ToList();
            for (var i = 0; i < countriesWithTemplates.Count() - 1; i++)
            {
                _countriesWithTemplates.Move(_countriesWithTemplates.IndexOf(countriesWithTemplates[i]), i);
            }
        }

        #region GetChecked...

        /// <summary>
        /// Converts the used list to numbers in its current order, which is the priority order the
        /// user arranged; int.Parse throws FormatException if a country or template Id is not an
        /// integer.
        /// </summary>
        public List<CheckedCountries> GetCheckedTemplates()
        {
            var checkedTemplatesList = new List<CheckedCountries>();
            foreach (var country in _usedCountriesWithTemplates)
            {
                var checkedTemplates = new CheckedCountries
                {
                    CountryNumber = int.Parse(country.Country.Id),
                    AutoTemplates = new List<int>()
                };
                foreach (var template in country.UsedAutoTemplate)
                {
                    checkedTemplates.AutoTemplates.Add(int.Parse(template.Id));
                }
                checkedTemplatesList.Add(checkedTemplates);
            }

            return checkedTemplatesList;
        }

        /// <summary>
        /// Same data as GetCheckedTemplates but with string ids, in the shape the CheckedCountries
        /// setter accepts; Dictionary.Add throws ArgumentException if two used entries share a
        /// country id.
        /// </summary>
        public Dictionary<string, List<string>> GetCheckedTemplatesAsDictionary()
        {
            var countriesWithTemplates = new Dictionary<string, List<string>>();
            foreach (var country in _usedCountriesWithTemplates)
            {
                var templates = country.UsedAutoTemplate.Select(template => template.Id).ToList();
                countriesWithTemplates.Add(country.Country.Id, templates);
            }
            return countriesWithTemplates;
        }

        #endregion GetChecked...

        #region Drag&Drop

        /// <summary>
        /// Reorders the used list. The dragged item comes from the data object that
        /// ListView_PreviewMouseLeftButtonDown passes to DoDragDrop, and the target is the item
        /// under the drop. Both indices are taken from UsedCountries.Items.
        /// </summary>
        private void ListView_Drop(object sender, DragEventArgs e)
        {
            var source = e.Data.GetData(typeof(CountriesWithTemplates)) as CountriesWithTemplates;
            var target = ((ListBoxItem)(sender)).DataContext as CountriesWithTemplates;

            if (source != null)
            {
                var sourceIndex = UsedCountries.Items.IndexOf(source);
                if (target != null)
                {
                    var targetIndex = UsedCountries.Items.IndexOf(target);
                    // Moving down: inserting after the target first leaves the old copy's index
                    // unchanged for the removal. Example: [A,B,C,D] with A dropped on C: insert at
                    // 3 gives [A,B,C,A,D], and removing index 0 gives [B,C,A,D], with A at target
                    // index 2.
                    if (sourceIndex < targetIndex)
                    {
                        _usedCountriesWithTemplates.Insert(targetIndex + 1, source);
                        _usedCountriesWithTemplates.RemoveAt(sourceIndex);
                        UsedCountries.SelectedIndex = targetIndex;
                    }
                    else
                    {
                        // Moving up or onto itself: inserting at targetIndex shifts the old copy
                        // one place down, so it is removed at sourceIndex + 1. Example: [A,B,C,D]
                        // with D dropped on B: insert at 1 gives [A,D,B,C,D], and removing index 4
                        // gives [A,D,B,C].
                        var counter = sourceIndex + 1;
                        if (_usedCountriesWithTemplates.Count + 1 > counter)
                        {
                            _usedCountriesWithTemplates.Insert(targetIndex, source);
                            _usedCountriesWithTemplates.RemoveAt(counter);
                            UsedCountries.SelectedIndex = targetIndex;
                        }
                    }
                }
            }
        }

        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem)
            {
                var draggedItem = sender as ListBoxItem;
                draggedItem.IsSelected = true;
                if (draggedItem.DataContext is CountriesWithTemplates)
                {
                    // DoDragDrop blocks until the drag ends; the item's CountriesWithTemplates is
                    // the payload that ListView_Drop reads by type.
                    DragDrop.DoDragDrop(draggedItem, draggedItem.DataContext, DragDropEffects.All);
                }
            }
        }

        #endregion Drag&Drop

        #region Use objects

        /// <summary>
        /// Moves the selected available country, with its template split, to the end of the used
        /// list. It then selects the entry now at the same position in the available list, or the
        /// first entry if the removed one was last.
        /// </summary>
        private void StartUseCountryClick(object sender, RoutedEventArgs e)
        {
            var selectedObject = Countries.SelectedItem as CountriesWithTemplates;
            if (selectedObject != null)
            {
                var selectIndex = _countriesWithTemplates.IndexOf(selectedObject);
                _countriesWithTemplates.Remove(selectedObject);
                _usedCountriesWithTemplates.Add(selectedObject);

                UsedCountries.SelectedIndex = 0;
                Countries.SelectedIndex = Countries.Items.Count > selectIndex ? selectIndex : 0;
            }

            // Every list change hides the missing-template warning that ExistTemplateChecking
            // raised.
            TemplatesCheckingTextBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns the selected used country to the available list, which is resorted by name
        /// because Add appends at the end.
        /// </summary>
        private void StopUseCountryClick(object sender, RoutedEventArgs e)
        {
            var selectedObject = UsedCountries.SelectedItem as CountriesWithTemplates;
            if (selectedObject != null)
            {
                var selectIndex = _usedCountriesWithTemplates.IndexOf(selectedObject);
                _usedCountriesWithTemplates.Remove(selectedObject);
                _countriesWithTemplates.Add(selectedObject);

                SortCountriesByName();
                Countries.SelectedIndex = 0;
                UsedCountries.SelectedIndex = UsedCountries.Items.Count > selectIndex ? selectIndex : 0;
            }

            TemplatesCheckingTextBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Moves the selected unused template of the selected used country into that country's used
        /// templates; nothing moves unless both a template and a used country are selected.
        /// </summary>
        private void StartUseTemplateClick(object sender, RoutedEventArgs e)
        {
            var selectedTemplate = Templates.SelectedItem as Stencil;
            var selectedCountry = UsedCountries.SelectedItem as CountriesWithTemplates;
            if (selectedTemplate != null && selectedCountry != null)
            {
                var selectedCountryIndex = _usedCountriesWithTemplates.IndexOf(selectedCountry);
                var selectTemplateIndex = _usedCountriesWithTemplates[selectedCountryIndex].AutoTemplate.IndexOf(selectedTemplate);
                _usedCountriesWithTemplates[selectedCountryIndex].AutoTemplate.Remove(selectedTemplate);
                _usedCountriesWithTemplates[selectedCountryIndex].UsedAutoTemplate.Add(selectedTemplate);

                Templates.SelectedIndex = Templates.Items.Count > selectTemplateIndex ? selectTemplateIndex : 0;
                UsedTemplates.SelectedIndex = 0;
            }
            TemplatesCheckingTextBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Reverse of StartUseTemplateClick; the template is appended to the end of the unused
        /// templates rather than put back at its parser position.
        /// </summary>
        private void StopUseTemplateClick(object sender, RoutedEventArgs e)
        {
            var selectedTemplate = UsedTemplates.SelectedItem as Stencil;
            var selectedCountry = UsedCountries.SelectedItem as CountriesWithTemplates;
            if (selectedTemplate != null && selectedCountry != null)
            {
                var selectedCountryIndex = _usedCountriesWithTemplates.IndexOf(selectedCountry);
                var selectTemplateIndex = _usedCountriesWithTemplates[selectedCountryIndex].UsedAutoTemplate.IndexOf(selectedTemplate);
                _usedCountriesWithTemplates[selectedCountryIndex].UsedAutoTemplate.Remove(selectedTemplate);
                _usedCountriesWithTemplates[selectedCountryIndex].AutoTemplate.Add(selectedTemplate);

                Templates.SelectedIndex = 0;
                UsedTemplates.SelectedIndex = UsedTemplates.Items.Count > selectTemplateIndex ? selectTemplateIndex : 0;
            }
            TemplatesCheckingTextBlock.Visibility = Visibility.Hidden;
        }

        #endregion Use objects

        /// <summary>
        /// One row of either country list: the country plus its templates split into unused
        /// (AutoTemplate) and used (UsedAutoTemplate). Instances move between the two country
        /// collections unchanged, keeping their split.
        /// </summary>
        private class CountriesWithTemplates
        {
            public Country Country { get; set; }
            public ObservableCollection<Stencil> AutoTemplate { get; set; }
            public ObservableCollection<Stencil> UsedAutoTemplate { get; set; }
        }
    }
}
