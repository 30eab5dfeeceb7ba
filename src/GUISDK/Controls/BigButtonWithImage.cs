using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GUISDK.Controls
{
    /// <summary>A large button showing its picture (Image) as its content.</summary>
    public class BigButtonWithImage : Button
    {
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource),
            typeof(BigButtonWithImage), new PropertyMetadata(null, (d, e) =>
                ((BigButtonWithImage)d).Content = e.NewValue == null ? null : new System.Windows.Controls.Image { Source = (ImageSource)e.NewValue, Stretch = Stretch.Uniform }));

        public BigButtonWithImage()
        {
            MinWidth = 32;
            MinHeight = 32;
        }

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
