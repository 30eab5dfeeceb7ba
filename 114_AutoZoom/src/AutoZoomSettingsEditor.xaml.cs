/*
 * WPF settings window whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using AutoZoom;
using GUISDK;

public partial class AutoZoomSettingsWindow : Window
{
public AutoZoomSettingsWindow()
{
InitializeComponent();
}
}
