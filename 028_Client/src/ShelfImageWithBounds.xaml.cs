/*
 * Code-behind for a WPF user control that only loads its XAML markup.
 */
using System.Windows.Controls;

internal partial class ShelfImageWithBounds : UserControl
{
    public ShelfImageWithBounds()
    {
        InitializeComponent();
    }
}
