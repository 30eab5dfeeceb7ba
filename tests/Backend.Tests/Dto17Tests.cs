using System;
using System.Linq;
using Gardalor;
using Gardalor.Events.Dto;
using Gardalor.RealTimeFrameProviding;
using PeopleCounting.Common;
using Tracking.Common.Events;
using Xunit;

namespace Backend.Tests
{
    // Issue 23, part dto17: the event-to-DTO converters the plug-ins register through IPluginHost
    // (RegisterEventToDtoConverter), kept by the server's plug-in host and used by 081's DispatchingEventDtoConverter.
    public class Dto17Tests
    {
        private sealed class LaterCountersEvent : CountersUpdatedEvent
        {
            public LaterCountersEvent() : base(1, 2) { }
        }

        [Fact]
        public void EventOfAPluginsRegisteredTypeBecomesThePluginsDto()
        {
            PluginFactory.GetDeviceRegistry(); // loads 089's people-counting plug-in, which registers its converter
            var converter = new DispatchingEventDtoConverter();

            var dto = converter.Convert(CoreEvent.CreateChannelEvent(Guid.NewGuid(), new CountersUpdatedEvent(7, 3), null, EventCategories.None));

            var counters = Assert.IsType<PeopleCountersUpdatedEventDto>(dto);
            Assert.Equal("CountersUpdatedEvent", counters.EventName);
            Assert.Equal(7, counters.InCount);
            Assert.Equal(3, counters.OutCount);
        }

        [Fact]
        public void EventOfATypeWithoutItsOwnConverterIsRefused()
        {
            PluginFactory.GetDeviceRegistry();
            var converter = new DispatchingEventDtoConverter();

            // Only the exact type is looked up: a subclass of a registered type has no converter of its own.
            Assert.Contains(typeof(CountersUpdatedEvent), converter.SupportedEventTypes);
            Assert.DoesNotContain(typeof(LaterCountersEvent), converter.SupportedEventTypes);
            Assert.Throws<UnsupportedEventException>(() =>
                converter.Convert(CoreEvent.CreateChannelEvent(Guid.NewGuid(), new LaterCountersEvent(), null, EventCategories.None)));
        }
    }
}
