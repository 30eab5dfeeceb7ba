/*
 * Pairs a country with checkable template choices and ties the country's checked state to them.
 * Each template's TemplateCheckedChanged calls CheckCountryIfAnyTemplateChecked, which sets the
 * country's state to whether any template is checked. Unchecking the country also unchecks its
 * templates, while checking it leaves them as they are. Picture bytes are turned into frozen
 * bitmaps as the templates are built.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GUISDK.Helpers;
using AutoVPRSPlugin;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
    public class CountryWithTemplates : BaseViewModel
    {
        public CountryWithTemplates()
        {
            AutoTemplates = new ObservableCollection<AutoTemplate>();
            UsedAutoTemplates = new ObservableCollection<AutoTemplate>();
        }

        /// <summary>
        /// The country with its templates' pictures (CountryWithTemplates.2's constructor, as TemplatesSettingsVm creates
        /// it): checking any template selects the country.
        /// </summary>
        public CountryWithTemplates(VitCountry country) : this()
        {
            Country = country;
            foreach (var autoTemplate in country.Templates)
            {
                var template = new AutoTemplate { TemplateNumber = autoTemplate.TemplateNumber, TemplateImage = CreateBitmap(autoTemplate.TemplateImage) };
                AutoTemplates.Add(template);
                template.TemplateCheckedChanged += CheckCountryIfAnyTemplateChecked;
            }

            // Sets the country's first state from the templates just built.
            CheckCountryIfAnyTemplateChecked();
        }

        /// <summary>The template's picture (decoded at once, as VitSettingsEditor does); null when it cannot be decoded.</summary>
        private static System.Windows.Media.Imaging.BitmapSource CreateBitmap(byte[] imageBytes)
        {
            try
            {
                using (var stream = new System.IO.MemoryStream(imageBytes))
                {
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad reads the whole stream during EndInit, so the image stays usable
                    // after the using block disposes the stream; Freeze makes it read-only and
                    // usable from other threads.
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    return bitmap;
                }
            }
            catch (System.Exception)
            {
                // Null bytes and data that cannot be decoded both end here, which leaves that
                // template without a picture.
                return null;
            }
        }

        public VitCountry Country { get; set; }

        public ObservableCollection<AutoTemplate> AutoTemplates { get; set; }

        public ObservableCollection<AutoTemplate> UsedAutoTemplates { get; set; }

        public bool IsSelected
        {
            get { return NotifyPropertyGet(() => IsSelected); }
            set
            {
                NotifyPropertySet(() => IsSelected, value);

                // Templates are cleared only when the country is unchecked and at least one
                // template is checked; setting true never checks templates.
                if (!value && IsAnyTemplateChecked())
                {
                    UncheckAllTemplates();
                }
            }
        }

        public void CheckCountryIfAnyTemplateChecked()
        {
            IsSelected = IsAnyTemplateChecked();
        }

        private bool IsAnyTemplateChecked()
        {
            return AutoTemplates.Any(template => template.IsSelected);
        }

        private void UncheckAllTemplates()
        {
            foreach (AutoTemplate template in AutoTemplates)
            {
                template.IsSelected = false;
            }
        }
    }
}
