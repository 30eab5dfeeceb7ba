/*
 * Static slot for the host-created file manager that reads and writes the seen-events file.
 */
using System.Data.SqlClient;
using Gardalor;

namespace OrionPlugin
{
    public static class FileTransactionManager
    {
        public static IFileTransactionManager TransactionManager;
    }
}
