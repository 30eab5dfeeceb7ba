/*
 * Code-behind for the auto-save directory editor view; the constructor only builds the layout
 * defined in XAML.
 */
using System.Windows;

namespace PlateRecognition.Client.Configurator.Common.AutoSavePlateDirectoryEditor
{

	/// <summary>
	///     Interaction logic for AutoSavePlatesDirectoryEditorView.xaml
	/// </summary>
	public partial class AutoSavePlatesDirectoryEditorView
	{
		public AutoSavePlatesDirectoryEditorView ()
		{
			InitializeComponent ();
		}
	}
}
