using System;
using System.Threading;
using System.Collections.Generic;

using Basic.Utils.Network;

using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Опрос цифровых входов устройств D-Link.
/// </summary>
public class DigitalInputPoller : CameraStreamBase
{
    /// <summary>
    /// последние известные состояния входов устройства
    /// </summary>
    protected Dictionary<string, string> PreviousStates;

    /// <summary>
    /// буфер для сравнения состояния входов устройства
    /// </summary>
    protected Dictionary<string, string> CurrentStates;

    /// <summary>
    /// Флаг, указывающий на то, что есть возможность чтения данных с веб-страницы
    /// </summary>
    protected bool IsPolling;


    public DigitalInputPoller(ConnectionParameters conParams, SubStreamParameters subParams)
        :
        base(conParams, subParams)
    {
        PreviousStates = new Dictionary<string, string>();
        CurrentStates = new Dictionary<string, string>();
    }


    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        // анализируем camAddress - разбиваем его на адрес и порт
        this.ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        // The port defaults to 80 when the address does not give one.
        this.port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        this.auxiliaryText = "/cgi-bin/dido/getdi.cgi";

        this.auxiliaryLabel = string.Format("http://{0}:{1}{2}",
            ipAddress, port, auxiliaryText);

        // проверяем доступность устройства по данному адресу
        return this.IsPolling = Boolean.Parse(this.GetInitialStateText());
    }


    protected override void ClearSources()
    {
        this.IsPolling = false;

        this.PreviousStates.Clear();
        this.CurrentStates.Clear();
    }


    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        while (IsPolling)
        {
            CurrentStates = CameraHttpClient3.GetKeyValuesInto(
                this.credentials, auxiliaryLabel, CurrentStates);

            foreach (string state in CurrentStates.Keys)
            {
                if (!PreviousStates.ContainsKey(state) || CurrentStates[state] != PreviousStates[state])
                {
                    PreviousStates[state] = CurrentStates[state];
                    // The input number is taken from the last character of the key, so "di1" gives
                    // 1; only single-digit numbers fit this form.
                    base.OnInputSignalLevelChanged(
                        int.Parse(state.Substring(state.Length - 1, 1)),
                        int.Parse(PreviousStates[state]));
                }
            }

            // The buffer is cleared so the next read refills it; polling repeats every 1000 ms
            // until ClearSources clears IsPolling.
            CurrentStates.Clear();
            ThreadHelper.SleepSafely(1000);
        }
    }


    private bool RefreshStates()
    {
        PreviousStates = CameraHttpClient3.GetKeyValues(this.credentials, this.auxiliaryLabel);

        if (PreviousStates.Count <= 0)
        {
            return false;
        }

        return true;
    }


    protected string GetInitialStateText()
    {
        return this.RefreshStates().ToString();
    }


    protected string GetCurrentStateText()
    {
        return this.RefreshStates().ToString();
    }
}
