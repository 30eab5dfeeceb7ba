/*
 * Collects text chunks in a StringBuilder until a chunk contains the closing tt:MetadataStream
 * tag, then parses the whole buffer as one XML document and clears it. Parsing yields tracking
 * objects, primitive events built from those objects and, when one built-in analyst is enabled, a
 * counter event. Each of these is raised through AnalystEventReceived in that order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Gardalor.RealTimeFrameProviding;

using Basic.Device;
using Basic.Device.Analysts.TrackingMetadata;

internal class MetadataStreamHandler
{

    private readonly ConnectionParameters _conParams;
    private readonly CounterEventParser
        _informationEventRaiser;

    private System.Text.StringBuilder _metadataStringBuilder =
        new System.Text.StringBuilder();

    public MetadataStreamHandler(ConnectionParameters connectionParameters)
    {
        _conParams = connectionParameters;
        _informationEventRaiser =
            new CounterEventParser();
    }

    public event Action<RawEvent> AnalystEventReceived;

    /// <summary>
    /// Добавляет строку, содержащую метаданные объектов,
    /// в итоговую строку формата xml,
    /// и парсит получившуюся строку при смене кадра
    /// </summary>
    public void OnDataReceived(string str)
   {
        var endOfMetadataDetexted = str.Contains("</tt:MetadataStream>");
        _metadataStringBuilder.Append(str);
        if (!endOfMetadataDetexted)
            return;
        ParseMetadata(_metadataStringBuilder.ToString());
        SetNewState();
    }


    /// <summary>
    /// Public so a partial buffer can be dropped from outside; OnDataReceived also calls it after
    /// every parse, whether or not parsing succeeded.
    /// </summary>
    public void SetNewState()
    {
        _metadataStringBuilder.Clear();
    }

    /// <summary>
    /// Парсит метаданные, и отправляет события о
    /// том, что данные получены
    /// </summary>
    private void ParseMetadata(string metadataString)
    {
        // Events are raised only after the try block. If a later step throws, the events already
        // collected, such as the objects, are still delivered.
        var eventToRaise = new List<RawEvent>();
        try
        {
            //Удаление префиксов для того,
            //чтобы избежать возможных исключений
            //парсинга xml с namespace
            var withoutTtPrefix = metadataString.Replace("tt:", String.Empty);
            var unprefixedXml = withoutTtPrefix.Replace("wsnt:", String.Empty);
            var metadataXml = XElement.Parse(unprefixedXml);
            //Прямоугольники
            var objects = CameraMetadataParser.ParseObjects(
                metadataXml);
            eventToRaise.AddRange(objects);
            //События-примитивы
            var primitiveEvents = RawEventParser.
                ParseEvents(_conParams, metadataXml,
                objects);
            eventToRaise.AddRange(primitiveEvents);
            

            //Статусные сообщения
            if (
                _conParams.IsCameraBuiltInAnalystEnabled(
                    AnalystGuids.AnalystId12))
            {
                var evt = _informationEventRaiser.CreateCounterEvent(
                    metadataXml);
                eventToRaise.Add(evt);
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error while parse metadata");
        }

        foreach (var eventArgs in eventToRaise)
        {
            // Handlers run synchronously on the caller's thread, and an exception from one is not
            // caught here.
            AnalystEventReceived?.Invoke(eventArgs);
        }
    }

}
