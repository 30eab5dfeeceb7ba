/*
 * Builds a message type tree for this control whenever a message type filter view model becomes
 * its data context.
 */
namespace MiteNo
{
    using System.Windows;
    using System.Windows.Controls;

    using GUISDK;

    public partial class MessageTypeFilterControl : UserControl
    {
        public MessageTypeFilterControl()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Data contexts of other types are ignored, and so is null. Each new view model gets a
            // new builder over the tree's root.
            if (!(dependencyPropertyChangedEventArgs.NewValue is MessageTypeFilterViewModel vm)) return;
         
            var treeBuilder = new MsgTypeTreeViewBuilder(MessageTypesTree.GetRoot());
            vm.BuildTree(treeBuilder);
        }
    }
}
