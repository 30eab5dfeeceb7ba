/*
 * Feeds camera media into the frame pipeline over RTSP. It tries an HTTP-tunnelled session first
 * and, if that fails, a TCP session on port 554. TryConnect resets stream state through the base
 * class and leaves one session in RtspSessionField, and StartStreaming then hands that session the
 * two callbacks. OnVideoData splits video payloads into H.264 units for the shared assembler.
 * OnSoundData reads the audio track's config bytes to pick a sound frame type and raises the
 * frame.
 */
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;

public abstract class RtpOverHttpSource2 : RtspSourceBase
{

    /// <summary>
    /// Holds the one live session. It is replaced on fallback and set to null by Disconnect, so
    /// StartStreaming and OnSoundData need a successful TryConnect first.
    /// </summary>
    protected RtspSession2 RtspSessionField;
    /// <summary>
    /// A single decoder built with the G711U granularity and used by both the U-law and A-law
    /// branches of OnSoundData.
    /// </summary>
    protected G711Decoder Transcoder = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());


    public RtpOverHttpSource2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {

    }



    protected override bool TryConnect()
    {

        // Resets the assembler and issues fresh stream and channel IDs before any session exists;
        // its return value is not checked.
        base.TryConnect();

        bool result = false;
        try
        {
            // Takes the port from the configured address, using 80 when the address has none.
            Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

            if (conParams.IsSoundOn)
            {
                RtspSessionField = new RtspHttpSession2(conParams.Login, conParams.Password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, Host,
                    Port, Path, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            else
            {
                RtspSessionField = new RtspHttpSession2(conParams.Login, conParams.Password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly, Host,
                    Port, Path, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }

            // A false return and a thrown exception both lead to the TCP attempt below.
            result = RtspSessionField.Connect();
        }
        catch (Exception ex)
        {
            Logger.LogException(ex,
                @"Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
        }

        if (result == false)
        {
            try
            {
                // Closes the failed HTTP session before it is replaced; an error here is only
                // logged, so the second attempt still runs.
                if (RtspSessionField != null)
                {
                    RtspSessionField.Close();
                    RtspSessionField = null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
            }


            // The second attempt does not use the parsed port but always 554, and exceptions from
            // its Connect are not caught here, so they reach the caller.
            Port = 554;
            if (conParams.IsSoundOn)
            {
                RtspSessionField = new RtspTcpSession2(conParams.Login, conParams.Password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, Host,
                    Port, Path, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            else
            {
                RtspSessionField = new RtspTcpSession2(conParams.Login, conParams.Password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly, Host,
                    Port, Path, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }


            result = RtspSessionField.Connect();
        }

        return result;
    }

    protected override void Disconnect()
    {
        try
        {
            if (RtspSessionField != null)
            {
                RtspSessionField.Close();
                RtspSessionField = null;
            }
        }
        catch (Exception)
        {
            // Clears the field even when Close throws, so a later TryConnect starts from null, and
            // then rethrows.
            RtspSessionField = null;
            throw;
        }

    }

    protected override void StartStreaming()
    {
        RtspSessionField.StartReceiving(OnVideoData, OnSoundData);
    }

    protected virtual void OnVideoData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
            return;

        // Если b содержит I-frame (нестабильное поведение)
        // Разделим их на две части
        List<byte[]> parts = NalUnitSplitter3.Split(b, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264));
        // Every part but the last is added with false, and only the last carries the caller's flag
        // c. For three parts, parts 0 and 1 get false and part 2 gets c. An empty list adds
        // nothing, and FrameIndex is passed by reference so the assembler can advance it.
        if (parts.Count > 0)
        {
            for (int i = 0; i < parts.Count - 1; i++)
            {
                Assembler.AddData(parts[i], 0, parts[i].Length, false, StreamId, ref FrameIndex);
            }

            Assembler.AddData(parts[parts.Count - 1], 0,
                parts[parts.Count - 1].Length, c, StreamId, ref FrameIndex);

        }
    }

    protected virtual void OnSoundData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
            return;


        // ConfigBytes starts with a 4-byte length in machine byte order, followed by that many
        // bytes of UTF-8 format name and then ASCII parameter text. With a length of 6, the name
        // is bytes 4 to 9 and the parameters start at byte 10.
        int tagLength = BitConverter.ToInt32(RtspSessionField.AudioTrack.ConfigBytes, 0);
        string format = Encoding.UTF8.GetString(RtspSessionField.AudioTrack.ConfigBytes, 4, tagLength).Trim();

        RawSoundFrame res = null;

        if (string.Compare(format, Basic.Deprecated.EncodingFormats.RTPAAC.ToString(), true) == 0)
        {
            string revert = Encoding.ASCII.GetString(RtspSessionField.AudioTrack.ConfigBytes, 4 + tagLength, RtspSessionField.AudioTrack.ConfigBytes.Length - 4 - tagLength);

            // config is read as hex, so "1408" gives 0x1408 = 5128. The next three values must
            // parse as decimal or int.Parse throws, while a bitrate that fails to parse stays 0.
            int config = int.Parse(ConfigParser.ExtractValue(revert, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ConfigParser.ExtractValue(revert, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ConfigParser.ExtractValue(revert, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(revert, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(revert, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            res = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), config, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else
            if (string.Compare(format, Basic.Deprecated.EncodingFormats.G711U.ToString(), true) == 0)
            {
                byte[] decoded = Transcoder.Decode(b);
                // A null result from the decoder drops the packet without raising a frame.
                if (decoded == null)
                    return;

                res = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(decoded));
            }
            else
                if (string.Compare(format, Basic.Deprecated.EncodingFormats.G711A.ToString(), true) == 0)
                {
                    byte[] decoded = Transcoder.Decode(b);
                    if (decoded == null)
                        return;

                    res = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(decoded));
                }
                else
                    if (string.Compare(format, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
                    {
                        string s = Encoding.ASCII.GetString(RtspSessionField.AudioTrack.ConfigBytes, 4 + tagLength, RtspSessionField.AudioTrack.ConfigBytes.Length - 4 - tagLength);
                        // The parameter text is read as a whole number and multiplied by 1000, so
                        // "32" gives 32000.
                        res = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(s) * 1000, GBitOrder.MSB);

                    }
                    else
                        if (string.Compare(format, Basic.Deprecated.EncodingFormats.GSMAMR.ToString(), true) == 0)
                        {
                            res = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
                        }


        // If the format matches none of the names above, res is still null at this point.
        FrameProviderBase2.PrepareFrame(res);

        RaiseSoundFrame(res);
    }

}
