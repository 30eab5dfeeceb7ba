/*
 * Code-behind that shows or hides the dossier grid beside the archive viewer. ShowDossier reads
 * the DataContext as ArchiveVideoViewerWithDossierVm and shows the grid only when the selected
 * item is in the catalog. If the DataContext is of another type, it leaves the grid as it is. The
 * viewer's DossierClosing event collapses the grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace FaceRecognition.Client.Visualizing
{
    /// <summary>
    /// ArchiveVideoViewerWithFaceDossier.xaml
    /// </summary>
    public partial class ArchiveVideoViewerWithFaceDossier : UserControl
    {
        internal ArchiveVideoViewerWithFaceDossier()
        {
            InitializeComponent();

            Viewer.ArcViewer.DossierClosing += CloseDossier; ;
        }

        public void ShowDossier()
        {
            var viewerDataContext = this.DataContext as ArchiveVideoViewerWithDossierVm;
            if (viewerDataContext == null)
            {
                return;
            }
            this.GridWithDossier.Visibility = viewerDataContext.SelectedItem.HasInCatalog ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CloseDossier()
        {
            this.GridWithDossier.Visibility = Visibility.Collapsed;
        }
    }
}
