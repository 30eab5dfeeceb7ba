namespace Gardalor
{
    /// <summary>
    /// The files a plug-in keeps its state in (IPluginHostFactory.CreateFileTransactionManager): a file is written
    /// whole or not at all.
    /// </summary>
    public interface IFileTransactionManager
    {
        bool FileExists(string path);

        byte[] ReadAllBytes(string path);

        void WriteAllBytes(string path, byte[] bytes);
    }
}
