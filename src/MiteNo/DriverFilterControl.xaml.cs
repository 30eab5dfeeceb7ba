/*
 * Whenever the data context becomes a DriverFilterViewModel, it builds that view model's network
 * tree into the NetworksTree control.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiteNo
{
	public partial class DriverFilterControl : UserControl
	{
		public DriverFilterControl()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			// A null data context, or one of any other type, leaves the tree untouched.
			if (!(dependencyPropertyChangedEventArgs.NewValue is DriverFilterViewModel driverFilterViewModel))
			{
				return;
			}
			NetworkTreeViewBuilder viewModelRoot = new NetworkTreeViewBuilder(NetworksTree.GetRoot());
			driverFilterViewModel.BuildTree(viewModelRoot);
		}
	}
}
