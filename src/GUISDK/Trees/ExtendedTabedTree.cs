using System.Collections.Generic;

namespace GUISDK.Trees
{
    /// <summary>
    /// A report's channel tree (091's CarReportHelper): the channel tree with its additional check box (the system
    /// events beside the channels) and the checked nodes it gives back.
    /// </summary>
    public class ExtendedTabedTree : ExtendedTree
    {
        /// <summary>Whether the additional check box is checked: the system events are asked for too.</summary>
        public bool AdditionalCheckBoxIsActive { get; set; }

        /// <summary>The checked nodes of the tree.</summary>
        public List<TreeViewModel> BindableTreeViewResult => CheckedLeafs;
    }
}
