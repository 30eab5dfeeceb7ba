/*
 * View model for the archive viewer with a dossier panel. It holds one selected face event item,
 * and SelectedItem goes through the BaseViewModel notify helpers so bindings see a replacement
 * item.
 */
using GUISDK.Helpers;
using System.Windows.Controls;

namespace FaceRecognition.Client.Visualizing
{
    /// <summary>
    /// Модель-вида для архивного просмотрщика с досье
    /// </summary>
    internal class ArchiveVideoViewerWithDossierVm : BaseViewModel
    {
        public ArchiveVideoViewerWithDossierVm(FaceViewerItemVm selectedItem)
        {
            SelectedItem = selectedItem;
        }

        /// <summary>
        /// Выбранный объект
        /// </summary>
        public FaceViewerItemVm SelectedItem
        {
            get => NotifyPropertyGet(() => SelectedItem);
            set => NotifyPropertySet(() => SelectedItem, value);
        }
    }
}
