using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace GUISDK
{
    /// <summary>
    /// A node of the client's trees (ExtendedTree): its name, its children and whether it is shown expanded.
    /// </summary>
    public class TreeViewModel : INotifyPropertyChanged
    {
        private bool _isExpanded;
        private bool? _isChecked;

        public TreeViewModel(string name = null)
        {
            Name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when the node is checked (true) or unchecked (false).</summary>
        public event Action<TreeViewModel, bool> SelectionChanged;

        public string Name { get; set; }

        public ChildNodeCollection Children { get; } = new ChildNodeCollection();

        /// <summary>Whether the node is checked; checking or unchecking a node does the same to the nodes under it.</summary>
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
                SelectionChanged?.Invoke(this, value == true);
                foreach (var child in Children)
                    child.IsChecked = value;
            }
        }

        /// <summary>The nodes under this one (and this one where includeSelf) that match the predicate.</summary>
        public IEnumerable<TreeViewModel> GetNodesByPredicate(Func<TreeViewModel, bool> predicate, bool includeSelf)
        {
            var nodes = Children.SelectMany(child => child.GetNodesByPredicate(predicate, true));
            return includeSelf && predicate(this) ? new[] { this }.Concat(nodes) : nodes;
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>Expands (or collapses) this node and every node under it.</summary>
        public void SetExpandRecursiveFromParent(bool isExpanded)
        {
            IsExpanded = isExpanded;
            foreach (var child in Children)
                child.SetExpandRecursiveFromParent(isExpanded);
        }

        /// <summary>The nodes under this one that have no children.</summary>
        public System.Collections.Generic.IEnumerable<TreeViewModel> GetAllLeafs()
        {
            return System.Linq.Enumerable.SelectMany(Children, c => c.Children.Count == 0 ? new[] { c } : c.GetAllLeafs());
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>The children of a tree node.</summary>
    public class ChildNodeCollection : ObservableCollection<TreeViewModel>
    {
    }

    /// <summary>
    /// The client's tree control: it shows the nodes under one root (GetRoot), each with its name, and a check box where
    /// the node is checkable (IsChecked).
    /// </summary>
    public class ExtendedTree : TreeView, IExtendedTree
    {
        public ExtendedTree()
        {
            var item = new FrameworkElementFactory(typeof(CheckBox));
            item.SetBinding(ContentControl.ContentProperty, new Binding("Name"));
            item.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("IsChecked"));
            ItemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding("Children"), VisualTree = item };
            var expanded = new Style(typeof(TreeViewItem));
            expanded.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding("IsExpanded") { Mode = BindingMode.TwoWay }));
            ItemContainerStyle = expanded;
            ItemsSource = Collection;
        }

        /// <summary>How nodes are picked, what the tree lists, whether PTZ channels are greyed (009's report settings set them).</summary>
        public TreeSelectionMode SelectionMode { get; set; }

        public ExtendedTreeMode ExtendedTreeMode { get; set; }

        public bool ModeChannelPTZDisabled { get; set; }

        /// <summary>The tree's top nodes (the root, once GetRoot made it).</summary>
        public ObservableCollection<TreeViewModel> Collection { get; } = new ObservableCollection<TreeViewModel>();

        /// <summary>The tree's root node (made on first use and after the collection was cleared).</summary>
        public TreeViewModel GetRoot()
        {
            if (Collection.Count == 0)
                Collection.Add(new TreeViewModel());
            return Collection[0];
        }

        /// <summary>The checked nodes with no nodes under them.</summary>
        public List<TreeViewModel> CheckedLeafs => Collection.SelectMany(r => r.GetAllLeafs()).Where(n => n.IsChecked == true).ToList();

        /// <summary>Drops the root and all under it: GetRoot makes a new one.</summary>
        public void ReCreateRootCollection() => Collection.Clear();

        /// <summary>The checked nodes, told when a check changes (the builders of the reports' channel trees raise it).</summary>
        public event Action<List<TreeViewModel>> CheckedStateChanged;

        public void RaiseCheckedStateChanged(List<TreeViewModel> checkedNodes) => CheckedStateChanged?.Invoke(checkedNodes);

        /// <summary>Expands (or collapses) every node.</summary>
        public void ExpandAllTree(bool isExpanded)
        {
            foreach (var node in Collection)
                node.SetExpandRecursiveFromParent(isExpanded);
        }
    }
}
