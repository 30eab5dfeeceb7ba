/// <summary>
/// Holds a channel number, an address, a user name and a password as plain settable properties. The
/// two-argument constructor fills only channel and address, so the user name and password stay null
/// until set.
/// </summary>
public class ChannelRecord
{
    private int _channel;
    private string _address;
    private string _userName;
    private string _password;
    public int Channel { get => _channel; set => _channel = value; }
    public string Address { get => _address; set => _address = value; }
    public string UserName { get => _userName; set => _userName = value; }
    public string Password { get => _password; set => _password = value; }
    public ChannelRecord()
    {
    }
    public ChannelRecord(int channel, string address)
    {
        Channel = channel;
        Address = address;
    }
}
