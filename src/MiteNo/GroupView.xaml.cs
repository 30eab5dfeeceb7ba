/*
 * Code-behind for a view control that only loads its markup.
 */
namespace MiteNo
{
    using System.Windows.Controls;

    public partial class GroupView : UserControl
    {
        public GroupView()
        {
            InitializeComponent();
        }
    }
}
