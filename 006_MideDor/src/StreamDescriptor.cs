/*
 * Plain data holder for one stream's type, address, path, credentials and name.
 */
using MideDor.DevCon.Vivotek.Models.Vivotek_6xxxCam.Video;

public class StreamDescriptor
{
    public VcmStreamType StreamType;
    public string Address;
    public string Path;
    public string Login;
    public string Password;
    public string Name;
}
