/*
 * Turns a CoreEvent into a success CommandResponse in one of two formats. Each EventFormat maps to
 * a converter and to JSON serializer settings, both set up in the constructor. Dto uses default
 * settings, while Raw writes type names through TypeNameHandling.Auto with a custom binder.
 * TryConstructResponse picks both by format, converts the event to a DTO and passes it to the
 * response factory.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Events.Dto;
using Gardalor.Network.WebSockets.Dto;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Newtonsoft.Json;

internal class ResponseConstructor : IService, IResponseBuilder
{
    private readonly CommandResponseFactory _responseFactory;
    private readonly ConcurrentDictionary<EventFormat, IEventDtoConverter> _converters = new ConcurrentDictionary<EventFormat, IEventDtoConverter>();
    private readonly ConcurrentDictionary<EventFormat, JsonSerializerSettings> _serializerSettings = new ConcurrentDictionary<EventFormat, JsonSerializerSettings>();

    public ResponseConstructor(CommandResponseFactory responseFactory)
    {
        _responseFactory = responseFactory;
        _converters[EventFormat.Dto] = new DispatchingEventDtoConverter();
        _converters[EventFormat.Raw] = new ArchiveServerEventDtoConverter();

        _serializerSettings[EventFormat.Dto] = new JsonSerializerSettings();
        // Auto writes a type name only where an object's runtime type differs from its declared
        // type.
        JsonSerializerSettings rawSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Binder = new TypeNameAssemblyExcludingSerializationBinder()
        };
        _serializerSettings[EventFormat.Raw] = rawSettings;
    }

    public bool TryConstructResponse(Guid requestId, CommandType commandType, CoreEvent coreEvent, EventFormat eventFormat, out CommandResponse response)
    {
        response = null;

        try
        {
            // An EventFormat with no entry makes the indexer throw KeyNotFoundException, which the
            // catch logs as a debug message before returning false.
            IEventDtoConverter converter = _converters[eventFormat];
            JsonSerializerSettings settings = _serializerSettings[eventFormat];


            // Events whose raw type the converter does not list return false without any log
            // entry.
            if (!converter.SupportedEventTypes.Contains(coreEvent.RawEvent.GetType()))
                return false;

            EventDtoBase eventDto = converter.Convert(coreEvent);

            EventResponseParams responseParams = new EventResponseParams
            {
                EventName = eventDto.EventName,
                Event = eventDto,
            };

            response = _responseFactory.CreateSuccessResponse(requestId, commandType, responseParams, settings);

            return true;
        }
        catch (Exception e)
        {
            AnalyticsLoggers.AnalyticsServerLogger.LogDebugException(e, "Ошибка при конструировании ответа (21C0AB3B-93BE-4287-B737-66EA0D80B5CF)");
        }

        return false;
    }
}
