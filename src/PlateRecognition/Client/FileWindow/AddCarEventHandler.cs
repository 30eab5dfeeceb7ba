namespace PlateRecognition.Client.FileWindow
{
    /// <summary>
    /// A delegate used to handle the event.
    /// </summary>
    public delegate void AddCarEventHandler(object sender, AddCarEventArgs args);
}
