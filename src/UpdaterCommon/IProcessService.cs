using System.Diagnostics;

namespace UpdaterCommon
{
    /// <summary>
    /// Запуск и поиск процессов для апдейтеров (реализация для Windows - ProcessServiceWindows).
    /// </summary>
    public interface IProcessService
    {
        /// <summary>
        /// Запуск программы; true - программа вернула код 0.
        /// </summary>
        bool LaunchManagedProgram(string pname, string pargs, bool waitExit);

        /// <summary>
        /// Запуск программы; возвращает код выхода или -1, если запустить не удалось.
        /// </summary>
        int LaunchProgram(string pname, string pargs, bool waitExit, int timeOut);

        /// <summary>
        /// Процессы, в имени которых есть nameTemplate и нет excludeProcessNameTemplate.
        /// </summary>
        Process[] GetProcessesByNameTemplate(string nameTemplate, string excludeProcessNameTemplate);
    }
}
