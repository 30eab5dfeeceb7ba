using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GUISDK
{
    /// <summary>A frame on a canvas at BorderRect (the person size a settings window asks for), placed by its rectangle.</summary>
    public class ResizingBorder : Border
    {
        public static readonly DependencyProperty BorderRectProperty = DependencyProperty.Register("BorderRect", typeof(Rect),
            typeof(ResizingBorder), new FrameworkPropertyMetadata(Rect.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ResizingBorder)d).Place((Rect)e.NewValue)));

        public ResizingBorder()
        {
            BorderBrush = Brushes.Yellow;
            BorderThickness = new Thickness(1);
        }

        public Rect BorderRect
        {
            get { return (Rect)GetValue(BorderRectProperty); }
            set { SetValue(BorderRectProperty, value); }
        }

        private void Place(Rect rect)
        {
            if (rect.IsEmpty) return;
            Canvas.SetLeft(this, rect.Left);
            Canvas.SetTop(this, rect.Top);
            Width = rect.Width;
            Height = rect.Height;
        }
    }
}
