/*
 * Tells whether two output sound codecs match on bits per sample, channel count, desired
 * compressed portion size and sample rate; no other properties are compared.
 */
using System;
using System.Drawing.Imaging;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.Frames.Sound;

public static class OutputSoundCodecExtensions
{
    public static Boolean SameCodecSettings(this OutputSoundCodec first, OutputSoundCodec second)
    {
        return first.BitsPerSample == second.BitsPerSample &&
            first.Channels == second.Channels &&
            first.DesiredCompressedPortionSize == second.DesiredCompressedPortionSize &&
            first.SamplesRate == second.SamplesRate;
    }
}
