/*
 * Lets the user choose which VIT countries, and which plate templates within each, are in use,
 * keeping every country in one of two lists: available or used. Assigning CheckedCountries
 * rebuilds both lists from the countries supplied earlier through SetAllowedCountries, matching
 * countries by DllName and templates by number against the saved selection. Buttons move the
 * selected country or template between the lists, and drag and drop reorders the used countries.
 * GetCheckedTemplates converts the used lists back into AutoVPRSCountry entries in their on-screen
 * order, and ActiveTemplate reads the first template of the first used country.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AutoVPRSPlugin;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
    /// <summary>
    /// Встраиваемый компонент VIT-настроек "Настройки стран и шаблонов"
    /// </summary>
    public partial class VitCountriesSettings
    {
        /// <summary>
        /// Все страны со списком шаблонов, пожтверждённых пользователем
        /// </summary>
        readonly ObservableCollection<CountriesWithTemplates> _countriesWithTemplates = new ObservableCollection<CountriesWithTemplates>();
        /// <summary>
        /// Выбранные страны со списком используемых шаблонов
        /// </summary>
        readonly ObservableCollection<CountriesWithTemplates> _usedCountriesWithTemplates = new ObservableCollection<CountriesWithTemplates>();
        /// <summary>
        /// Установленные страны со списком выбранных шаблонов
        /// </summary>
        List<AutoVPRSCountry> _checkedCountries = new List<AutoVPRSCountry>();

        /// <summary>
        /// Установленные страны со списком выбранных шаблонов
        /// </summary>
        public List<AutoVPRSCountry> CheckedCountries
        {
            // Returns the list as last assigned; moving items in the UI does not update it, so
            // GetCheckedTemplates is what reflects the user's current choice.
            get => _checkedCountries;
            set
            {
                _checkedCountries = value;
                // The collections are cleared rather than replaced because the constructor bound
                // these exact instances as ItemsSource.
                _countriesWithTemplates.Clear();
                _usedCountriesWithTemplates.Clear();
                // SetAllowedCountries must have been called first, otherwise
                // _settingsWithAllowedCountries is null and the rebuild throws
                // NullReferenceException.
                SetCountriesAndTemplates();
            }
        }

        /// <summary>
        /// Первый шаблон первой из выбранных стран
        /// </summary>
        public AutoTemplate ActiveTemplate
        {
            // Returns null when no country is used or when the first used country has no used
            // templates.
            get
            {
                if (_usedCountriesWithTemplates == null || _usedCountriesWithTemplates.Count == 0)
                    return null;

                CountriesWithTemplates currentCountry = _usedCountriesWithTemplates[0];
                if (currentCountry.UsedAutoTemplate == null || currentCountry.UsedAutoTemplate.Count == 0)
                    return null;

                return currentCountry.UsedAutoTemplate[0];
            }
        }

        public VitCountriesSettings()
        {
            InitializeComponent();
            Countries.ItemsSource = _countriesWithTemplates;
            UsedCountries.ItemsSource = _usedCountriesWithTemplates;
        }

        SettingsWithAllowedCountries _settingsWithAllowedCountries;

        public void SetAllowedCountries(SettingsWithAllowedCountries parser)
        {
            _settingsWithAllowedCountries = parser;
        }

        /// <summary>
        /// Заполнить списки стран и шаблонов из парсера
        /// </summary>
        public void SetCountriesAndTemplates()
        {
            // A null country list leaves both lists empty, because the setter has already cleared
            // them.
            List<VitCountry> allowedCountries = _settingsWithAllowedCountries.AllAllowedCountries;
            if (allowedCountries == null)
                return;

            foreach (VitCountry country in allowedCountries)
                SetCountry(country);

            if (_checkedCountries != null)
            {
                // Each used country is ranked by its position in the saved list; OrderBy is
                // stable. Example: saved [B, A] and used built as [A, B] give keys A=1, B=0, so
                // the result is [B, A], and the Move loop then places each item at index i.
                List<CountriesWithTemplates> used = _usedCountriesWithTemplates
                    .OrderBy(x => _checkedCountries.FindIndex(c => c.DllName == x.Country.DllName)).ToList();
                for (int i = 0; i < used.Count; i++)
                    _usedCountriesWithTemplates.Move(_usedCountriesWithTemplates.IndexOf(used[i]), i);
            }

            // Sorting uses CountryName after SetCountry has added any "(head) " prefix, so
            // prefixed names sort by that prefix.
            SortCountriesByName();

            // Preselects the first entry of each non-empty list.
            if (Countries.Items.Count > 0)
                Countries.SelectedIndex = 0;
            if (UsedCountries.Items.Count > 0)
                UsedCountries.SelectedIndex = 0;
        }

        /// <summary>
        /// Получить список установленных стран со списком выбранных шаблонов
        /// </summary>
        public List<AutoVPRSCountry> GetCheckedTemplates()
        {
            List<AutoVPRSCountry> checkedCountries = new List<AutoVPRSCountry>();
            // The output follows the used list's on-screen order, and template numbers follow the
            // order of UsedAutoTemplate, so assigning the result back to CheckedCountries restores
            // the same arrangement.
            foreach (CountriesWithTemplates currentCountry in _usedCountriesWithTemplates)
            {
                AutoVPRSCountry country = new AutoVPRSCountry
                {
                    DllName = currentCountry.Country.DllName,
                    FeatureId = currentCountry.Country.FeatureId,
                    AutoTemplates = new List<int>()
                };
                foreach (var curTemp in currentCountry.UsedAutoTemplate)
                    country.AutoTemplates.Add(curTemp.TemplateNumber);
                checkedCountries.Add(country);
            }
            return checkedCountries;
        }
        
        private void SortCountriesByName()
        {
            List<CountriesWithTemplates> countries = _countriesWithTemplates.ToList();
            countries = countries.OrderBy(x => x.Country.CountryName).ToList();
            // Each Move places the next name-ordered item at index i without disturbing indices
            // before i; once all but the last item are placed, the last is already in position.
            for (int i = 0; i < countries.Count - 1; i++)
                _countriesWithTemplates.Move(_countriesWithTemplates.IndexOf(countries[i]), i);
        }

        private void SetCountry(VitCountry currentCountry)
        {
            List<VitAutoTemplate> curTemplates = currentCountry.Templates;
            List<int> checkedTemplates = new List<int>();
            // If several saved entries share the DllName, the last one wins; with no match,
            // checkedTemplates stays empty and every template goes to the available list.
            if(_checkedCountries != null)
                foreach (AutoVPRSCountry country in _checkedCountries)
                    if (country.DllName == currentCountry.DllName)
                        checkedTemplates = country.AutoTemplates;
            // The prefix is written into the VitCountry object that was passed in, not into a
            // copy.
            if (!string.IsNullOrEmpty(currentCountry.CountryHeadName))
                currentCountry.CountryName = $"({currentCountry.CountryHeadName}) {currentCountry.CountryName}";
            CountriesWithTemplates country1 = new CountriesWithTemplates
            {
                Country = currentCountry,
                AutoTemplate = SetTemplate(checkedTemplates, curTemplates, false),
                UsedAutoTemplate = SetTemplate(checkedTemplates, curTemplates, true),
            };
            bool selectedCountry = false;
            if (_checkedCountries != null)
                foreach (AutoVPRSCountry country in _checkedCountries)
                    if (country.DllName == currentCountry.DllName)
                        selectedCountry = true;
            // A country from the saved list goes to the used list; SetCountriesAndTemplates then
            // restores the saved order.
            if (selectedCountry)
                _usedCountriesWithTemplates.Add(country1);
            else
                _countriesWithTemplates.Add(country1);
        }

        private void ListView_Drop(object sender, DragEventArgs e)
        {
            //получаем перемещённый объект
            CountriesWithTemplates current = e.Data.GetData(typeof(CountriesWithTemplates)) as CountriesWithTemplates;
            //получаем объект, на который перемещённый объект переведен
            CountriesWithTemplates target = (((ListBoxItem)(sender)).DataContext as CountriesWithTemplates);
            // Drops whose data is not a CountriesWithTemplates are ignored, as are drops on an
            // item with no such DataContext.
            if (current != null)
            {
                // Indices taken from UsedCountries.Items match _usedCountriesWithTemplates because
                // that collection is its ItemsSource.
                int sourceIndex = UsedCountries.Items.IndexOf(current);
                if (target != null)
                {
                    int targetIndex = UsedCountries.Items.IndexOf(target);
                    // Moving down: insert after the target, then remove the original, which is
                    // still at sourceIndex. Example: [A,B,C,D], dragging A (0) onto C (2) gives
                    // [A,B,C,A,D], then [B,C,A,D], leaving A at index 2.
                    if (sourceIndex < targetIndex)
                    {
                        _usedCountriesWithTemplates.Insert(targetIndex + 1, current);
                        _usedCountriesWithTemplates.RemoveAt(sourceIndex);
                        UsedCountries.SelectedIndex = targetIndex;
                    }
                    else
                    {
                        // Moving up or onto itself: inserting at targetIndex shifts the original
                        // one place right, so it is removed at sourceIndex + 1. Example: dragging
                        // D (3) onto B (1) gives [A,D,B,C,D], then removing index 4 gives
                        // [A,D,B,C].
                        int remIdx = sourceIndex + 1;
                        if (_usedCountriesWithTemplates.Count + 1 > remIdx)
                        {
                            _usedCountriesWithTemplates.Insert(targetIndex, current);
                            _usedCountriesWithTemplates.RemoveAt(remIdx);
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
                ListBoxItem draggedItem = sender as ListBoxItem;
                // Selecting the item first makes the pressed row selected even when a drag starts.
                draggedItem.IsSelected = true;
                if(draggedItem.DataContext is CountriesWithTemplates)
                    DragDrop.DoDragDrop(draggedItem, (draggedItem.DataContext), DragDropEffects.All);
            }
        }

        private void StartUseCountryClick(object sender, RoutedEventArgs e)
        {
            CountriesWithTemplates selectedItem = Countries.SelectedItem as CountriesWithTemplates;
            if (selectedItem != null)
            {
                // The index is captured before removal so the same position, now holding the next
                // item, can be reselected.
                int selectIndex = _countriesWithTemplates.IndexOf(selectedItem);
                _countriesWithTemplates.Remove(selectedItem);
                // The country is appended to the end of the used list, which makes it last in
                // GetCheckedTemplates.
                _usedCountriesWithTemplates.Add(selectedItem);
                UsedCountries.SelectedIndex = 0;
                // Example: removing index 2 from three items leaves two, and 2 is not less than 2,
                // so selection falls back to 0.
                Countries.SelectedIndex = Countries.Items.Count > selectIndex ? selectIndex : 0;
            }
        }

        private void StopUseCountryClick(object sender, RoutedEventArgs e)
        {
            CountriesWithTemplates selectedItem = UsedCountries.SelectedItem as CountriesWithTemplates;
            if (selectedItem != null)
            {
                int selectIndex = _usedCountriesWithTemplates.IndexOf(selectedItem);
                _usedCountriesWithTemplates.Remove(selectedItem);
                _countriesWithTemplates.Add(selectedItem);
                // A country returned to the available list is re-sorted by name rather than left
                // at the end.
                SortCountriesByName();
                Countries.SelectedIndex = 0;
                UsedCountries.SelectedIndex = UsedCountries.Items.Count > selectIndex ? selectIndex : 0;
            }
        }

        private void StartUseTemplateClick(object sender, RoutedEventArgs e)
        {
            AutoTemplate selectedItem = Templates.SelectedItem as AutoTemplate;
            CountriesWithTemplates selectedCountry = UsedCountries.SelectedItem as CountriesWithTemplates;
            if (selectedItem != null && selectedCountry != null)
            {
                int idxCountry = _usedCountriesWithTemplates.IndexOf(selectedCountry);
                // The template is moved only within the selected used country; it is appended to
                // the end of UsedAutoTemplate, which sets its position in the saved template
                // order.
                int selectIndex = _usedCountriesWithTemplates[idxCountry].AutoTemplate.IndexOf(selectedItem);
                _usedCountriesWithTemplates[idxCountry].AutoTemplate.Remove(selectedItem);
                _usedCountriesWithTemplates[idxCountry].UsedAutoTemplate.Add(selectedItem);
                Templates.SelectedIndex = Templates.Items.Count > selectIndex ? selectIndex : 0;
                UsedTemplates.SelectedIndex = 0;
            }
        }

        private void StopUseTemplateClick(object sender, RoutedEventArgs e)
        {
            AutoTemplate selectedItem = UsedTemplates.SelectedItem as AutoTemplate;
            CountriesWithTemplates selectedCountry = UsedCountries.SelectedItem as CountriesWithTemplates;
            if (selectedItem != null && selectedCountry != null)
            {
                int idxCountry = _usedCountriesWithTemplates.IndexOf(selectedCountry);
                // The template returns to the end of the available list, which is not re-sorted.
                int selectIndex = _usedCountriesWithTemplates[idxCountry].UsedAutoTemplate.IndexOf(selectedItem);
                _usedCountriesWithTemplates[idxCountry].UsedAutoTemplate.Remove(selectedItem);
                _usedCountriesWithTemplates[idxCountry].AutoTemplate.Add(selectedItem);
                Templates.SelectedIndex = 0;
                UsedTemplates.SelectedIndex = UsedTemplates.Items.Count > selectIndex ? selectIndex : 0;
            }
        }
        
        /// <summary>
        /// Splits curTemplates by whether their TemplateNumber appears in checkedTemplates:
        /// needUsed true returns the matching ones and false returns the rest, so the two calls in
        /// SetCountry place every template in exactly one list.
        /// </summary>
        private ObservableCollection<AutoTemplate>  SetTemplate(List<int> checkedTemplates, List<VitAutoTemplate> curTemplates, bool needUsed)
        {
            ObservableCollection<AutoTemplate> selectedTemplate = new ObservableCollection<AutoTemplate>();
            bool selected = false;
            foreach (VitAutoTemplate template in curTemplates)
            {
                foreach (int checkedTemplate in checkedTemplates)
                    if (checkedTemplate == template.TemplateNumber)
                        selected = true;
                if (needUsed & selected || (!needUsed && !selected))
                {
                    BitmapSource image;
                    using (var stream = new MemoryStream(template.TemplateImage))
                    {
                        BitmapImage bi = new BitmapImage();
                        bi.BeginInit();
                        // OnLoad makes the image decode fully during EndInit, so it stays usable
                        // after the using block disposes the stream.
                        bi.CacheOption = BitmapCacheOption.OnLoad;
                        bi.StreamSource = stream;
                        bi.EndInit();
                        image = bi;
                    }
                    AutoTemplate template1 = new AutoTemplate
                    {
                        TemplateNumber = template.TemplateNumber, 
                        TemplateImage = image
                    };
                    selectedTemplate.Add(template1);
                }
                // The flag is reset so each template is tested against checkedTemplates on its
                // own.
                selected = false;
            }
            return selectedTemplate;
        }
    }
}
