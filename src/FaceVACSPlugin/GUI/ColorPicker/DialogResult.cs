using System;

namespace FaceVACSPlugin.GUI.ColorPicker {
    /// <summary>
    /// With Flags set, Ok = 1 and Cancel = 2 sit on separate bits, so both can be combined and
    /// tested with bitwise checks.
    /// </summary>
    [Flags]
    public enum DialogResult {
        //
        // Сводка:
        //     The dialog box return value is Ok (usually sent from a button labeled OK).
        Ok = 1,
        //
        // Сводка:
        //     The dialog box return value is Cancel (usually sent from a button labeled Cancel).
        Cancel = 2,
    }
}
