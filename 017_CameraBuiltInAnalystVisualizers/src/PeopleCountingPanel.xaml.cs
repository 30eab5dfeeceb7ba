/*
 * Code-behind that only loads the people counting panel's markup.
 */
using System.Windows;
using System.Windows.Controls;

public partial class PeopleCountingPanel : UserControl
{
    public PeopleCountingPanel()
    {
        InitializeComponent();
    }
    
}
