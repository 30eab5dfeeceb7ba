/*
 * Code-behind for a XAML control that exposes a bindable BitmapFrame image.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FaceRecognition.Client.Visualizing
{
  public partial class FaceWithDossier
  {
    /// <summary>
    /// Registered as a dependency property with a null default, so XAML bindings can set and
    /// observe ImageSource.
    /// </summary>
    public static readonly DependencyProperty ImageSourceProperty =
      DependencyProperty.Register("ImageSource",
                                  typeof (BitmapFrame),
                                  typeof (FaceWithDossier),
                                  new UIPropertyMetadata(null));

    public FaceWithDossier()
    {
      InitializeComponent();
    }

    public BitmapFrame ImageSource
    {
      get { return (BitmapFrame) GetValue(ImageSourceProperty); }
      set { SetValue(ImageSourceProperty, value); }
    }
  }
}
