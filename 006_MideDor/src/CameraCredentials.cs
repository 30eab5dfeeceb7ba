/// <summary>
/// The login a GarvoLix legacy IPC/IPS's service is handed (006 CameraDevicePlugin3.cs: the address, login, password and,
/// for the IPS, the channel; no file declares it); nothing reads it.
/// </summary>
public class CameraCredentials
{
    public CameraCredentials(string address, string login, string password, int channelNum = 0)
    {
        Address = address;
        Login = login;
        Password = password;
        ChannelNum = channelNum;
    }

    public string Address { get; }
    public string Login { get; }
    public string Password { get; }
    public int ChannelNum { get; }
}
