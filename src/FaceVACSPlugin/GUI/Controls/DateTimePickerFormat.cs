/*
 * Enum of four picker formats; Long is zero, so it is the default.
 */
using System.Windows;
using System.Windows.Controls;

namespace FaceVACSPlugin.GUI.Controls
{
    public enum DateTimePickerFormat
    {
        Long,
        Short,
        Time,
        Custom
    }
}
