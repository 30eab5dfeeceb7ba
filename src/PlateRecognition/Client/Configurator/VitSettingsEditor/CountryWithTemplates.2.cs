/*
 * Wraps a VitCountry for the settings editor. Each stored template image becomes a bindable
 * AutoTemplate, and the country's selection is kept in step with its templates. Checking any
 * template selects the country, and deselecting the country unchecks every template. AutoTemplates
 * is marked invalid while the country is selected with no template checked.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using AutoVPRSPlugin;
using GUISDK.Helpers;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
    internal class CountryWithTemplates : BaseViewModel
    {
        public CountryWithTemplates(VitCountry country)
        {
            AutoTemplates = new ObservableCollection<AutoTemplate>();
            Country = country;
            foreach (var autoTemplate in country.Templates)
            {
                // Each TemplateImage byte array is decoded through System.Drawing and converted to
                // a BitmapImage; the stream and source Image are disposed when the block ends.
                using (var ms = new MemoryStream(autoTemplate.TemplateImage))
                using (var sourceImage = Image.FromStream(ms))
                {
                    var autoTemplateBitmpImage = BitmapImageUtils.BitmapToBitmapImage(sourceImage);
                    var template = new AutoTemplate { TemplateNumber = autoTemplate.TemplateNumber, TemplateImage = autoTemplateBitmpImage };
                    AutoTemplates.Add(template);
                    // Subscribing here makes each template's check change rerun the country check.
                    template.TemplateCheckedChanged += CheckCountryIfAnyTemplateChecked;
                }
            }

            // Runs once after loading, so the initial selection and validity follow the templates'
            // starting state.
            CheckCountryIfAnyTemplateChecked();
        }

        public VitCountry Country { get; }

        public ObservableCollection<AutoTemplate> AutoTemplates
        {
            get { return NotifyPropertyGet(() => AutoTemplates); }
            private set { NotifyPropertySet(() => AutoTemplates, value); }
        }

        public bool IsSelected
        {
            get { return NotifyPropertyGet(() => IsSelected); }
            set
            {
                if (value == IsSelected)
                    return;

                NotifyPropertySet(() => IsSelected, value);

                if (!IsSelected)
                    UncheckAllTemplates();

                ValidateCountry();
            }
        }

        private void CheckCountryIfAnyTemplateChecked()
        {
            // This step only selects: an already selected country is never deselected here, even
            // when its last template is unchecked. That case goes to ValidateCountry, which marks
            // it invalid.
            if (!IsSelected && IsAnyTemplateChecked())
                IsSelected = true;
            else
                ValidateCountry();
        }

        private void ValidateCountry()
        {
            if (IsSelected && !IsAnyTemplateChecked())
                MarkPropertyInvalid(() => AutoTemplates);
            else
                MarkPropertyValid(() => AutoTemplates);
        }

        private bool IsAnyTemplateChecked()
        {
            return AutoTemplates.Any(template => template.IsSelected);
        }

        private void UncheckAllTemplates()
        {
            foreach (var template in AutoTemplates)
                template.SetIsSelected(false);
        }
    }
}
