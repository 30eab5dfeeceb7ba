/*
 * Supplies heat-map thumbnails as camera field-of-view pictures. GetPicturesAsync keeps only
 * channels that carry the heat-map analyst and requires the parameters to be
 * ImageRenderParameters. It fills in missing readers from the host and points the query at the
 * chosen channels. Then, on the calling thread, it hands one copied bitmap per channel to the
 * callback before disposing the image service. The last parameters used are kept and seed the next
 * settings editor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using Gardalor;
using Gardalor.Plans;
using HeatMaps.Logic;

sealed class HeatMapsFieldOfViewPictureProvider : ICameraFieldOfViewPictureProvider
{
    private readonly IPluginClientToolSet _host;
    private Action<GotPictureResult> _gotBitmapCallback;
    private Guid _requestId;
    private List<Guid> _channelIds;
    private ImageRenderParameters _settings;
    private IImageRepository _archiveData;
    private Guid _id = Guid.Parse("4784A804-3076-4021-B1FA-C2965E8C6086");
    /// <summary>
    /// Holds the same value as the plugin id used by the auto unloader. A channel counts only when
    /// this id is among its attached analysts.
    /// </summary>
    private readonly Guid _analystId = new Guid("EDF48EE0-78B0-45C0-93A0-98E739996124");

    public Guid ProviderId
    {
        get { return _id; }
    }

    public string Name
    {
        get { return Localization.Strings.Plugins.HeatMaps.HeatMapOnScreenMessage; }
    }

    public bool IsSupported
    {
        get { return true; }
    }

    public HeatMapsFieldOfViewPictureProvider(IPluginClientToolSet host)
    {
        _host = host;
    }
    public ICameraFieldOfViewPictureSettingsEditor CreateSettingsEditor()
    {
        var settings = _settings;

        if (settings == null)
        {
            // Without earlier parameters, the editor starts with the current local day, from
            // midnight to the next midnight, converted to UTC. Readers and channels are left null
            // for GetPicturesAsync to fill in.
            var today = DateTime.Now.Date;
            var startTime = today.ToUniversalTime();
            var endTime = today.AddDays(1).ToUniversalTime();
            settings = ImageRenderParameters.Create(null, null, null, startTime, endTime);
        }

        return new HeatMapSettingsEditor(settings);
    }

    public void GetPicturesAsync(IGetCameraFieldOfViewPictureParameters getPictureParameters,
        Action<GotPictureResult> gotBitmapCallback,
        Guid requestId,
        IEnumerable<IChannelDescription> channelDescriptions)
    {
        // Each early return ends the request without any callback.
        if (channelDescriptions == null) return;
        var filteredDescriptions = FilterChannelsByAnalyst(channelDescriptions);
        if (filteredDescriptions == null || filteredDescriptions.Count == 0) return;
        _settings = getPictureParameters as ImageRenderParameters;
        if (_settings == null) return;
        // Readers missing from the parameters, as in the default editor settings, are taken from
        // the host.
        if (_settings.ArchiveEventsReader == null)
            _settings.ArchiveEventsReader = _host.ArchiveEventsReader;
        if (_settings.PluginsConfigReader == null)
            _settings.PluginsConfigReader = _host.ConfigReader;
        var channelDescriptionIds = filteredDescriptions.Select(description => description.Id).ToList();
        _settings.Query.ChannelIds = channelDescriptionIds;
        // The filtered list is known to be non-empty at this point, so the first id always exists.
        _settings.Query.ChannelId = channelDescriptionIds[0];
        _settings.Ids = channelDescriptionIds;
        _settings.IsDataChanged = true;
        _gotBitmapCallback = gotBitmapCallback;
        _requestId = requestId;
        _channelIds = channelDescriptionIds;
        _archiveData = new HeatMapImageService(_settings.ArchiveEventsReader, _settings.PluginsConfigReader);
        _archiveData.ApplyOptions(_settings);
        ProcessHeatMapPictures();
        _archiveData.Dispose();
    }

    public void StopGetPictures(Guid requestId)
    {
    }

    public bool IsPresentedOnChannel(IChannelDescription channelDescription)
    {
        if (channelDescription == null)
            return false;

        return channelDescription.AttachedAnalysts.Contains(_analystId);
    }

    private List<IChannelDescription> FilterChannelsByAnalyst(IEnumerable<IChannelDescription> channelDescriptions)
    {
        return channelDescriptions.Where(IsPresentedOnChannel).ToList();
    }

    private void ProcessHeatMapPictures()
    {
        foreach (var channelId in _channelIds)
        {
            var calculatedHeatMap = _archiveData.GetThumbnail(channelId);
            if (calculatedHeatMap != null)
            {
                // Clone gives the callback its own bitmap instead of the service's thumbnail
                // object.
                var tempHeatMap = calculatedHeatMap.Clone(new Rectangle(0, 0, calculatedHeatMap.Width, calculatedHeatMap.Height),
                        calculatedHeatMap.PixelFormat);
                var result = new GotPictureResult
                {
                    ChannelId = channelId,
                    ProviderId = ProviderId,
                    RequestId = _requestId,
                    ResultBitmap = tempHeatMap
                };
                _gotBitmapCallback(result);
            }
        }
    }
}
