using System.Windows;

namespace PlateRecognition.Client.Configurator.Common.DirectoryEditor
{
	/// <summary>
	///     Interaction logic for DirectionEditorView.xaml
	/// </summary>
	public partial class DirectionEditorView
	{
		/// <summary>
		/// The window gets its DataContext from the caller, as a DirectionEditorViewModel.
		/// </summary>
		public DirectionEditorView ()
		{
			InitializeComponent ();
		}
	}
}
