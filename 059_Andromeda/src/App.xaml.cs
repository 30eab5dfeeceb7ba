#pragma warning disable CS1591
/// <summary>
/// Interaction logic for AndromedaApp.
/// </summary>
public partial class AndromedaApp
{
    public AndromedaApp()
    {
        InitializeComponent();
    }
}
#pragma warning restore CS1591
