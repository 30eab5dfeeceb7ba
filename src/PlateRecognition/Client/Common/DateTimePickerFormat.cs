namespace PlateRecognition.Client.Common
{
    /// <summary>
    /// Перечисление требуемых форматов  Microsoft.Windows.Controls.DateTimePicker.
    /// Аналог System.Windows.Forms.DateTimePickerFormat
    /// </summary>
    public enum DateTimePickerFormat
    {
        /// <summary>
        /// Values start at zero and follow the same order as the Windows Forms enum, so a numeric
        /// cast between the two keeps the meaning.
        /// </summary>
        Long = 0,
        Short = 1,
        Time = 2,
        Custom = 3
    }
}
