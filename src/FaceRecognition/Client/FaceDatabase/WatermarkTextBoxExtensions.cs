using System.Windows.Controls;
using GUISDK;

namespace FaceRecognition.Client.FaceDatabase
{
    /// <summary>The record editor's watermark box (091's WatermarkTextBox) is itself the text box it asks for.</summary>
    internal static class WatermarkTextBoxExtensions
    {
        public static TextBox GetTextBox(this WatermarkTextBox box) => box;
    }
}
