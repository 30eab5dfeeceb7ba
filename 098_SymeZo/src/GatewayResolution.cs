using System;
using Gardalor.Config;

namespace Gardalor.Config
{
    /// <summary>One of the picture sizes the gateway transcodes to (GatewaySettings), with its pace.</summary>
    [Serializable]
    [GardalorSerializable]
    public class GatewayResolutionSettings
    {
        public GatewayResolutionSettings(int width, int height)
        {
            Width = width;
            Height = height;
            IsEnabled = true;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>The size is offered (only the low one may be switched off).</summary>
        public bool IsEnabled { get; set; }

        /// <summary>Pictures a second at this size; 0: no limit.</summary>
        public int FpsLimit { get; set; }

        public bool UsePFrames { get; set; }
    }
}

namespace SymeZo
{
    /// <summary>Which of the gateway's sizes a stream is transcoded to: one of the settings', the source's own, or one of its own.</summary>
    public enum ResolutionTypes
    {
        Hight,
        Middle,
        Low,
        RawSource,
        Custom
    }

    /// <summary>The size (and pace) a client's picture stream is transcoded to.</summary>
    public class GatewayResolution
    {
        public GatewayResolution(GatewayResolutionSettings settings)
        {
            Width = settings.Width;
            Height = settings.Height;
            FpsLimit = settings.FpsLimit;
            UsePFrames = settings.UsePFrames;
        }

        public ResolutionTypes Type { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int FpsLimit { get; set; }

        public bool UsePFrames { get; set; }
    }
}
