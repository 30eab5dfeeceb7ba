using Gardalor;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Sanyo.Basic.Parser;
using System;
using System.Security.Cryptography;
using System.Threading;

public class H264StreamProvider5 : SanyoRtspStream
{
    // fields
    private readonly Lazy<string[]> ConfigPageLines;

    // methods
    protected override bool Connect(CancellationToken cancellationToken)
    {
        if (base.subParams.StreamType == StreamTypes.Main)
        {
            base.Path2 = this.GetPrimaryStreamPath();
        }
        else if (base.subParams.StreamType == StreamTypes.Alternative)
        {
            base.Path2 = this.GetSecondaryStreamPath();
        }
        base._kuSsGUixflv8faQWPtOXR8iEayb = this.GetRtspPort();
        return base.Connect(cancellationToken);
    }

    protected override string GetPrimaryStreamPath()
    {
        return "/VideoInput/1/h264/1";
    }

    protected override string GetSecondaryStreamPath()
    {
        bool flag = false;
        for (int i = 0; i < this.ConfigPageLines.Value.Length; i++)
        {
            if (IntParser._BOGnFtjFH04bGdKzloX8UHVEvIO(this.ConfigPageLines.Value[i], "stream 2"))
            {
                flag = true;
                break;
            }
        }
        if (flag)
        {
            return "/VideoInput/1/h264/2";
        }
        return this.GetPrimaryStreamPath();
    }

    private int GetRtspPort()
    {
        if (base.conParams.ExternalNetworkPortStorage[0x22a].IsExternallyDefined)
        {
            return base.conParams.ExternalNetworkPortStorage[0x22a].PortValue;
        }
        for (int i = 0; i < this.ConfigPageLines.Value.Length; i++)
        {
            if (this.ConfigPageLines.Value[i].Contains("<INPUT type=\"text\" name=\"rtsp_port\" value="))
            {
                string s = _NJMsA4zjUrgaDc3OvGUPR9Ga6viA.GetFieldValue(this.ConfigPageLines.Value[i], "value=", new char[] { '"' }, new char[] { '"' });
                return int.Parse(s);
            }
        }
        return 0x22a;
    }

    public new static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
    }
}
