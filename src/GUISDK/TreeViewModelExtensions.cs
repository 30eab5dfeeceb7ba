using System.Collections.Generic;
using System.Linq;

namespace GUISDK
{
    /// <summary>Walks of a tree's nodes (009's queue counter report).</summary>
    public static class TreeViewModelExtensions
    {
        /// <summary>The nodes under this one, depth first (this one first where includeSelf); only those with no nodes under them where leafsOnly.</summary>
        public static IEnumerable<TreeViewModel> GetAllNodes(this TreeViewModel node, bool includeSelf, bool leafsOnly)
        {
            return node.GetNodesByPredicate(n => !leafsOnly || n.Children.Count == 0, includeSelf).ToList();
        }
    }
}
