/*
 * Dialog content for editing visualizer parameters. It wraps a params view model and closes its
 * host window with result true when the view model saves and false when it exits. A click on a
 * color button opens a modal color picker. A confirmed pick becomes that button's background, and
 * a cancelled pick leaves the button unchanged.
 */
using Gardalor.Common;
using Gardalor.GUI;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Helpers;
using PosTerminalPlugin.Visualization.VisualizerParams;
using static Localization.Strings.GUI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

internal partial class PosTerminalVisualizerParamsEditor : UserControl
{
	private Window _colorPickerWindow;
	/// <summary>
	/// Remembers which button opened the picker, so the result handler knows whose background to
	/// set.
	/// </summary>
	private Button _sourceButtonCaller;

	public PosTerminalVisualizerParamsEditor(PosTerminalVisualizerParams visualizerParams)
	{
		// Holds the incoming params until a save replaces them with the view model's new instance.
		this.VisualizerParams = visualizerParams;
		var posTerminalVisualizerParamsViewModel = new PosTerminalVisualizerParamsViewModel(visualizerParams);
		posTerminalVisualizerParamsViewModel.ParamsSaved += OnDialogResult;
		posTerminalVisualizerParamsViewModel.ExitRequested += OnDialogCancel;
		this.DataContext = posTerminalVisualizerParamsViewModel;
		InitializeComponent();
	}

	public PosTerminalVisualizerParams VisualizerParams { get; private set; }

	private void OnDialogResult(PosTerminalVisualizerParams posTerminalVisualizerParams)
	{
		// The property is replaced before the window closes, so the code that opened the dialog
		// can read the saved values afterwards.
		VisualizerParams = posTerminalVisualizerParams;
		Window window = (Window)GUISDK.Helpers.AncestorHelper.FindAncestor<McStyledWindow>(this);
		window.DialogResult = true;
		window?.Close();
	}

	private void OnDialogCancel()
	{
		Window window = (Window)GUISDK.Helpers.AncestorHelper.FindAncestor<McStyledWindow>(this);
		window.DialogResult = false;
		window?.Close();
	}

	/// <summary>
	/// The button's background is cast to SolidColorBrush, so any button wired to this handler
	/// needs a solid-color background.
	/// </summary>
	private void ShowPopupColorPicker_OnClick(object sender, RoutedEventArgs e)
	{
		_sourceButtonCaller = (Button)sender;
		var colorPickerDialog = new AdvancedColorPickerDialog
		{
			Margin = new Thickness(15),
			CurrentColor = ((SolidColorBrush)_sourceButtonCaller.Background).Color
		};

		_colorPickerWindow = new McStyledWindow
		{
			AllowsTransparency = true,
			Content = colorPickerDialog,
			ShowInTaskbar = true,
			Title = Localization.Strings.GUI.ColorPicker.MoreColors,
			ResizeMode = ResizeMode.NoResize,
			WindowStartupLocation = WindowStartupLocation.CenterOwner,
			SizeToContent = SizeToContent.WidthAndHeight
		};

		colorPickerDialog.DialogResultEvent += OnPopupResultDialogClosed;
		// ShowDialog blocks until the picker window closes. OnPopupResultDialogClosed closes it
		// when the picker reports a result.
		_colorPickerWindow.ShowDialog();
	}


	private void OnPopupResultDialogClosed(object sender, EventArgs e)
	{
		// The window is closed before the result is examined, so a cancel or an unrecognised
		// argument type still dismisses it.
		_colorPickerWindow.Close();
		AdvancedColorPickerDialogEventArgs eventArgs = e as AdvancedColorPickerDialogEventArgs;
		if (eventArgs is null)
		{
			return;
		}

		if (eventArgs.DialogResult == AdvancedColorPickerDialogResult.Cancel)
		{
			return;
		}

		SolidColorBrush selectedColorBrush = eventArgs.SelectedColor;
		_sourceButtonCaller.Background = selectedColorBrush;
	}
}
