using System.Threading.Tasks;

/// <summary>
/// Automatic binding methods may throw, so callers wrap them in try-catch blocks whose errors are
/// ignored.
/// </summary>
public interface IChannelBindingService
{
    //вызывать в игнорируемых блоках try-catch
    void BindChannelsToServersAutomatic();

    /// <summary>
    /// Вызывать в игнорируемых блоках try-catch
    /// </summary>
    Task BindChannelsToReservingServersAutomaticallyAsync();

    //проверяет, что все каналы привязаны к серверам
    void CheckUnbindedChannels();
}
