/*
 * Reads a multipart HTTP audio stream and hands each part's payload, with a codec configuration
 * chosen from the part's content type, to an audio frame dispatcher. InitStream subscribes
 * OnSoundFrameReaded to that dispatcher and takes the part boundary from the response's
 * Content-Type header. It then sets up a MultipartReader over that boundary and reads parts in a
 * loop with no exit condition, so the method returns only if a call inside the loop throws.
 */
#region using directives

using System;
using System.Linq;
using System.Net;
using System.Text;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Parsing.TransportLevel.Pattern;

#endregion

/// <summary>
/// Сетевой транспортный уровень, считывающий звук с устройств.
/// </summary>
public abstract class AxisAudioStreamBase : StreamBase
{
    /// <summary>
    /// Replaced on every InitStream call, so only the handler subscribed in that call receives
    /// decoded frames.
    /// </summary>
    private AudioFrameDispatcher _mpegParser;

    /// <summary>
    /// Конструктор класса.
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    protected AxisAudioStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {}    

    /// <summary>
    /// Подготавливает поток к считыванию данных: получает из ответа request content type.
    /// После получения request content type, вычисляет boundary (разделитель фреймов в потоке) и устанавливает границы парсера в 2 byte символ переноса каретки и boundary.
    /// Далее считанные фреймы передаются на разбор звука.
    /// </summary>
    protected override void InitStream()
    {
        _mpegParser = new AudioFrameDispatcher(ReferencedBytesFactory);

        // Subscribed before any part is added, so frames from the first part are not missed.
        _mpegParser.SoundFrameReaded += OnSoundFrameReaded;

        // boundary request content type
        var boundary = "noBoundary";
        // Example: "multipart/x-mixed-replace; boundary=myb" splits on ';' into a part that trims
        // to "boundary=myb", giving "myb". If several parameters start with "boundary", the last
        // one wins. With no header or no such parameter, the fallback text stays.
        var content = HttpRespons.Headers[HttpResponseHeader.ContentType];
        if (content != null)
        {
            var parameters = content.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var parameter in parameters)
            {
                if (parameter.Trim().StartsWith("boundary", StringComparison.OrdinalIgnoreCase))
                {
                    boundary = parameter.Split(new[] { '=' })[1];
                }
            }
        }
        // end boundary detect

        // создаем парсер на основе IncomingPattern
        var lineBreak = new byte[] { 13, 10 };
        // Carriage return and line feed followed by the ASCII boundary, for example "\r\nmyb", is
        // the delimiter between parts.
        var boundaryBytes = ByteArrayConcatenator.Concat(lineBreak, Encoding.ASCII.GetBytes(boundary)).ToArray();
        var httpMultipartBorder = new IncomingPattern(ExchangeUsing,
            lineBreak, 
            boundaryBytes,
            IncomingBorder.ReturnStaticMessage);

        var parserFromBorder = new MultipartReader();

        ((IParserSetup)parserFromBorder).InitializeParameters(httpMultipartBorder);
        while (true)
        {
            var data = parserFromBorder.ReadCycle();

            // Content types are checked in this order and the first match wins. A part whose type
            // matches none of them is read and dropped.
            if (parserFromBorder.ContentType.Contains("mpeg"))
            {
                // hex number
                // get config
                var config = int.Parse(FmtpParser.GetParam(parserFromBorder.ContentType, "config", new[] { '=' }, new[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
                // These three use int.Parse, so a value that cannot be parsed throws and ends the
                // read loop.
                var sizeLength = int.Parse(FmtpParser.GetParam(parserFromBorder.ContentType, "SizeLength", new[] { '=' }, new[] { ';' }));
                var indexLength = int.Parse(FmtpParser.GetParam(parserFromBorder.ContentType, "IndexLength", new[] { '=' }, new[] { ';' }));
                var indexDeltaLength = int.Parse(FmtpParser.GetParam(parserFromBorder.ContentType, "IndexDeltaLength", new[] { '=' }, new[] { ';' }));
                int bitrate;
                // If parsing fails, TryParse leaves the bitrate at 0 instead of throwing.
                int.TryParse(FmtpParser.GetParam(parserFromBorder.ContentType, "bitrate", new[] { '=' }, new[] { ';' }), out bitrate);

                _mpegParser.Add(data, new MpegAudioConfig(config, indexDeltaLength, indexLength, sizeLength, bitrate));
            }
            else if (parserFromBorder.ContentType.Contains("G723"))
            {
                // The G723 configuration uses fixed values and ignores any parameters in the
                // content type.
                _mpegParser.Add(data, new G72xAudioConfig(24000, GBitOrder.MSB, 8000));
            }
            else if (parserFromBorder.ContentType.Contains("G726"))
            {
                int bitrate;
                // The bitrate is the text after "726", ended by a line break. For example,
                // "G726-32" yields 32, and a value that cannot be parsed yields 0.
                int.TryParse(FmtpParser.GetParam(parserFromBorder.ContentType, "726", new[] { '-' }, new[] { '\r', '\n' }), out bitrate);
                _mpegParser.Add(data, new G72xAudioConfig(bitrate, GBitOrder.MSB, 8000));
            }
            else if (parserFromBorder.ContentType.Contains("ADPCM"))
            {
                _mpegParser.Add(data, new G72xAudioConfig(32000, GBitOrder.MSB, 8000));
            }
            else if (parserFromBorder.ContentType.Contains("basic"))
            {
                _mpegParser.Add(data, new G711AudioConfig());
            }
        }
    }
}
