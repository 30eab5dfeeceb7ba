/*
 * Static helpers that each show a modal OK message box with a localized message under the
 * localized error caption. ServerFail uses the error icon, while IndexQualityFail and
 * PersonAlreadyExistFail use the information icon.
 */
using System.Windows;

namespace PlateRecognition.Client.FileWindow
{
    public static class ErrorBoxes
    {
        public static void ServerFail()
        {
            MessageBox.Show(Localization.Strings.AutoVPRSPlugin.Messages.ServerFail, Localization.Strings.AutoVPRSPlugin.Messages.Error, 
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
        public static void IndexQualityFail()
        {
            MessageBox.Show(Localization.Strings.AutoVPRSPlugin.Messages.IndexQualityFail, Localization.Strings.AutoVPRSPlugin.Messages.Error, 
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        public static void PersonAlreadyExistFail()
        {
            MessageBox.Show(Localization.Strings.AutoVPRSPlugin.Messages.PersonAlreadyExistFail, Localization.Strings.AutoVPRSPlugin.Messages.Error, 
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
