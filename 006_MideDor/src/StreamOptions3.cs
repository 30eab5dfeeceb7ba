/// <summary>
/// Plain holder for a camera stream's type, host, credentials, path and alias, with no logic.
/// </summary>
public class StreamOptions3
    {
        public MideDor.DevCon.Vivotek.Models.Vivotek_6xxxCam.Video.VcmStreamType StreamType;
        public string Host;
        public string UserName;
        public string Password;
        public string Path;
        public string Alias;

        public StreamOptions3()
        { }
    }
