/*
 * Acts as a decoder session that never reports itself busy and whose Reset does nothing.
 */
using System;
using Gardalor.IpDevices.OutputVideoCodecs;

public class NullAudioDecoder : DecoderSession
{
    public override Boolean IsBusy
    {
        get { return false; }
    }


    public override void Reset()
    {
    }
}
