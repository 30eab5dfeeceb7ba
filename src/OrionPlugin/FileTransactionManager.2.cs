/*
 * Holds the host's file transaction manager, assigned during plugin initialization.
 */
namespace OrionPlugin
{
    public static class FileTransactionManager
    {
        public static Gardalor.IFileTransactionManager TransactionManager;
    }
}
