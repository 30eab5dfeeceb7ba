/*
 * A template choice with a number, a picture and a checked state; changes made through the setter
 * raise TemplateCheckedChanged, while SetIsSelected changes the state silently.
 */
using System;
using System.Windows.Media.Imaging;
using GUISDK.Helpers;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
    public class AutoTemplate : BaseViewModel
    {
        public event Action TemplateCheckedChanged;

        public int TemplateNumber { get; set; }

        public BitmapSource TemplateImage { get; set; }

        public bool IsSelected
        {
            get { return NotifyPropertyGet(() => IsSelected); }
            set
            {
                NotifyPropertySet(() => IsSelected, value);
                // While notification is on, the event fires on every set, even when the value does
                // not change, and it fires after the property change itself.
                if (_needNotifyIsSelectedChanged)
                    TemplateCheckedChanged?.Invoke();
            }
        }

        /// <summary>While false, IsSelected raises no TemplateCheckedChanged (SetIsSelected, as AutoTemplate.cs).</summary>
        private bool _needNotifyIsSelectedChanged = true;

        /// <summary>Sets IsSelected without raising TemplateCheckedChanged (TemplatesSettingsVm's programmatic changes).</summary>
        public void SetIsSelected(bool isSelected)
        {
            _needNotifyIsSelectedChanged = false;
            IsSelected = isSelected;
            _needNotifyIsSelectedChanged = true;
        }
    }
}
