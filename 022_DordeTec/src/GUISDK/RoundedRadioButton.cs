using System.Windows.Controls;

namespace GUISDK
{
    /// <summary>The SDK's radio button of the settings windows (the live/archive switch); its rounded look is the client's theme.</summary>
    public class RoundedRadioButton : RadioButton
    {
    }
}
