using System.IO;
using System.Net.Sockets;

/// <summary>
/// Класс для контроля обмена данными с TCP соединением.
/// </summary>
public class LockedStream3 {
    /// <summary>
    /// Callers must hold SyncLock while they read or write BaseStream.
    /// </summary>
    public Stream BaseStream;
    public object SyncLock;

    public LockedStream3(Stream b) {
        BaseStream = b;
        SyncLock = new object();
    }
}
