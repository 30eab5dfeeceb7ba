using System;

namespace MideDor.DevCon.GarvoLix.Models.GarvoLix_R04_08_LB.Archive.ArchiveException
{
    /// <summary>
    /// Достигнуто окончание чтения байтов из файлового потока. Файл полностью прочитан.
    /// </summary>
    [Serializable]
    internal class EndOfFileException : Exception
    {
        public EndOfFileException(string message) : base(message)
        {
        }

        public EndOfFileException()
        {
        }
    }
}
