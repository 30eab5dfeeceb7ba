/*
 * Shows at most one catalog button for the selected event: Add when the event has no car metadata,
 * Go when it has. Both are hidden at start, for unrecognised plates and for non-event contexts.
 * The buttons raise AddCarHandler with the plate text or EditCarHandler with the car id.
 */
using System.Windows;

namespace PlateRecognition.Client.FileWindow
{
    public partial class MetaInfoControlMini
    {
        public MetaInfoControlMini()
        {
            InitializeComponent();
            AddToCatalog.Visibility = Visibility.Hidden;
            GoCatalog.Visibility = Visibility.Hidden;
        }

        private void UserControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When access is off, visibility is left as last set, so the flag must be set before
            // the data context is assigned.
            if(CanAccessEditingAnalystPluginsInClient)
            {
                var lv = e.NewValue as LvMetaInfoEventRecord;
                if (lv != null && !lv.IsUnrecogPlateEvent)
                {
                    if (lv.CarMetaData == null)
                    {
                        AddToCatalog.Visibility = Visibility.Visible;
                        GoCatalog.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        AddToCatalog.Visibility = Visibility.Hidden;
                        GoCatalog.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    AddToCatalog.Visibility = Visibility.Hidden;
                    GoCatalog.Visibility = Visibility.Hidden;
                } 
            }
        }

        public bool CanAccessEditingAnalystPluginsInClient { get; set; }

        public event AddCarEventHandler AddCarHandler;
        public event EditCarEventHandler EditCarHandler;

        /// <summary>
        /// Reads the current data context at click time and passes a null sender.
        /// </summary>
        private void AddToCatalogClick(object sender, RoutedEventArgs e)
        {
            if(AddCarHandler != null)
            {
                var evt = this.DataContext as LvMetaInfoEventRecord;
                if (evt != null)
                {
                    var args = new AddCarEventArgs
                    {
                        SourcePlate = evt.CarPlateText
                    };
                    AddCarHandler(null, args);
                }
            }
        }

        /// <summary>
        /// Raised only when the event has car metadata, since the car id comes from it.
        /// </summary>
        private void GoCatalogClick(object sender, RoutedEventArgs e)
        {
            if(EditCarHandler != null)
            {
                var evt = this.DataContext as LvMetaInfoEventRecord;
                if (evt != null && evt.CarMetaData != null)
                {
                    var args = new EditCarEventArgs 
                    {
                        CarId = evt.CarMetaData.Id 
                    };
                    EditCarHandler(null, args);
                }
            }
        }
    }
}
