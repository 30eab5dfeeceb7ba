/*
 * View model that wraps one Stencil as an entry in a selectable template list, exposing its
 * number, id and image. Every write to IsSelected is followed by TemplateCheckedChanged, so a
 * listener can re-evaluate the selection state.
 */
using GUISDK.Helpers;
using PlateRecognition.Common.CountryParsing;
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace PlateRecognition.Client.Configurator.LannoNiaSettingsEditor
{
    public class AutoTemplate : BaseViewModel
    {
        public AutoTemplate(Stencil stencil)
        {
            _stencil = stencil;
        }

        public event Action TemplateCheckedChanged;

        public int TemplateNumber => _stencil.TemplateNumber;

        public BitmapSource TemplateImage
        {
            get
            {
                // Each read decodes a new BitmapImage from the stencil bytes; nothing is cached.
                // Null ImageBytes makes the MemoryStream constructor throw.
                var templateImage = new BitmapImage();

                templateImage.BeginInit();
                templateImage.StreamSource = new MemoryStream(_stencil.ImageBytes);
                templateImage.EndInit();

                return templateImage;
            }
        }

        public string Id => _stencil.Id;

        public bool IsSelected
        {
            get { return NotifyPropertyGet(() => IsSelected); }
            set
            {
                NotifyPropertySet(() => IsSelected, value);
                // Raised on every assignment, after NotifyPropertySet has stored the value.
                TemplateCheckedChanged?.Invoke();
            }
        }

        private readonly Stencil _stencil;
    }
}
