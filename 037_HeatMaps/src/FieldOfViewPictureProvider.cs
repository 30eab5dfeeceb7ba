/*
 * Supplies heat-map pictures for camera fields of view. GetPicturesAsync keeps only channels whose
 * attached analysts include the heat-map analytics Guid and takes the request as a
 * PicturesProcessor, filling in missing readers from the plugin tool set. It then loads settings
 * for those channels, renders each one with a PictureLoader and hands each bitmap to the caller's
 * callback before disposing the loader. The last processor is kept in a field so
 * CreateSettingsEditor can start from it.
 */
using HeatMaps.Common;
using HeatMaps.GUI;
using HeatMaps.Logic;
using Gardalor;
using Gardalor.Plans;
using System;
using System.Collections.Generic;
using System.Linq;

class HeatMapPictureProvider : ICameraFieldOfViewPictureProvider
{
    private readonly IPluginClientToolSet _pluginClientToolSet;
    
    private readonly Guid _id = Guid.Parse("4784A804-3076-4021-B1FA-C2965E8C6086");
    public Guid ProviderId => _id;

    public string Name => Localization.Strings.Plugins.HeatMaps.HeatMapOnScreenMessage;

    public bool AllowsMultipleRequests => true;

    /// <summary>
    /// Same value as the Guid attribute on HeatMapAnalystClient, so a channel counts as showing
    /// heat maps when that analyst is attached to it.
    /// </summary>
    private readonly Guid heatMapAnalyticsGuid = new Guid("EDF48EE0-78B0-45C0-93A0-98E739996124");

    private Action<GotPictureResult> _onBitmapReadyCallback;
    private Guid _heatMapsRequestId;
    private List<Guid> _channelsIdInProcess;

    private PicturesProcessor _pictureProcessor;
    private ChannelSelection _hmController;

    public HeatMapPictureProvider(IPluginClientToolSet pluginService)
    {
        _pluginClientToolSet = pluginService;
    }

    public ICameraFieldOfViewPictureSettingsEditor CreateSettingsEditor()
    {
        // Before any usable request has arrived, the editor starts from a new processor with no
        // readers that spans the current local day: local midnight to the next local midnight,
        // both converted to UTC.
        var settings = _pictureProcessor;
        if (settings == null)
        {
            var today = DateTime.Now.Date;
            var today0Utc = today.ToUniversalTime();
            var endOfDayUtc = today.AddDays(1).ToUniversalTime();
            settings = PicturesProcessor.Create(null, null, null, today0Utc, endOfDayUtc);
        }

        return new HeatMapSettingsEditor(settings);
    }

    public void GetPicturesAsync(PictureRequest getPictureParameters, Action<GotPictureResult> gotBitmapCallback, Guid requestId, IEnumerable<IChannelDescription> channelDescriptions)
    {
        if (channelDescriptions == null)
            return;
        var heatMapChannelDescriptions = GetPresentedChannelsDescriptions(channelDescriptions);
        if (heatMapChannelDescriptions == null || heatMapChannelDescriptions.Count == 0)
            return;

        // A request of another type sets the stored processor to null, so a later
        // CreateSettingsEditor falls back to the default day range.
        _pictureProcessor = getPictureParameters as PicturesProcessor;

        if (_pictureProcessor == null)
            return;

        if (_pictureProcessor.ArchiveEventsReader == null)
            _pictureProcessor.SetArchiveEventsReader(_pluginClientToolSet.ArchiveEventsReader);

        if (_pictureProcessor.ConfigReader == null)
            _pictureProcessor.SetConfigReader(_pluginClientToolSet.ConfigReader);

        var channelsId = heatMapChannelDescriptions.Select(description => description.Id).ToList();
        _pictureProcessor.GUIControllerStore.SelectedChannels = channelsId;
        // The list is non-empty here because of the Count check above, so the first channel
        // becomes the active one.
        _pictureProcessor.GUIControllerStore.ActiveChannelId = channelsId[0];
        _pictureProcessor.LoadSettings(channelsId);

        _pictureProcessor.PrepareCaches(true);            

        // These fields carry the request's state into FillOutResults, so they must be set before
        // it runs; each call overwrites them.
        _onBitmapReadyCallback = gotBitmapCallback;
        _heatMapsRequestId = requestId;
        _channelsIdInProcess = channelsId;

        _hmController = new PictureLoader(_pictureProcessor.ArchiveEventsReader, _pictureProcessor.ConfigReader, null);
        _hmController.SetSettings(_pictureProcessor);
        // FillOutResults runs to completion here, so every callback fires before this method
        // returns.
        FillOutResults();

        ((IDisposable)_hmController).Dispose();
    }

    public bool IsPresentedOnChannel(IChannelDescription channelDescription)
    {
        if (channelDescription == null)
            return false;

        return channelDescription.AttachedAnalysts.Contains(heatMapAnalyticsGuid);
    }

    public void StopGetPictures(Guid requestId)
    {
    }

    private List<IChannelDescription> GetPresentedChannelsDescriptions(IEnumerable<IChannelDescription> channelDescriptions)
    {
        return channelDescriptions.Where(IsPresentedOnChannel).ToList();
    }

    private void FillOutResults()
    {
        foreach (var channelId in _channelsIdInProcess)
        {
            var resultBitmap = _hmController.ProcessResultBitmapById(channelId);

            // Channels for which the loader returns no bitmap get no callback.
            if (resultBitmap != null)
            {
                // A new Bitmap copied from the loader's result is handed out, because the loader
                // is disposed right after all channels are processed.
                var clonedResultBitmap = resultBitmap.Clone(new System.Drawing.Rectangle(0, 0, resultBitmap.Width, resultBitmap.Height), resultBitmap.PixelFormat);

                GotPictureResult result = new GotPictureResult()
                {
                    ChannelId = channelId,
                    ProviderId = this.ProviderId,
                    RequestId = _heatMapsRequestId,
                    ResultBitmap = clonedResultBitmap
                };

                _onBitmapReadyCallback(result);
            }
        }
    }
}

public class HeatMapSettingsEditor : ICameraFieldOfViewPictureSettingsEditor
{
    private readonly HeatMapsFieldOfViewViewModel _heatMapsFieldOfViewViewModel;

    public HeatMapSettingsEditor(PicturesProcessor pictureProcessor)
    {
        _heatMapsFieldOfViewViewModel = new HeatMapsFieldOfViewViewModel(pictureProcessor);
    }

    public System.Windows.FrameworkElement SettingsControl => new PeriodSettingsWindow(_heatMapsFieldOfViewViewModel);

    public PictureRequest CurrentSettings => _heatMapsFieldOfViewViewModel.Settings;
}
