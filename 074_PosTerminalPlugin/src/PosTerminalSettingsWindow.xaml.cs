using System.Windows;
using GUISDK.Helpers;
using PosTerminalPlugin.Settings;

/// <summary>
/// Окно настроек информационного канала "POS-терминал"
/// </summary>
internal partial class PosTerminalSettingsWindow : Window
{
    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="viewModel">Модель представления настроек</param>
    public PosTerminalSettingsWindow(PosTerminalSettingsViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OkClick(object sender, RoutedEventArgs e) => DialogResult = true;
}

/// <summary>
/// Изменяемая модель представления окна настроек информационного канала "POS-терминал"
/// </summary>
internal class PosTerminalSettingsViewModel : BaseViewModel
{
    private readonly ReceiptSettingsViewModel _receiptSettingsVm;
    private readonly PosConnectionTestViewModel _connectionSettingsVm;

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="settings">Настройки</param>
    public PosTerminalSettingsViewModel(PosTerminalChannelSettings settings)
    {
        // Both child view models read from the same settings object; neither keeps it, so later
        // edits here never touch the caller's settings.
        _connectionSettingsVm = new PosConnectionTestViewModel(settings);
        _receiptSettingsVm = new ReceiptSettingsViewModel(settings);
    }

    /// <summary>
    /// Модель представления настроек чеков
    /// </summary>
    public ReceiptSettingsViewModel ReceiptSettingsVm => _receiptSettingsVm;

    /// <summary>
    /// Модель представления настройки подключения
    /// </summary>
    public PosConnectionTestViewModel ConnectionSettingsVm => _connectionSettingsVm;

    /// <summary>
    /// Создать неизменяемые настройки POS-терминала
    /// </summary>
    /// <returns></returns>
    public PosTerminalChannelSettings BuildSettings()
    {
        // Each call builds new lists from the current rows, so the returned settings share no list
        // with the view models and later edits in the window do not reach it.
        var startReceiptSubstrings = ReceiptSettingsVm.StartReceiptSubstringsListVm.GetSubstrings();
        var endReceiptSubstrings = ReceiptSettingsVm.EndReceiptSubstringsListVm.GetSubstrings();

        return new PosTerminalChannelSettings
        {
            Address = ConnectionSettingsVm.Address,
            Port = ConnectionSettingsVm.Port,
            CodePage = ConnectionSettingsVm.SelectedCodePage.Code,
            ReceiptStartingSubstrings = startReceiptSubstrings,
            ReceiptEndingSubstrings = endReceiptSubstrings,
            ReceiptEndingTimeoutSeconds = ReceiptSettingsVm.ReceiptEndingTimeoutSeconds
        };
    }
}
