using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using GUISDK.Controls;
using GUISDK.Helpers;
using PosTerminalPlugin.Settings;

/// <summary>
/// The POS terminal's connection settings in the settings window: address, port, code page, and the test that the
/// terminal accepts a TCP connection there (PosTcpConnection.TryConnectAsync).
/// </summary>
internal class PosConnectionTestViewModel : BaseViewModel
{
    public PosConnectionTestViewModel(PosTerminalChannelSettings settings)
    {
        Address = settings.Address;
        Port = settings.Port;
        CodePages = Encoding.GetEncodings().Select(info => new CodePageInfo(info.CodePage, info.DisplayName)).ToList();
        SelectedCodePage = CodePages.FirstOrDefault(info => info.Code == settings.CodePage) ?? new CodePageInfo(settings.CodePage, settings.CodePage.ToString());
        TestConnectionCommand = new RelayCommand(_ => TestConnection());
    }

    public string Address
    {
        get { return NotifyPropertyGet(() => Address); }
        set { NotifyPropertySet(() => Address, value); }
    }

    public int Port
    {
        get { return NotifyPropertyGet(() => Port); }
        set { NotifyPropertySet(() => Port, value); }
    }

    public List<CodePageInfo> CodePages { get; }

    public CodePageInfo SelectedCodePage
    {
        get { return NotifyPropertyGet(() => SelectedCodePage); }
        set { NotifyPropertySet(() => SelectedCodePage, value); }
    }

    public string ConnectionStatus
    {
        get { return NotifyPropertyGet(() => ConnectionStatus); }
        private set { NotifyPropertySet(() => ConnectionStatus, value); }
    }

    public ICommand TestConnectionCommand { get; }

    private async void TestConnection()
    {
        try
        {
            ConnectionStatus = await PosTcpConnection.TryConnectAsync(Address, Port) ? "OK" : "Failed";
        }
        catch (Exception ex)
        {
            ConnectionStatus = ex.Message;
        }
    }
}
