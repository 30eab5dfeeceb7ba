/*
 * Builds the employee group tree whenever the control receives an EmployeeFilterViewModel as its
 * DataContext, by wrapping the EmployeesTree root in a tree builder and passing it to the view
 * model.
 */
using GUISDK;
using System.Windows;
using System.Windows.Controls;

namespace MiteNo
{
    /// <summary>
    ///     Interaction logic for EmoloyeeFilterControl.xaml
    /// </summary>
    public partial class EmoloyeeFilterControl : UserControl
    {
        private EmployeeFilterViewModel _employeeFilterViewModel;

        public EmoloyeeFilterControl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The previous view model is disposed before it is replaced, even when the new
            // DataContext is not an employee filter; in that case the field stays null and no tree
            // is built.
            if (_employeeFilterViewModel != null) _employeeFilterViewModel.Dispose();
            var employeeFilterViewModel = dependencyPropertyChangedEventArgs.NewValue as EmployeeFilterViewModel;
            _employeeFilterViewModel = employeeFilterViewModel;
            if (employeeFilterViewModel == null)
                return;
            var treeBuilder = new EmployeeGroupsTreeViewBuilder(EmployeesTree.GetRoot());
            _employeeFilterViewModel.BuildTree(treeBuilder);
        }
    }
}
