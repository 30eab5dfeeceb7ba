using System;

using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Класс для доступа к выходам камер D-Link
/// </summary>
public class DigitalOutputDevice : DigitalOutputsControllerBase
{
    private string[] outputNames;

    public DigitalOutputDevice(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override void Reinitialization()
    {
        // do0=0 is sent before the names are read, so output 0 is switched off whenever detection
        // runs.
        HttpDeviceHelper.GetTextWithOptions(Credential, string.Format("http://{0}{1}", Address,
            "/cgi-bin/dido/setdo.cgi?do0=0"));

        // узнаем соответствие портов и их имен("do0=Do1", "do1=Do2"...),
        outputNames = HttpDeviceHelper.GetLines(Credential, string.Format("http://{0}{1}", Address,
            "/cgi-bin/dido/getdo.cgi"));

        // приведем  имена портов к короткому формату, вида "доXХ"(например "do1", "do2"...)
        for (int i = 0; i < outputNames.Length; i++)
        {
            // Only the first three characters are kept, so "do0=Do1" becomes "do0".
            outputNames[i] = outputNames[i].Substring(0, 3);
        }

        // импульсный режим не поддерживается
        Capabilities.ImpulseModeSupports = false;
    }

    public override void SetOutput(int outputIndex, int state)
    {
        foreach (string outputName in outputNames)
        {
            // The request is sent once for every name that contains the index digits.
            if (outputName.Contains(outputIndex.ToString()))
            {
                HttpDeviceHelper.GetTextWithOptions(Credential, string.Format("http://{0}{1}{2}={3}", Address,
            "/cgi-bin/dido/setdo.cgi?do", outputIndex, state));
            }
        }
    }
}
