using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Basic.Device.Analysts.Events;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The event catalog (EventCatalog, EventDescriptionCatalog) built from the event types of the loaded assemblies,
    // with this file's own event types.
    public class EventCatalogTests
    {
        [Fact]
        public void EventCatalogListsTheServerEventTypesOfTheLoadedAssemblies()
        {
            var descriptions = EventCatalog.GetReadOnlyECD().EventDescriptions;
            var serverEvents = new EventDescriptionCatalog(descriptions).ServerEventDescriptions.ToList();

            var serverEvent = Assert.Single(serverEvents, d => d.EventType == typeof(ClientFabricServerSideEvent));
            Assert.Equal(new Guid("5d0c7a51-3b0e-4c43-9f55-6f1d2a7e9c01"), serverEvent.GUID);
            Assert.False(string.IsNullOrEmpty(serverEvent.GUIName));
            Assert.Equal(EventSaveMode.UnifiedLog, EventDescriptionCompiler.CompileDefault(serverEvent).SaveMode);
            // The camera's plate event stands under the device branch: in the catalog, not among the server events.
            Assert.True(descriptions.ContainsKey(typeof(CameraBuiltInPlateRecognitionEvent).GUID));
            Assert.DoesNotContain(serverEvents, d => d.EventType == typeof(CameraBuiltInPlateRecognitionEvent));
        }

        [Fact]
        public void TypeDeclaringNothingIsNotSavedAndAbstractTypesAreLeftOut()
        {
            var descriptions = EventCatalog.GetReadOnlyECD().EventDescriptions;

            var bare = descriptions[typeof(ClientFabricBareEvent).GUID];
            Assert.Null(bare.GUIName);
            Assert.Empty(bare.SubClassNames);
            Assert.Equal(EventSaveMode.NoSave, EventDescriptionCompiler.CompileDefault(bare).SaveMode);
            Assert.False(descriptions.ContainsKey(typeof(ClientFabricAbstractEvent).GUID));
        }
    }

    // An event type of a plug-in's own assembly, under the server branch of the event tree.
    [EventLocalizedName("Tests.ClientFabric.ServerSideEvent")]
    [EventTreePath("EventTree.Server", "EventTree.ServerEvents")]
    [EventSaveable(EventSaveMode.UnifiedLog, "EventCatalogTests")]
    [Guid("5d0c7a51-3b0e-4c43-9f55-6f1d2a7e9c01")]
    public class ClientFabricServerSideEvent : RawEvent
    {
    }

    // Declares no name, tree path nor saving.
    [Guid("5d0c7a51-3b0e-4c43-9f55-6f1d2a7e9c02")]
    public class ClientFabricBareEvent : RawEvent
    {
    }

    [Guid("5d0c7a51-3b0e-4c43-9f55-6f1d2a7e9c03")]
    public abstract class ClientFabricAbstractEvent : RawEvent
    {
    }

    [Serializable]
    [GardalorSerializable]
    public class ClientFabricChannelEvent : RawEvent
    {
    }
}
