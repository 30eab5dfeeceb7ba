/// <summary>
/// The login a GarvoLix legacy IPC/IPS's service is handed (006 CameraDevicePlugin3.cs: the address, login, password and,
/// for the IPS, the channel; no file declares it); nothing reads it, so it keeps none of them.
/// </summary>
public class CameraCredentials
{
    public CameraCredentials(string address, string login, string password, int channelNum = 0)
    {
    }
}
