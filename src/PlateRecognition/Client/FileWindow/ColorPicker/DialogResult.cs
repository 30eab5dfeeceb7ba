using System;

namespace PlateRecognition.Client.FileWindow.ColorPicker
{
    #region Перечисление DialogResult

    /// <summary>
    /// Результат диалогового окна
    /// </summary>
    [Flags]
    public enum DialogResult
    {
        /// <summary>
        /// Нажата кнопка Ok
        /// </summary>
        Ok = 0x1,

        /// <summary>
        /// Нажата кнопка Cancel
        /// </summary>
        Cancel = 0x2,
    }

    #endregion
}
