using System;
using PlateRecognition.Common;

namespace PlateRecognition.Commands
{
    /// <summary>
    /// Команда отдающая настройки.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ImportSettingsCommand
    {
        /// <summary>
        /// Содержимое файла настроек сервера.
        /// </summary>
        public SettingsFileContent FileContent { get; }

        /// <summary>
        /// Wraps the server settings file content for transfer.
        /// </summary>
        public ImportSettingsCommand(SettingsFileContent fileContent)
        {
            FileContent = fileContent;
        }
    }
}
