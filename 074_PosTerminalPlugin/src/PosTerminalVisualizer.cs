/*
 * Hosts the receipt panel in the plugin's canvas and feeds receipt-row events into its view model.
 * Initialize always creates the panel, but in archive mode it returns right after that. The view
 * model, the resize handler, the canvas child and the menu button therefore exist only in live
 * mode. When the canvas is resized, the panel is repositioned and receipt display is switched on
 * or off by the canvas width. The menu button toggles panel visibility and recolors itself to
 * match. Release undoes the subscriptions and disposes the view model.
 */
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Controls;
using GUISDK.Themes;
using PosTerminalPlugin.EventsReceiving.Events;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Media;

internal class PosTerminalVisualizer : PluginVisualiser
{
	/// <summary>
	/// Null in archive mode, which is why Release disposes it with a null-conditional call.
	/// </summary>
	private PosTerminalViewModel _posTerminalPanelViewModel;

	[SuppressMessage("Code Quality", "IDE0052:Uneffective discarding",
	  Justification = "Класс может быть удалён VisualizerSetManager'ом, поэтому на него нужно держать ссылку")]
	private UserControl _posTerminalMainPanel;
	
	private MenuAction _visualisationPanelSwitcher;

	private readonly DrawingVisual _drawingVisual;

	public PosTerminalVisualizer(System.Guid plgCLSID)
		: base(plgCLSID)
	{
	}

	public override DrawingVisual RenderVisual => _drawingVisual;

	public override void Release()
	{
		ControlsContrainer.Children.Clear();
		_posTerminalPanelViewModel?.Dispose();
		ControlsContrainer.SizeChanged -= OnPosTerminalPanelSizeChanged;
		base.Release();
	}

	public override void Initialize(System.Guid layoutId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
	{
		base.Initialize(layoutId, toolSet, visualizerSet);

		_posTerminalMainPanel = new PosTerminalReceiptPanel();

		if (ArchiveMode)
			return;

		_posTerminalPanelViewModel = new PosTerminalViewModel(toolSet);
		PluginVisualizerParams visualizerParams = visualizerSet.VisualizeParams;
		_posTerminalPanelViewModel.LoadParams(visualizerParams);

		_posTerminalMainPanel.DataContext = _posTerminalPanelViewModel;

		ControlsContrainer.SizeChanged += OnPosTerminalPanelSizeChanged;
		ControlsContrainer.Children.Add(_posTerminalMainPanel);

		// The view model must already exist here, because GetSwitchButtonBrush reads its enabled
		// flag to pick the button's first color.
		_visualisationPanelSwitcher = new MenuAction(3, int.MaxValue - 1)
		{
			Header = Localization.Strings.Plugins.Integration.PosTerminal.Visualization.Settings,
			IsPlugin = true,
			IconIndex = -1,
			IsImage = true,
			IsOnlyImage = true,
			PathImage = PathIconDictionary.GetTemplateByName("PosVisualizer28Px"),
			Command = new RelayCommand(SwitchPanelVisualisation),
			PathBrush = GetSwitchButtonBrush()
		};

		RegisterPluginMenuAction(_visualisationPanelSwitcher);
	}

	public override async void ProcessEvent(System.Guid channelId, RawEvent chEv, bool isAlarm)
	{
		try
		{
			if (chEv is PosTerminalReceiptRowEvent receiptEvent)
			{
				// Only receipt-row events reach the view model, and other event types are ignored.
				// Because the method is async void, a failure in the awaited call is caught and
				// logged here at Info level instead of escaping.
				await _posTerminalPanelViewModel.OnReceiptRowReceived(receiptEvent);
			}
		}
		catch (System.Exception exception)
		{
			PosTerminalLogger.LogInfoException(exception, "Error while process receipt event");
		}
	}

	public void Unload()
	{
	}

	private void OnPosTerminalPanelSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
	{
		Panel change = (Panel)sender;
		if (change is null)
			return;

		UpdatePosTerminalMainPanelSizeAndPosition();
		// Receipts are shown only while the canvas is wider than 370. A width of 370 hides them
		// and 371 shows them.
		_posTerminalPanelViewModel.CanDisplayReceipt = change.ActualWidth > 370;
	}

	/// <summary>
	/// Places the panel 30 below the canvas top and makes it the canvas width and 70 shorter than
	/// the canvas. A 500×400 canvas gives a 500×330 panel.
	/// </summary>
	private void UpdatePosTerminalMainPanelSizeAndPosition()
	{
		double controlsWidth = ControlsContrainer.ActualWidth;
		double controlsHeight = ControlsContrainer.ActualHeight;

		Canvas.SetLeft(_posTerminalMainPanel, 0);
		Canvas.SetTop(_posTerminalMainPanel, 30);
		Canvas.SetRight(_posTerminalMainPanel, controlsWidth);
		Canvas.SetBottom(_posTerminalMainPanel, controlsHeight - 40);

		double width = controlsWidth;
		double height = controlsHeight - 40 - 30;
		// default(double) is 0, so negative sizes clamp to zero. A canvas 60 high gives height 0
		// instead of -10.
		_posTerminalMainPanel.Width = width >= default(double) ? width : default(double);
		_posTerminalMainPanel.Height = height >= default(double) ? height : default(double);
	}

	private void SwitchPanelVisualisation(object _)
	{
		// The flag must flip before the brush is recomputed, or the button color would show the
		// old state.
		bool switchedState = !_posTerminalPanelViewModel.IsPosTerminalPanelEnabled;
		_posTerminalPanelViewModel.IsPosTerminalPanelEnabled = switchedState;

		_visualisationPanelSwitcher.PathBrush = GetSwitchButtonBrush();
	}

	private SolidColorBrush GetSwitchButtonBrush()
	{
		// The light brush marks a disabled panel and the blue brush an enabled one.
		if (_posTerminalPanelViewModel.IsPosTerminalPanelEnabled is false)
		{
			return StyleDictionary.LightBrush;
		}

		return StyleDictionary.BlueBrush;
	}
}
