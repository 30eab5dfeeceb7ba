/*
 * Dialog shell that puts caller content at index 0 of its panel and closes with a true or false
 * DialogResult from its select and cancel buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace PlateRecognition.Client.Configurator.Common
{
	public partial class DialogWindow : Window
	{
		public bool IsCancelButtonVisible { 
			get { return bCancel.Visibility == Visibility.Visible; }
			set { bCancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}
		
		public DialogWindow()
		{
			InitializeComponent();
		}

		public DialogWindow(string title, UIElement windowContent) : this()
		{
			Title = title;
			if (windowContent != null) 
			    sp.Children.Insert(0, windowContent);
		}		

		public void ClearChildren()
		{
			sp.Children.Clear();
		}
		
		void BSelectClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws InvalidOperationException when the window was not opened
            // with ShowDialog; the empty catch lets Close still run in that case.
            try
            {
                DialogResult = true;
            }
            catch { }
            Close();
		}
		
		void BCancelClick(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
            }
            catch { }
            Close();
		}
	}
}
