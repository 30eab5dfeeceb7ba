/*
 * Backs the POS terminal overlay. LoadParams must run before any receipt row arrives or
 * IsPosTerminalPanelEnabled is set, because both read the loaded parameters. Each received row
 * becomes a styled ReceiptRenderInfo that stays in ReceiptRows for ShowLineDelay seconds, and
 * NeedDisplayReceipts stays true while any row is present. The settings command edits the current
 * parameters and, on confirmation, merges them back and recomputes colour, size, opacity,
 * alignment and height. A second command opens the receipt journal window.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using GUISDK.Controls;
using GUISDK.Helpers;
using PosTerminalPlugin.EventsReceiving.Events;
using PosTerminalPlugin.Visualization.VisualizerParams;


internal sealed class PosTerminalViewModel : BaseViewModel, IDisposable
{
    private readonly IPluginClientToolSet _clientToolSet;
    /// <summary>
    /// This is null until LoadParams runs, and the IsPosTerminalPanelEnabled setter and
    /// OnReceiptRowReceived dereference it.
    /// </summary>
    private PosTerminalVisualizerParams _posTerminalVisualizerParams;
    private readonly ICommand _showSettingsCommand;
    private readonly ICommand _openReceiptJournalCommand;

    public PosTerminalViewModel(IPluginClientToolSet clientToolSet)
    {
        _clientToolSet = clientToolSet;
        ReceiptRows = new ObservableCollection<ReceiptRenderInfo>();
        NeedDisplayReceipts = false;
        _showSettingsCommand = new RelayCommand(OpenSettings);
        _openReceiptJournalCommand = new RelayCommand(OpenReceiptsJournal);
    }

    public ICommand ShowSettingsCommand => _showSettingsCommand;
    public ICommand OpenReceiptJournalCommand => _openReceiptJournalCommand;

    public bool NeedDisplayReceipts
    {
        get => NotifyPropertyGet(() => NeedDisplayReceipts);
        set => NotifyPropertySet(() => NeedDisplayReceipts, value);
    }

    public ObservableCollection<ReceiptRenderInfo> ReceiptRows
    {
        get => NotifyPropertyGet(() => ReceiptRows);
        set => NotifyPropertySet(() => ReceiptRows, value);
    }

    public int TextSize
    {
        get => NotifyPropertyGet(() => TextSize);
        set => NotifyPropertySet(() => TextSize, value);
    }

    public SolidColorBrush ColorBrush
    {
        get => NotifyPropertyGet(() => ColorBrush);
        set => NotifyPropertySet(() => ColorBrush, value);
    }

    public VerticalAlignment VerticalAlignment
    {
        get => NotifyPropertyGet(() => VerticalAlignment);
        set => NotifyPropertySet(() => VerticalAlignment, value);
    }

    public HorizontalAlignment HorizontalAlignment
    {
        get => NotifyPropertyGet(() => HorizontalAlignment);
        set => NotifyPropertySet(() => HorizontalAlignment, value);
    }

    public double MaxHeight
    {
        get => NotifyPropertyGet(() => MaxHeight);
        set => NotifyPropertySet(() => MaxHeight, value);
    }

    public bool CanDisplayReceipt
    {
        get => NotifyPropertyGet(() => CanDisplayReceipt);
        set => NotifyPropertySet(() => CanDisplayReceipt, value);
    }

    public bool IsPosTerminalPanelEnabled
    {
        get => NotifyPropertyGet(() => IsPosTerminalPanelEnabled);
        set
        {
            // The flag is written into the parameters object before notifying, so it is kept with
            // the other visualizer settings.
            _posTerminalVisualizerParams.IsVisualizerEnabled = value;
            NotifyPropertySet(() => IsPosTerminalPanelEnabled, value);
        }
    }

    public double PanelOpacity
    {
        get => NotifyPropertyGet(() => PanelOpacity);
        set => NotifyPropertySet(() => PanelOpacity, value);
    }

    public void LoadParams(PluginVisualizerParams paramsRef)
    {
        try
        {
            // Any failure, such as ParamsRef holding another type, falls back to defaults. Unlike
            // the null case in GetVisualizerParams, these defaults are not stored back into
            // paramsRef.
            _posTerminalVisualizerParams = GetVisualizerParams(paramsRef);
        }
        catch (Exception)
        {
            _posTerminalVisualizerParams = PosTerminalVisualizerParams.GetDefaultParams();
        }
        ApplyPosTerminalVisualizerParams();
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Rows are added only while CanDisplayReceipt is true. Each row captures the brush and size
    /// current at arrival, so later settings changes don't restyle rows already shown. The returned
    /// task completes only after the row has been removed.
    /// </summary>
    public async Task OnReceiptRowReceived(PosTerminalReceiptRowEvent posTerminalReceiptEvent)
    {
        if (CanDisplayReceipt)
        {
            var receiptRow = new ReceiptRenderInfo
            {
                Text = posTerminalReceiptEvent.ReceiptRow,
                ColorBrush = ColorBrush,
                TextSize = TextSize
            };
            ReceiptRows.Add(receiptRow);
            NeedDisplayReceipts = true;

            await RemoveReceiptRow(receiptRow, _posTerminalVisualizerParams.ShowLineDelay);
        }
    }

    private static PosTerminalVisualizerParams GetVisualizerParams(PluginVisualizerParams paramsRef)
    {
        // A null reference is filled with defaults in place, so from then on the host's params
        // object and this view model hold the same instance.
        if (paramsRef.ParamsRef == null)
        {
            paramsRef.ParamsRef = PosTerminalVisualizerParams.GetDefaultParams();
        }

        return (PosTerminalVisualizerParams)paramsRef.ParamsRef;
    }

    private void OpenSettings(object o)
    {
        // The editor receives the live parameters object, not a copy. When the dialog is
        // confirmed, the editor's VisualizerParams are merged back through UpdateParams.
        var visualizerSettings = new PosTerminalVisualizerParamsEditor(GetVisualizerParams());
        var window = new McStyledWindow
        {
            Content = visualizerSettings,
            SizeToContent = SizeToContent.WidthAndHeight,
            Title = Localization.Strings.Plugins.Integration.PosTerminal.Visualization.Settings,
            Owner = AncestorHelper.FindActiveWindow(),
            ResizeMode = ResizeMode.NoResize
        };

        var dialogResult = window.ShowDialog();
        // ShowDialog returns a bool?, and both null and false leave the parameters unchanged.
        if (dialogResult != true)
        {
            return;
        }

        var posTerminalVisualizerParams = visualizerSettings.VisualizerParams;
        _posTerminalVisualizerParams.UpdateParams(posTerminalVisualizerParams);
        ApplyPosTerminalVisualizerParams();
    }

    private PosTerminalVisualizerParams GetVisualizerParams()
    {
        return _posTerminalVisualizerParams;
    }

    private void ApplyPosTerminalVisualizerParams()
    {
        IsPosTerminalPanelEnabled = _posTerminalVisualizerParams.IsVisualizerEnabled;
        ColorBrush = new SolidColorBrush(ColorConverter.ToColor(_posTerminalVisualizerParams.TextColorCode));
        TextSize = _posTerminalVisualizerParams.TextSize;
        PanelOpacity = _posTerminalVisualizerParams.PanelOpacity;
        ApplyDisplayedPosition();
    }

    private async Task RemoveReceiptRow(ReceiptRenderInfo receiptRow, int removeDelaySecond)
    {
        // For example, a ShowLineDelay of 5 gives a 5000 ms wait. Each row runs its own timer, and
        // the panel hides only once the last row is gone.
        var delay = TimeSpan.FromSeconds(removeDelaySecond);
        await Task.Delay((int)delay.TotalMilliseconds);
        ReceiptRows.Remove(receiptRow);
        if (ReceiptRows.Count == 0)
        {
            NeedDisplayReceipts = false;
        }
    }

    private void ApplyDisplayedPosition()
    {
        // Position is matched by its lower-cased text, so any value without "top" aligns to the
        // bottom and any value without "left" aligns to the right.
        string axesPosition = _posTerminalVisualizerParams.Position.ToString().ToLower();
        VerticalAlignment = axesPosition.Contains("top") ? VerticalAlignment.Top : VerticalAlignment.Bottom;
        HorizontalAlignment = axesPosition.Contains("left") ? HorizontalAlignment.Left : HorizontalAlignment.Right;
        // Each line gets 4 units beyond the text size. For example, TextSize 16 with LinesCount 5
        // gives MaxHeight (16+4)*5 = 100.
        int lineHeight = _posTerminalVisualizerParams.TextSize + 4;
        MaxHeight = lineHeight * _posTerminalVisualizerParams.LinesCount;
    }

    private void OpenReceiptsJournal(object o)
    {
        ReceiptJournalWindow.ShowReceiptJournal(_clientToolSet);
    }
}
