using System;

namespace PlateRecognition.Client.Common
{
    /// <summary>
    /// The plate client's combo of check boxes (file window filters, events viewer cameras, car editor groups): the
    /// face client's control (038), which does the same work; CheckBoxCheckedChanged is raised when a box is clicked.
    /// </summary>
    public class ComboWithCheckBoxes : FaceVACSPlugin.GUI.ComboWithCheckBoxes
    {
        public event EventHandler CheckBoxCheckedChanged;

        public ComboWithCheckBoxes()
        {
            // The base raises TextChanged after each click on a box.
            TextChanged += (sender, args) => CheckBoxCheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
