/*
 * Backs the parameters editor. It copies a params object into change-notifying properties. On save
 * it builds a new params object from those properties, always marked enabled, and raises
 * ParamsSaved; exit raises ExitRequested. The stored opacity is shown as transparency, one minus
 * opacity, and turned back into opacity on save. The text color is edited as a brush and packed
 * back to an ARGB integer on save.
 */
using GUISDK.Controls;
using Gardalor.GUI;
using GUISDK.Helpers;
using PosTerminalPlugin.Visualization.VisualizerParams;
using System;
using System.Windows.Input;
using System.Windows.Media;

internal class PosTerminalVisualizerParamsViewModel : BaseViewModel
{
	public PosTerminalVisualizerParamsViewModel(PosTerminalVisualizerParams visualizerParams)
	{
		TextSize = visualizerParams.TextSize;
		TextColorBrush = new SolidColorBrush(ColorConverter.ToColor(visualizerParams.TextColorCode));
		Position = visualizerParams.Position;
		LinesCount = visualizerParams.LinesCount;
		ShowLineDelay = visualizerParams.ShowLineDelay;
		// A stored opacity of 0.7 shows as a transparency of about 0.3, within floating-point
		// rounding.
		PanelTransparency = GetTransformBackToNormalValue(visualizerParams.PanelOpacity);

		SaveCommand = new RelayCommand(this.SaveButtonClick);
		ExitCommand = new RelayCommand(this.ExitButtonClick);
	}

	public event Action<PosTerminalVisualizerParams> ParamsSaved;

	public event Action ExitRequested;

	public ICommand SaveCommand { get; }

	public ICommand ExitCommand { get; }

	public int TextSize
	{
		get => this.NotifyPropertyGet(() => this.TextSize);
		set => this.NotifyPropertySet(() => this.TextSize, value);
	}

	public SolidColorBrush TextColorBrush
	{
		get => this.NotifyPropertyGet(() => this.TextColorBrush);
		set => this.NotifyPropertySet(() => this.TextColorBrush, value);
	}

	public Position Position
	{
		get => this.NotifyPropertyGet(() => this.Position);
		set => this.NotifyPropertySet(() => this.Position, value);
	}

	public int LinesCount
	{
		get => this.NotifyPropertyGet(() => this.LinesCount);
		set => this.NotifyPropertySet(() => this.LinesCount, value);
	}

	public int ShowLineDelay
	{
		get => this.NotifyPropertyGet(() => this.ShowLineDelay);
		set => this.NotifyPropertySet(() => this.ShowLineDelay, value);
	}
	public double PanelTransparency
	{
		get => this.NotifyPropertyGet(() => this.PanelTransparency);
		set => this.NotifyPropertySet(() => this.PanelTransparency, value);
	}

	/// <summary>
	/// The mapping 1 − x is its own inverse, so one helper serves both loading and saving.
	/// </summary>
	private static double GetTransformBackToNormalValue(double transformedValue)
	{
		return 1 - transformedValue;
	}

	private void ExitButtonClick(object _)
	{
		ExitRequested?.Invoke();
	}

	private void SaveButtonClick(object _)
	{
		// A fresh instance is built instead of editing the one passed in, so the caller's original
		// stays untouched until it takes the result. IsVisualizerEnabled is forced to true on
		// every save.
		var returnValue = new PosTerminalVisualizerParams()
		{
			TextSize = this.TextSize,
			TextColorCode = ColorConverter.ToArgb(this.TextColorBrush.Color),
			Position = this.Position,
			LinesCount = this.LinesCount,
			ShowLineDelay = this.ShowLineDelay,
			PanelOpacity = GetTransformBackToNormalValue(this.PanelTransparency),
			IsVisualizerEnabled = true
		};

		// If no handler is subscribed, the built params are simply dropped.
		ParamsSaved?.Invoke(returnValue);
	}
}
