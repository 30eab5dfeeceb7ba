using System;
using Gardalor;
using Gardalor.Analysis;
using PlateRecognition.Common.Settings.LannoNia;
using Gardalor.Archiving;
using System.Collections.Generic;
using Mallenom.Imaging;
using PlateRecognition;
using PlateRecognition.Common;
using Recar2;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Util;

[System.Runtime.InteropServices.GuidAttribute("5E779E1C-6AC9-4561-A004-1F4B11760B31")]
[PluginHasSettings()]
[PluginGUILocalizedName("AutoVPRSPlugin.LannoniaFullPluginName")]
internal class PlateRecognitionAnalyst : CarPlateAnalyst
{
	private readonly AnalystFactory _factory;
	private Recar2.VideoChannel _videoChannel;
	private FrameVideoSource _videoSource;
	private Guid _channelId;
	private LannoNiaChannelSettings _channelSettings;
	
	
	public PlateRecognitionAnalyst()
	{
		_factory = AnalystFactory.Instance;
	}


	
 	public override void Initialize(Guid channelId, Gardalor.Analysis.IPluginAnalystToolSet toolSet, Gardalor.PluginEnvironment environment)
 	{
 		base.Initialize(channelId, toolSet, environment);
		_channelId = channelId;

        // Missing or wrongly typed settings fall back to defaults, so later reads of
        // _channelSettings never see null.
        _channelSettings = environment.pluginSettings.channelSpecificSettings as LannoNiaChannelSettings ?? new LannoNiaChannelSettings();
        var generalSettings = environment.pluginSettings.generalSettings as LannoNiaGeneralSettings ?? new LannoNiaGeneralSettings();

        // An empty country list only logs an error; initialization still goes on.
        if (generalSettings.CheckedCountries.Count == 0)
        {
            PlateRecognitionCommon.Logger.LogError("Автономера Light. ВНИМАНИЕ! Не выбран ни 1 шаблон для распознавания!");
        }
		
		try
		{
			// The channel name passed on is "<name>_<guid>"; when no channel matches, the name
			// part is empty and the string starts with "_".
			_videoChannel = _factory.CreateChannel(_channelSettings,
                generalSettings,

			    string.Format("{0}_{1}", GetChannelName(_channelId, toolSet.ArchiveEventsReader), _channelId),
				_channelId);
			
			// The handler is on the shared factory, so it receives plates from every channel;
			// OnNumberRecognized filters by channel id.
			_factory.NumberRecognized += new EventHandler<Recar2.NumberRecognizedEventArgs>(OnNumberRecognized);
			_videoSource = (FrameVideoSource)_videoChannel.VideoSource;
		}
		catch (Exception e)
		{
			// Called before rethrowing so a failed setup does not leave a half-built analyst
			// behind.
			this.Stop();
			
			string s = "Ошибка при инициализации аналитика.";
			PlateRecognitionCommon.Logger.LogInfoException(e, s);
			
			throw new CarException(s, e);
		}
	}
	
	
	/// <summary>
	/// If the id appears more than once, the last match wins; no match gives an empty string.
	/// </summary>
	private static string GetChannelName(Guid channelId, IArchiveEventsReader reader)
	{
		var channels = GetChannels(reader);

		var channelName = "";

		foreach (var item in channels)
		{
			if (item.Id == channelId)
			{
				channelName = item.Name;
			}
		}

		return channelName;
	}
	
	
	/// <summary>
	/// Channels are gathered from every recognition engine id, because a channel may be registered
	/// under any of them.
	/// </summary>
	private static List<RawChannelInfo> GetChannels(IArchiveEventsReader reader)
	{
		var channels = new List<RawChannelInfo>();
		
		foreach (var genId in PlateRecognitionCommon.RecognitionEnginesIds)
		{
			channels.AddRange(reader.GetChannels(genId));
		}
		
		return channels;
	}
	
	
	/// <summary>
	/// Runs for every channel the factory serves, so events from other channels must be dropped
	/// first.
	/// </summary>
	private void OnNumberRecognized(object sender, Recar2.NumberRecognizedEventArgs e)
	{
		if (e.Channel.Id != _videoChannel.Id)
		{
			return;
		}
		
		var number = e.Number;		
		
		// The engine reports "-" when it has no plate text; such an event is still sent, with
		// empty text and every other field zeroed.
		var isEmpty = number.Text == "-";

		double width = e.Matrix.Width;
		double height = e.Matrix.Height;
		
		// "#" becomes "*" and the text is upper-cased, so "a12#bc" is sent as "A12*BC".
		string plateText = isEmpty ? "" : number.Text.Replace("#", "*").ToUpperInvariant();
		string numberType = isEmpty ? "" : number.NumberType;
		DateTime timeStamp = number.BestFrameTimeStamp;
		
		// Zone edges are turned into fractions of the frame size; on a 1920-wide frame, Left 480
		// gives 0.25.
		double left = isEmpty ? 0 : number.Zone.Left / width;
		double top = isEmpty ? 0 : number.Zone.Top / height;
		double right = isEmpty ? 0 : number.Zone.Right / width;
		double bottom = isEmpty ? 0 : number.Zone.Bottom / height;
		
		double reserved = 0; 
		double reliability = isEmpty ? 0 : number.Reliability; 
		
		int direction = isEmpty ? 0 : GetDirectionCode(e.Number.MovementDirection);
		
		var plateEvent = new PlateRecognizedEvent(plateText, numberType, timeStamp, left, top, right, bottom, reserved, reliability, direction);
		
        _recognizedQueue.Enqueue(plateEvent);
	}
	
	/// <summary>
	/// Возвращает -1 - проезд в запрещенном направлении.
	/// 0 - направление не учитывается или не определено
	/// 1 - проезд в разрешенном направлении
	/// </summary>
	private int GetDirectionCode(MovementDirection movementDirection)
	{
        if (_channelSettings.PluginUseDirection) { 
            if (movementDirection == MovementDirection.Unknown)
            {
                return 0;
            }
            if (movementDirection == MovementDirection.Down && _channelSettings.PluginMotionDirection == VodiMotiondir.VodiK_SOUTH_MDIR)
            {
                return 1;
            }
            if (movementDirection == MovementDirection.Up && _channelSettings.PluginMotionDirection == VodiMotiondir.VodiK_NORTH_MDIR)
            {
                return 1;
            }
            return -1;
        }
        else
        {
            return 0;
        }
	}
	

    /// <summary>
    /// Errors are logged and rethrown, so the host still sees the failure.
    /// </summary>
    public override void ProcessFrame(Gardalor.ImageData frame, MotionMap motionMap, BackgroundImage background)
    {
        try
        {
            this._videoSource.PushImage(frame);
        }
        catch (Exception e)
        {
            PlateRecognitionCommon.Logger.LogException(e, "Автономера Light. Ошибка при обработке кадра.");
            throw;
        }
    }

    /// <summary>
    /// Unsubscribe before releasing the channel so no recognition event arrives for a channel that
    /// has been released.
    /// </summary>
    public override void Stop()
    {
        // Delegate removal compares by target and method, so a new delegate instance here still
        // detaches the handler added at setup.
        _factory.NumberRecognized -= new EventHandler<Recar2.NumberRecognizedEventArgs>(OnNumberRecognized);
        _factory.ReleaseChannel(_channelId);
        base.Stop();
    }


    public override PluginSettings ShowSettings(Guid channelId, ISettingsHost settingsHost, PluginSettings settings)
    {
        return settings;
    }

    public override object GetEngineState()
    {
        return _factory.GetEngineState();
    }

    public override VAPixelFormat GetPixelFormat()
    {
        return VAPixelFormat.VAPixelFormatBGR24;
    }

    /// <summary>
    /// 80 ms per frame is 12.5 frames per second.
    /// </summary>
    public override TimeSpan GetFrameInterval()
    {
        return TimeSpan.FromMilliseconds(80); //12 кадров в секунду
    }
}
