using System.Windows;
using Localization;
using Strings = Localization.Strings;

namespace FaceVACSPlugin.GUI
{
    /// <summary>
    /// Message boxes for server and face-quality errors; both use the generic error caption.
    /// </summary>
    public static class ErrorBoxes
    {
        /// <summary>
        /// Показывает сообщение об ошибке от FaceVACS сервера (Not ready, пожалуйста, подождите)
        /// </summary>
        public static void ServerFail()
        {
            MessageBox.Show(Strings.FaceRecognitionPlugin.ServerFail, Strings.Configurator.CamDiscovery.IpAdjusting.GenericError, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Показывает сообщение об понижении качества одного из портретов при загрузке
        /// </summary>
        public static void IndexQualityFail()
        {
            // Uses the Information icon though the caption is the generic error one.
            MessageBox.Show(Strings.FaceRecognitionPlugin.IndexQualityFail, Strings.Configurator.CamDiscovery.IpAdjusting.GenericError, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
