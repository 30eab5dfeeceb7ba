/*
 * Code-behind for the group selection panel; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace FaceRecognition.Client.FaceDatabase
{
    public partial class FaceGroupsSelectionPanel : UserControl
    {
        public FaceGroupsSelectionPanel()
        {
            InitializeComponent();
        }
    }
}
