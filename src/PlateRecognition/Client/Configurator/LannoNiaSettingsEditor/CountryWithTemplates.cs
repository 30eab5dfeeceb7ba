/*
 * View model for one country and its templates that keeps the country check consistent with them.
 * Unchecking the country clears every checked template. CheckCountryIfAnyTemplateChecked sets the
 * country check to whether any template is checked.
 */
using GUISDK.Helpers;
using PlateRecognition.Common.CountryParsing;
using PlateRecognition.Common.Settings.LannoNia;

using System.Collections.ObjectModel;
using System.Linq;

namespace PlateRecognition.Client.Configurator.LannoNiaSettingsEditor
{
    public class CountryWithTemplates : BaseViewModel
    {
        public Country Country { get; set; }

        public ObservableCollection<AutoTemplate> AutoTemplates { get; set; }

        public bool IsSelected
        {
            get { return NotifyPropertyGet(() => IsSelected); }
            set
            {
                NotifyPropertySet(() => IsSelected, value);
                // The guard avoids walking the templates when none is checked. Each template set
                // below raises that template's TemplateCheckedChanged.
                if (value == false && IsAnyTemplateChecked())
                {
                    UncheckAllTemplates();
                }
            }
        }

        public CountryWithTemplates()
        {
            AutoTemplates = new ObservableCollection<AutoTemplate>();
        }

        public void CheckCountryIfAnyTemplateChecked()
        {
            // When this assigns false, the setter finds no checked template, so nothing is
            // cleared.
            IsSelected = IsAnyTemplateChecked();
        }

        private bool IsAnyTemplateChecked()
        {
            return AutoTemplates.Any(template => template.IsSelected);
        }

        private void UncheckAllTemplates()
        {
            foreach (var autoTemplate in AutoTemplates)
            {
                autoTemplate.IsSelected = false;
            }
        }
    }
}
