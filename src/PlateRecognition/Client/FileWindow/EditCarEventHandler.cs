namespace PlateRecognition.Client.FileWindow
{
    /// <summary>
    /// A delegate used to handle the event.
    /// </summary>
    public delegate void EditCarEventHandler(object sender, EditCarEventArgs args);
}
