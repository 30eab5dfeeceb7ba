/*
 * Code-behind for the auto search settings view, which only loads its XAML-defined components.
 */
using AutoVPRSPlugin;
using PlateRecognition.Common.Database;
using Gardalor.GUI;
using PlateRecognition.Common;
using System.Windows;

namespace PlateRecognition.Client.UnifiedSearch
{
   public partial class AutoSearch
   {
      public AutoSearch( )
      {
         InitializeComponent();
      }      
   }
}
