using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Gardalor.Config;

namespace Gardalor.ClientServer.RawProcessors
{
    /// <summary>
    /// The raw request "cameras": the channels this server runs, each with its device (model and address), as XML.
    /// </summary>
    [XmlRoot("Cameras")]
    public class XmlCameras
    {
        [XmlElement("Camera")]
        public List<XmlCamera> Cameras { get; set; } = new List<XmlCamera>();
    }

    public class XmlCamera
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsDisabled { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceAddress { get; set; }
    }

    /// <summary>The cameras of the running server's configuration that this server runs (none before it has one).</summary>
    public static class XmlCamerasDevicesPreparer
    {
        public static XmlCameras GetCamerasDevices()
        {
            var config = ServerContext.Config;
            var channels = config == null ? Enumerable.Empty<SecChannel>() : config.ChannelsConfig.SecChannels.Where(c => ServerContext.HasServerChannel(c.Id));
            return new XmlCameras
            {
                Cameras = channels.Select(c => new XmlCamera
                {
                    Id = c.Id,
                    Name = c.Name,
                    IsDisabled = c.IsDisabled,
                    DeviceModel = ModelNameCache.GetModelName(c.DevTypeId),
                    DeviceAddress = c.Ip
                }).ToList()
            };
        }
    }
}
