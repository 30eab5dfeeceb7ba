/*
 * WPF application class whose constructor only loads its XAML markup through InitializeComponent.
 */
using AutoZoom;
using System.Windows;
using System.Windows.Threading;
using Gardalor;
using GUISDK;

public partial class App : Application
{
public App()
{
InitializeComponent();
}
}
