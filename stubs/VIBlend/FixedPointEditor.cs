// Stands in for VIBlend.WPF.Editors' FixedPointEditor (a vendor WPF control library, not served): a number box of fixed decimals.
namespace VIBlend.WPF.Controls
{
    public class FixedPointEditor : NumberEditor
    {
    }
}
