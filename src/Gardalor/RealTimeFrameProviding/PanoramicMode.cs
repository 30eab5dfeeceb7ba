namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>How a panoramic (fisheye) camera's picture is laid out; Name is the mode's localization key.</summary>
    public class PanoramicMode
    {
        public PanoramicMode(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>A panoramic mode that shows one numbered area of the picture.</summary>
    public class PanoramicModeAreaNumber : PanoramicMode
    {
        public PanoramicModeAreaNumber(int areaNumber)
            : base(null)
        {
            AreaNumber = areaNumber;
        }

        public int AreaNumber { get; }
    }

    /// <summary>A camera's lens washer settings, carried with the channel to the device.</summary>
    public class WasherParameters
    {
    }

    /// <summary>What the channel's configuration says of an external device joined to the camera.</summary>
    public class ExternalDeviceInformation
    {
    }
}
