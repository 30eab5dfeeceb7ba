using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ParsecIntegrationService;
using Xunit;

namespace Backend.Tests
{
    // Issue 44 (part orion17): 072's receivers manager shares one ParsecEventReceiver (the first commit's domain
    // receiver, started on the integration service client) among the channels of a domain: one session on the service
    // (the stand-in stubs/ParsecIntegrationService on 127.0.0.1), each channel's context handing on its own doors'
    // events; a channel's release leaves the receiver running for the others.
    public class Orion17Tests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private sealed class Sink
        {
            public readonly BlockingCollection<object> Messages = new BlockingCollection<object>();

            public void Add(object message) => Messages.Add(message);
        }

        private static Type T(string name) => typeof(ParsecIntegrationServer).Assembly.GetType("ParsecPlugin." + name, true);

        private static object Get(object o, string name) => o.GetType().GetProperty(name, Any).GetValue(o);

        private static IDisposable CreateContext(object general, Guid door, Sink sink)
        {
            var channel = Activator.CreateInstance(T("Settings.ChannelSpecificSettings.ParsecChannelSpecificSettings"), true);
            ((IDictionary)Get(channel, "DomainNameDeviceIdsDictionary"))["SYSTEM"] = new List<Guid> { door };
            var create = T("ParsecEventMessagesReceiversManager").GetMethod("CreateReceiversContextAsync", Any);
            var task = (Task)create.Invoke(null, new[] { general, channel, CancellationToken.None });
            var context = (IDisposable)task.GetType().GetProperty("Result").GetValue(task);
            var received = context.GetType().GetEvent("MessageReceived", Any);
            received.GetAddMethod(true).Invoke(context, new object[] {
                Delegate.CreateDelegate(received.EventHandlerType, sink, typeof(Sink).GetMethod("Add")) });
            return context;
        }

        [Fact]
        public void TheChannelsOfADomainShareOneReceiverThatOutlivesAReleasedChannel()
        {
            PluginFactory.GetDeviceRegistry(); // loads the plug-in, which sets up its log (ParsecLogger)
            using (var service = new ParsecIntegrationServer())
            {
                service.AddDomain("SYSTEM", "parsec", "secret");
                var general = Activator.CreateInstance(T("Settings.GeneralSettings.ParsecGeneralConnectionSettings"), true);
                general.GetType().GetProperty("Address").SetValue(general, "127.0.0.1");
                general.GetType().GetProperty("Port").SetValue(general, (ushort)service.Port);
                var domains = Array.CreateInstance(T("Settings.GeneralSettings.DomainConnectionSettings"), 1);
                domains.SetValue(Activator.CreateInstance(domains.GetType().GetElementType(), "SYSTEM", "parsec", "secret"), 0);
                general.GetType().GetProperty("ConnectionSettingsToDomains").SetValue(general, domains);

                Guid doorA = Guid.NewGuid(), doorB = Guid.NewGuid();
                Sink sinkA = new Sink(), sinkB = new Sink();
                IDisposable contextA = null, contextB = null;
                try
                {
                    contextA = CreateContext(general, doorA, sinkA);
                    contextB = CreateContext(general, doorB, sinkB);
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", doorA, "Gate A", "Ivanov I.");
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", doorB, "Gate B", "Petrov P.");
                    Assert.True(sinkA.Messages.TryTake(out var a, 30000));
                    Assert.True(sinkB.Messages.TryTake(out var b, 30000));
                    Assert.Equal(doorA, Get(a, "EventSourceId"));
                    Assert.Equal(doorB, Get(b, "EventSourceId"));
                    Assert.Equal(1, service.OpenSessions);

                    contextA.Dispose();
                    contextA = null;
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", doorA, "Gate A", "Sidorov S.");
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", doorB, "Gate B", "Smirnov S.");
                    Assert.True(sinkB.Messages.TryTake(out b, 30000));
                    Assert.Equal("Smirnov S.", Get(b, "Subject"));
                    Assert.Equal(0, sinkA.Messages.Count);
                    Assert.Equal(1, service.OpenSessions);
                }
                finally
                {
                    contextA?.Dispose();
                    contextB?.Dispose();
                }
            }
        }
    }
}
