/*
 * Code-behind that loads the notification panel's markup when constructed.
 */
using Gardalor.Analysis;
using GUISDK.Helpers;
using SmokeFireDetectorLogic;
using System.Windows.Controls;

partial class NotificationPanel : UserControl
{
  public NotificationPanel()
  {
    InitializeComponent();
  }
}
