using System;
using System.Windows.Markup;

namespace GUISDK
{
    /// <summary>
    /// The text of the current language for a localization key ("Resources:Key"), as a XAML markup extension
    /// (the Orion plug-in's windows use it as {guiSdk:LocalizedString OrionPlugin:ServerAddressKey}).
    /// </summary>
    public class LocalizedString : MarkupExtension
    {
        public LocalizedString(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return LocalizationHelper.Translate(Key);
        }
    }
}
