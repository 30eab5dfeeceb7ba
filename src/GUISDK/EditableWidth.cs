using System.Windows.Controls;
using System.Windows.Media;

namespace GUISDK
{
    /// <summary>
    /// GUISDK's width marker (the plate sizes window's smallest and largest plate): the plate template's picture, placed
    /// on its canvas by its LeftPoint.
    /// </summary>
    public class EditableWidth : ContentControl
    {
        private readonly System.Windows.Controls.Image _image = new System.Windows.Controls.Image();

        public EditableWidth()
        {
            Content = _image;
            RenderTransform = LeftPoint;
        }

        /// <summary>Where the marker's left edge stands on the canvas.</summary>
        public TranslateTransform LeftPoint { get; } = new TranslateTransform();

        public ImageSource ImageSource
        {
            get { return _image.Source; }
            set { _image.Source = value; }
        }
    }
}
