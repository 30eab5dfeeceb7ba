using System.Windows.Controls;

namespace GUISDK
{
    // The GUI SDK's radio button of the viewers' mode switches (real time / archive).
    public class RoundedRadioButton : RadioButton
    {
    }
}
