/*
 * Code-behind for a menu item user control that exposes three dependency properties (an icon
 * geometry, a text label and a command) for the control's XAML markup and its users to bind. The
 * constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>
/// Логика взаимодействия для FacePhotoMenuItem.xaml
/// </summary>
namespace FaceRecognition.Client.Common
{
    public partial class FacePhotoMenuItem : UserControl
    {
        #region Depedency Property

        /// <summary>
        /// It is registered with empty metadata, so the icon is null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty PathIconProperty = DependencyProperty.Register(
            "PathIcon", typeof(PathGeometry), typeof(FacePhotoMenuItem), new PropertyMetadata());

        public PathGeometry PathIcon
        {
            get { return (PathGeometry)GetValue(PathIconProperty); }
            set { SetValue(PathIconProperty, value); }
        }

        /// <summary>
        /// The label text works the same way and defaults to null.
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty =
            DependencyProperty.Register(nameof(ButtonContent),
                typeof(string),
                typeof(FacePhotoMenuItem),
                new PropertyMetadata());

        public string ButtonContent
        {
            get => (string)GetValue(ButtonContentProperty);
            set => SetValue(ButtonContentProperty, value);
        }

        /// <summary>
        /// The command defaults to null.
        /// </summary>
        public static readonly DependencyProperty MenuCommandProperty =
            DependencyProperty.Register(nameof(MenuCommand),
                typeof(ICommand),
                typeof(FacePhotoMenuItem),
                new FrameworkPropertyMetadata());

        public ICommand MenuCommand
        {
            get => (ICommand)GetValue(MenuCommandProperty);
            set => SetValue(MenuCommandProperty, value);
        }
        #endregion
        /// <summary>
        /// InitializeComponent builds the visual tree from the XAML, and it must run before any
        /// named element in the markup is touched.
        /// </summary>
        public FacePhotoMenuItem()
        {
            this.InitializeComponent();
        }
    }
}
