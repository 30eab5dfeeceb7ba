using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;

namespace Gardalor.Plans
{
    /// <summary>The parameters a field-of-view picture request is made with (each provider's own settings).</summary>
    public interface IGetCameraFieldOfViewPictureParameters
    {
    }

    /// <summary>One channel's picture for a request, handed back through the request's callback.</summary>
    public class GotPictureResult
    {
        public Guid ChannelId { get; set; }

        public Guid ProviderId { get; set; }

        public Guid RequestId { get; set; }

        public Bitmap ResultBitmap { get; set; }
    }

    /// <summary>The editor of a provider's picture parameters: its control and the parameters it edits.</summary>
    public interface ICameraFieldOfViewPictureSettingsEditor
    {
        FrameworkElement SettingsControl { get; }

        IGetCameraFieldOfViewPictureParameters CurrentSettings { get; }
    }

    /// <summary>
    /// A plug-in's source of pictures drawn in the cameras' fields of view on the plans (registered with
    /// IPluginHost.RegisterCameraFieldOfViewPictureProvider).
    /// </summary>
    public interface ICameraFieldOfViewPictureProvider
    {
        Guid ProviderId { get; }

        string Name { get; }

        ICameraFieldOfViewPictureSettingsEditor CreateSettingsEditor();

        void GetPicturesAsync(IGetCameraFieldOfViewPictureParameters getPictureParameters, Action<GotPictureResult> gotBitmapCallback,
            Guid requestId, IEnumerable<IChannelDescription> channelDescriptions);

        void StopGetPictures(Guid requestId);

        bool IsPresentedOnChannel(IChannelDescription channelDescription);
    }
}
