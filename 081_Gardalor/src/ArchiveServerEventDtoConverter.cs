/*
 * Finds, once per instance and only on first request, every concrete RawEvent subclass in the
 * loaded assemblies that carries DistributeEventOnArchiveServerAttribute itself, and reports that
 * list as both the handled and the supported event types. Convert does not consult that list: it
 * wraps any core event in a VideoAnalyticsServerEvent, copying channel, category, initiator and
 * raw event.
 */
using Gardalor.Events.Dto;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
internal class ArchiveServerEventDtoConverter : IEventDtoConverter
{
    #region Fields

    /// <summary>
    /// Lazy with a factory uses the thread-safe execution-and-publication mode, so the reflection
    /// scan runs at most once per instance even under concurrent first calls.
    /// </summary>
    private readonly Lazy<List<Type>> handledEventTypes = new Lazy<List<Type>>(LoadHandledEventTypes);

    private static readonly Gardalor.IMcLogger Logger = LoggerFactory.GetLogger("ArchiveServerEventDtoConverter");
    #endregion

    #region Public Methods

    public IEnumerable<Type> GetHandledEventTypes() => handledEventTypes.Value;

    /// <summary>The raw event types marked for the archive server (IEventDtoConverter; ResponseConstructor).</summary>
    public IEnumerable<Type> SupportedEventTypes => GetHandledEventTypes();
    #endregion

    #region Public Methods and Operators

    public EventDtoBase Convert(CoreEvent coreEvent)
    {
        return new Gardalor.VideoAnalyticsServer.VideoAnalyticsServerEvent
        {
            ChannelId = coreEvent.ChannelId,
            EventCategory = coreEvent.EventCategory,
            EventInitiator = coreEvent.EventInitiator,
            RawEvent = coreEvent.RawEvent
        };
    }
    #endregion

    #region Methods

    private static List<Type> LoadHandledEventTypes()
    {
        var result = new List<Type>();
        // Only assemblies already loaded when the list is first requested are scanned; assemblies
        // loaded later are never added.
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            // An assembly whose GetTypes throws is logged and skipped, so the result can be
            // partial rather than failing as a whole.
            try
            {
                var assemblyEventTypes = assembly.GetTypes()
                                                 .Where(type => type.IsSubclassOf(typeof(RawEvent)))
                                                 .Where(type => !type.IsAbstract)
                                                 .Where(IsDistributedOnArchiveServer)
                                                 .ToList();

                result.AddRange(assemblyEventTypes);
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, $"Unknown error trying to load types from assembly {assembly.FullName}");
            }
        }

        return result;
    }

    /// <summary>
    /// With inherit set to false the attribute must sit on the type itself; a subclass of a marked
    /// event is excluded unless it is marked too.
    /// </summary>
    private static bool IsDistributedOnArchiveServer(Type c) => c.GetCustomAttributes(typeof(DistributeEventOnArchiveServerAttribute), inherit: false).Any();
    #endregion
}
