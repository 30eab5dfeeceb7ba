using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ParsecIntegrationService;
using Xunit;

namespace Backend.Tests
{
    // Issue 44: 072's event receivers (the processor's source of events): a channel's receivers context, made by the
    // receivers manager from the plug-in's settings, opens a session on the integration service (the stand-in
    // stubs/ParsecIntegrationService on 127.0.0.1), polls its resolved events and hands on those of the channel's doors.
    public class ParsecPluginTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly BlockingCollection<object> _messages = new BlockingCollection<object>();

        private void OnMessage(object message) => _messages.Add(message);

        private static object Get(object o, string name) => o.GetType().GetProperty(name, Any).GetValue(o);

        [Fact]
        public void TheServicesEventsOfTheChannelsDoorsReachTheChannel()
        {
            PluginFactory.GetDeviceRegistry(); // loads the plug-in, which sets up its log (ParsecLogger)
            var asm = typeof(ParsecIntegrationServer).Assembly;
            Type T(string name) => asm.GetType("ParsecPlugin." + name, true);
            using (var service = new ParsecIntegrationServer())
            {
                service.AddDomain("SYSTEM", "parsec", "secret");
                var door = Guid.NewGuid();

                var general = Activator.CreateInstance(T("Settings.GeneralSettings.ParsecGeneralConnectionSettings"), true);
                general.GetType().GetProperty("Address").SetValue(general, "127.0.0.1");
                general.GetType().GetProperty("Port").SetValue(general, (ushort)service.Port);
                var domains = Array.CreateInstance(T("Settings.GeneralSettings.DomainConnectionSettings"), 1);
                domains.SetValue(Activator.CreateInstance(domains.GetType().GetElementType(), "SYSTEM", "parsec", "secret"), 0);
                general.GetType().GetProperty("ConnectionSettingsToDomains").SetValue(general, domains);
                var channel = Activator.CreateInstance(T("Settings.ChannelSpecificSettings.ParsecChannelSpecificSettings"), true);
                ((IDictionary)Get(channel, "DomainNameDeviceIdsDictionary"))["SYSTEM"] = new List<Guid> { door };

                var create = T("ParsecEventMessagesReceiversManager").GetMethod("CreateReceiversContextAsync", Any);
                var task = (Task)create.Invoke(null, new[] { general, channel, CancellationToken.None });
                var context = (IDisposable)task.GetType().GetProperty("Result").GetValue(task);
                var received = context.GetType().GetEvent("MessageReceived", Any);
                received.GetAddMethod(true).Invoke(context, new object[] {
                    Delegate.CreateDelegate(received.EventHandlerType, this, GetType().GetMethod("OnMessage", Any)) });
                using (context)
                {
                    // Raised once the handler is attached: the receiver's first poll may come before it, and what it
                    // reads then goes to no handler and is not read again.
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", Guid.NewGuid(), "Gate 2", "Ivanov I.");
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", door, "Turnstile 1", "Petrov P.");
                    Assert.True(_messages.TryTake(out var message, 30000));
                    Assert.Equal(door, Get(message, "EventSourceId"));
                    Assert.Equal("Turnstile 1", Get(message, "EventSource"));
                    Assert.Equal(590144, Get(message, "EventCode"));
                    Assert.Equal("ACCESS_GRANTED", Get(message, "EventType"));
                    Assert.Equal("Petrov P.", Get(message, "Subject"));
                    Assert.Equal(1, service.OpenSessions);
                }
            }
        }
    }
}
