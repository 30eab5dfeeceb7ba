using System;

namespace Gardalor.Archiving
{
    /// <summary>
    /// A database manager (event saver, backups) could not be started.
    /// </summary>
    [Serializable]
    public class DatabaseException : Exception
    {
        public DatabaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
