namespace PlateRecognition.Client.FileWindow
{
    /// <summary>
    /// Реализует механизм обновления объектов класса
    /// </summary>
    internal interface IUpdateable
    {
        /// <summary>
        /// Implementers refresh their own state in place; nothing is returned.
        /// </summary>
        void Update();
    }
}
