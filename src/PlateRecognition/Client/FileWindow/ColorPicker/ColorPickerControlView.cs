namespace PlateRecognition.Client.FileWindow.ColorPicker
{
    /// <summary>The group editor's colour picker: the face client's picker (038), which does the same work.</summary>
    public class ColorPickerControlView : FaceVACSPlugin.GUI.ColorPicker.ColorPickerControlView
    {
    }
}
