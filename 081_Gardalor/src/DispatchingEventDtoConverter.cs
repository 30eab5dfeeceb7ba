/*
 * Routes each core event to the converter that AnalystSource registers for the raw event's exact
 * runtime type. The registered key set is copied on first use, so a type added to ConvertersByType
 * after that copy is still rejected with UnsupportedEventException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Events.Dto;

// ReSharper disable once CheckNamespace
public partial class DispatchingEventDtoConverter : IEventDtoConverter
{
    #region Fields

    private readonly Lazy<List<Type>> handledEventTypes = new Lazy<List<Type>>(LoadHandledEventTypes);
    #endregion

    #region Public Methods

    public IEnumerable<Type> GetHandledEventTypes() => handledEventTypes.Value;

    /// <summary>The event types a plug-in registered a converter for (IEventDtoConverter; ResponseConstructor, Convert).</summary>
    public IEnumerable<Type> SupportedEventTypes => GetHandledEventTypes();

    #endregion

    #region Public Methods and Operators

    public EventDtoBase Convert(Gardalor.RealTimeFrameProviding.CoreEvent coreEvent)
    {
        var rawEvent = coreEvent.RawEvent;
        var type = rawEvent.GetType();
        // Contains compares exact types, so a subclass of a registered event type is rejected
        // rather than handled by its parent's converter.
        if (!SupportedEventTypes.Contains(type))
        {
            throw new UnsupportedEventException();
        }

        return AnalystSource.GetInstance().ConvertersByType[type].Convert(rawEvent);
    }

    #endregion

    #region Methods

    private static List<Type> LoadHandledEventTypes()
    {
        return AnalystSource.GetInstance().ConvertersByType.Keys.ToList();
    }
    #endregion
}
