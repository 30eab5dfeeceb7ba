/*
 * Draws heat map images sent for a camera channel as a half-transparent overlay. A context menu
 * turns the overlay on or off and picks one of three color schemes and one of three scales.
 * HeatMapVisualizerParams holds these three choices and is kept in the visualizer set's ParamsRef,
 * so the visualizer edits the same object the host keeps. Initialize links the params, builds the
 * menu from them, then sends all three settings to the channel. Each menu handler then updates the
 * params and check marks and sends one command, and ProcessEvent renders each incoming JPEG frame
 * while showing is on.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.IO;
using System.Drawing;
using System.Windows;
using System.Runtime.Serialization;

using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Localization;


using HeatMaps.Client;
using HeatMaps.Common;
using GUISDK.Helpers;
using GUISDK.Themes;

namespace HeatMaps.Client
{
	/// <summary>
	/// Per-visualizer choices. All fields are OptionalField, so streams that lack some of them
	/// still load. The private constructor makes Create the only way to build one outside
	/// deserialization.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	class HeatMapVisualizerParams
	{
		/// <summary>
		/// Older storage for the show flag, read only by OnDeserializedMethod to carry its value
		/// into _isShowHeatMap.
		/// </summary>
		[OptionalField]
		[Obsolete]
		public ParameterWithChangeHandler<bool> ShowHeatMap;

		[OptionalField]
		bool _isShowHeatMap = false;
		[OptionalField]
		Scale _scaleType = Scale.Lin;
		[OptionalField]
		ImageColorScheme _colorScheme = ImageColorScheme.BlueRed;

		public bool IsShowHeatMap { get { return _isShowHeatMap; } set { _isShowHeatMap = value; } }
		public Scale ScaleType { get { return _scaleType; } set { _scaleType = value; } }
		public ImageColorScheme ColorScheme { get { return _colorScheme; } set { _colorScheme = value; } }

		public static HeatMapVisualizerParams Create() { return new HeatMapVisualizerParams(); }

		HeatMapVisualizerParams()
		{
		}

		/// <summary>
		/// Runs after loading: when the old ShowHeatMap field came in non-null, its value moves
		/// into _isShowHeatMap and the field is cleared, so from then on the flag lives in one
		/// place.
		/// </summary>
		[OnDeserialized]
		void OnDeserializedMethod(StreamingContext context)
		{
			if (ShowHeatMap != null)
			{
				_isShowHeatMap = ShowHeatMap.GetValue();
				ShowHeatMap = null;
			}
		}
	}
}

class HeatMapVisualizer : PluginVisualiser
{
	/// <summary>
	/// After Initialize this is the same object as set.VisualizeParams.ParamsRef, so changes made
	/// through it reach the host's stored params.
	/// </summary>
	HeatMapVisualizerParams _visualizerParams;

    MenuAction _showHeatMapMenuAction;

    /// <summary>
    /// The three color scheme items, like the three scale items below, act as a radio group: each
    /// handler checks its own item and unchecks the other two by hand.
    /// </summary>
    MenuAction _changeShowRnbColorSchemeMenuAction;
    MenuAction _changeShowBlueRedColorSchemeMenuAction;
    MenuAction _changeShowVioletYellowColorSchemeMenuAction;

    MenuAction _setLinScaleMenuAction;
    MenuAction _setLogScaleMenuAction;
    MenuAction _setExpScaleMenuAction;

    /// <summary>
    /// Both are set in Initialize and used by every Send method, so no command can be sent before
    /// Initialize.
    /// </summary>
    IPluginClientToolSet _clientToolSet;
    Guid _channelId;

    /// <summary>
    /// A single visual holds the current overlay; each RenderOpen on it replaces whatever was drawn
    /// before.
    /// </summary>
    readonly DrawingVisual _drawingVisual = new DrawingVisual();

    public override DrawingVisual  GetVisual() { return _drawingVisual; }

	public HeatMapVisualizer(Guid id) : base(id)
	{

	}

	/// <summary>
	/// Turns showing on by setting the check mark, then reuses the click handler so the params and
	/// the channel follow it. _showHeatMapMenuAction is created in InitContextMenu, so this must
	/// run after Initialize.
	/// </summary>
	protected override void ApplyDefaultState()
	{
		_showHeatMapMenuAction.IsChecked = true;
		ShowMenuButton_OnClick(null);
	}

	public override void Initialize(Guid id, IPluginClientToolSet toolSet, IPluginVisualizerSet set)
	{
		_clientToolSet = toolSet;
		_channelId = id;

		base.Initialize(id, toolSet, set);

		DrawPanel.AddVisual(_drawingVisual);

		// ParamsRef is created on first use; the cast expects any existing ParamsRef to be a
		// HeatMapVisualizerParams.
		PluginVisualizerParams ov = set.VisualizeParams;
		if (ov.ParamsRef == null) { ov.ParamsRef = HeatMapVisualizerParams.Create(); }
		_visualizerParams = (HeatMapVisualizerParams)ov.ParamsRef; // for serialize


        // This must come after _visualizerParams is assigned, because every menu item reads its
        // starting IsChecked from it.
        InitContextMenu();

		// Pushes the stored choices to the channel so it starts in the same state the menu shows.
		SendChangeColorSchemeCommand(_visualizerParams.ColorScheme);
		SendChangeScaleCommand(_visualizerParams.ScaleType);
		SendChangeShowCommand(_visualizerParams.IsShowHeatMap);
	}




    void InitContextMenu()
	{
		// Parent entry that groups all heat map items under one header; it has no command of its
		// own.
		MenuAction label = new MenuAction(3, int.MaxValue - 1, null)
		{
			Header = Strings.Plugins.HeatMaps.HeatMapOnScreenMessage,
			IsPlugin = true
		};

		// The check mark starts from the stored flag; clicking runs ShowMenuButton_OnClick, which
		// reads it back.
		_showHeatMapMenuAction = new MenuAction(3, int.MaxValue - 1, null)
		{
			IsImage = true,
			PathImage = PathIconDictionary.GetTemplateByName("HeatMap24Px"),
			IsCheckable = true,
			IsPlugin = true,
			Header = Strings.Plugins.HeatMaps.ShowHeatMapMenuItem,
			IsChecked = _visualizerParams.IsShowHeatMap,
			Command = new RelayCommand(ShowMenuButton_OnClick)
		};

		// Each scheme item is checked only if ColorScheme equals its value, so at most one of the
		// three starts checked.
		_changeShowRnbColorSchemeMenuAction = new MenuAction(3, int.MaxValue - 1, null)
		{
			IsImage = true,
			PathImage = PathIconDictionary.GetTemplateByName("HeatMap24Px"),
			IsCheckable = true,
			IsPlugin = true,
			Header = Strings.Plugins.HeatMaps.ColorScheme + ": " + Strings.Plugins.HeatMaps.BlueGreenYellowRedColorType,
			IsChecked = _visualizerParams.ColorScheme == ImageColorScheme.BlueGreenYellowRed,
			Command = new RelayCommand(OnChangeShowRGBColorSchemeClick)
		};

		_changeShowBlueRedColorSchemeMenuAction = new MenuAction(3, int.MaxValue - 1, null)
		{
			IsImage = true,
			PathImage = PathIconDictionary.GetTemplateByName("HeatMap24Px"),
			IsCheckable = true,
			IsPlugin = true,
			Header = Strings.Plugins.HeatMaps.ColorScheme + ": " + Strings.Plugins.HeatMaps.BlueRedColorType,
			IsChecked = _visualizerParams.ColorScheme == ImageColorScheme.BlueRed,
			Command = new RelayCommand(OnChangeShowBlueRedColorSchemeClick)
		};

		_changeShowVioletYellowColorSchemeMenuAction = new MenuAction(3, int.MaxValue - 1, null)
		{
			IsImage = true,
			PathImage = PathIconDictionary.GetTemplateByName("HeatMap24Px"),
			IsCheckable = true,
			IsPlugin = true,
			Header = Strings.Plugins.HeatMaps.ColorScheme + ": " + Strings.Plugins.HeatMaps.VioletYellowColorType,
			IsChecked = _visualizerParams.ColorScheme == ImageColorScheme.VioletYellow,
			Command = new RelayCommand(OnChangeShowVioletYellowColorSchemeClick)
		};

		// Scale items start checked the same way, from the single stored ScaleType.
		_setLinScaleMenuAction = new MenuAction(3, int.MaxValue - 1, null)
		{
			IsImage = true,
			PathImage = PathIconDictionary.GetTemplateByName("HeatMap24Px"),
			IsCheckable = true,
			IsPlugin = true,
			Header = Strings.Plugins.HeatMaps.ScLin,
			IsChecked = _visualizerParams.ScaleType == Scale.Lin,
			Command = new RelayCommand(OnLinScale)
		};

		_setLogScaleMenuAction = new MenuAction(3, int.MaxValue - 1, null)
		{
			IsImage = true,
			PathImage = PathIconDictionary.GetTemplateByName("HeatMap24Px"),
			IsCheckable = true,
			IsPlugin = true,
			Header = Strings.Plugins.HeatMaps.ScLog,
			IsChecked = _visualizerParams.ScaleType == Scale.Log,
			Command = new RelayCommand(OnLogScale)
		};

		_setExpScaleMenuAction = new MenuAction(3, int.MaxValue - 1, null)
		{
			IsImage = true,
			PathImage = PathIconDictionary.GetTemplateByName("HeatMap24Px"),
			IsCheckable = true,
			IsPlugin = true,
			Header = Strings.Plugins.HeatMaps.ScExp,
			IsChecked = _visualizerParams.ScaleType == Scale.Exp,
			Command = new RelayCommand(OnExpScale)
		};


		// Menu order: the show toggle, a separator, the three color schemes, a separator, then the
		// three scales.
		label.Items.Add(_showHeatMapMenuAction);
		label.Items.Add(new Separator());
		label.Items.Add(_changeShowRnbColorSchemeMenuAction);
		label.Items.Add(_changeShowBlueRedColorSchemeMenuAction);
		label.Items.Add(_changeShowVioletYellowColorSchemeMenuAction);
		label.Items.Add(new Separator());
		label.Items.Add(_setLinScaleMenuAction);
		label.Items.Add(_setLogScaleMenuAction);
		label.Items.Add(_setExpScaleMenuAction);

		RegisterPluginMenuAction(label);
	}

	// выбрать показ хитмап
	void ShowMenuButton_OnClick(object d)
	{
		// The flag comes from the item's IsChecked, so the stored value, the channel and the check
		// mark all agree after the click.
		_visualizerParams.IsShowHeatMap = _showHeatMapMenuAction.IsChecked;

		// Hiding clears the overlay locally and tells the server to stop sending frames.
		if (!_visualizerParams.IsShowHeatMap)
		{
			Clear();
			SendChangeShowCommand(false);
			return;
		}
        // Only the true case reaches here; the channel is told to show again, and the next frame
        // from ProcessEvent redraws the overlay.
        SendChangeShowCommand(_visualizerParams.IsShowHeatMap);
	}


	// поменять тему на RGB
	void OnChangeShowRGBColorSchemeClick(object d)
	{
		_visualizerParams.ColorScheme = ImageColorScheme.BlueGreenYellowRed;

		// Choosing the scheme that is already current still leaves its item checked, because the
		// handler sets it to true whatever the click did.
		_changeShowRnbColorSchemeMenuAction.IsChecked = true;
		_changeShowBlueRedColorSchemeMenuAction.IsChecked = false;
		_changeShowVioletYellowColorSchemeMenuAction.IsChecked = false;

		SendChangeColorSchemeCommand(ImageColorScheme.BlueGreenYellowRed);
	}

	#region Выбор цветовой схемы для визуализатора

	// поменять тему на сине-красную
	void OnChangeShowBlueRedColorSchemeClick(object d)
	{
		_visualizerParams.ColorScheme = ImageColorScheme.BlueRed;

		_changeShowBlueRedColorSchemeMenuAction.IsChecked = true;
		_changeShowRnbColorSchemeMenuAction.IsChecked = false;
		_changeShowVioletYellowColorSchemeMenuAction.IsChecked = false;

		SendChangeColorSchemeCommand(ImageColorScheme.BlueRed);
	}

	// поменять тему на фиолетово-жёлтую
	void OnChangeShowVioletYellowColorSchemeClick(object d)
	{
		_visualizerParams.ColorScheme = ImageColorScheme.VioletYellow;

		_changeShowVioletYellowColorSchemeMenuAction.IsChecked = true;
		_changeShowBlueRedColorSchemeMenuAction.IsChecked = false;
		_changeShowRnbColorSchemeMenuAction.IsChecked = false;

		SendChangeColorSchemeCommand(ImageColorScheme.VioletYellow);
	}

	#endregion

	#region Выбор масштаба 

	/// <summary>
	/// Scale handlers follow the same steps as the scheme handlers: store the choice, fix the three
	/// check marks, then send the command.
	/// </summary>
	void OnLinScale(object d)
	{
		_visualizerParams.ScaleType = Scale.Lin;

		_setLinScaleMenuAction.IsChecked = true;
		_setLogScaleMenuAction.IsChecked = false;
		_setExpScaleMenuAction.IsChecked = false;

		SendChangeScaleCommand(Scale.Lin);

	}

	void OnLogScale(object d)
	{
		_visualizerParams.ScaleType = Scale.Log;

		_setLogScaleMenuAction.IsChecked = true;
		_setLinScaleMenuAction.IsChecked = false;
		_setExpScaleMenuAction.IsChecked = false;

		SendChangeScaleCommand(Scale.Log);

	}

	void OnExpScale(object d)
	{
		_visualizerParams.ScaleType = Scale.Exp;

		_setExpScaleMenuAction.IsChecked = true;
		_setLinScaleMenuAction.IsChecked = false;
		_setLogScaleMenuAction.IsChecked = false;

		SendChangeScaleCommand(Scale.Exp);
	}

	#endregion

    /// <summary>
    /// Each Send method wraps one value in its own command type and sends it only to this
    /// visualizer's channel, addressed with the fixed GUID the plugin registers the visualizer
    /// under.
    /// </summary>
    void SendChangeColorSchemeCommand(ImageColorScheme colorScheme)
    {
		HeatMapChangeColorSchemeCommand command = new HeatMapChangeColorSchemeCommand(colorScheme);
		_clientToolSet.SendChannelsCommand(Guid.Parse("EDF48EE0-78B0-45C0-93A0-98E739996124"), new System.Collections.Generic.List<Guid>() { _channelId }, command);
    }

    void SendChangeShowCommand(bool isShow)
    {
		HeatMapChangeShowCommand command = new HeatMapChangeShowCommand(isShow);
		_clientToolSet.SendChannelsCommand(Guid.Parse("EDF48EE0-78B0-45C0-93A0-98E739996124"), new System.Collections.Generic.List<Guid>() { _channelId }, command);
	}

    void SendChangeScaleCommand(Scale scale)
    {
		HeatMapChangeScaleCommand command = new HeatMapChangeScaleCommand(scale);
		_clientToolSet.SendChannelsCommand(Guid.Parse("EDF48EE0-78B0-45C0-93A0-98E739996124"), new System.Collections.Generic.List<Guid>() { _channelId }, command);
	}


	public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        if (chEv is HeatMapShowOnScreenEvent)
        {
            // Frames that arrive while showing is off are dropped, so a cleared overlay stays
            // empty until showing is turned back on.
            if (_visualizerParams.IsShowHeatMap)
            {
                HeatMapShowOnScreenEvent ev = (HeatMapShowOnScreenEvent)chEv;

                // The JPEG bytes are decoded through a MemoryStream into a Bitmap, and RenderOpen
                // makes this frame replace the previous one in _drawingVisual.
                using (MemoryStream stream = new MemoryStream(ev.JpgImage))
                using (Bitmap bitmap = new Bitmap(stream))
                using (DrawingContext dc = _drawingVisual.RenderOpen())
                {
                    try
                    {
                        Draw(bitmap, dc);
                    }
                    finally
                    {
                        dc.Close();
                    }
                }
            }
        }
    }


    /// <summary>
    /// Stretches the image over the whole panel at half opacity without keeping its aspect ratio;
    /// for example, a 640x480 frame on an 800x450 panel fills Rect(0,0,800,450).
    /// </summary>
    void Draw(Bitmap image, DrawingContext context)
    {
        context.PushOpacity(0.5);
        Rect rect = new Rect(0,0, DrawPanel.PanelWidth, DrawPanel.PanelHeight);

		if (image == null) { return; }
        // The GDI+ Bitmap is turned into a BitmapSource because DrawingContext.DrawImage takes a
        // WPF image source.
        BitmapSource bs = BitmapImageUtils.BitmapSourceFromBitmap(image);
        context.DrawImage(bs, rect);
        context.PushOpacity(1);
    }

	/// <summary>
	/// Opening and closing a render context with nothing drawn empties the visual and removes the
	/// overlay.
	/// </summary>
	public override void Clear()
	{
        _drawingVisual.RenderOpen().Close();
	}
}
