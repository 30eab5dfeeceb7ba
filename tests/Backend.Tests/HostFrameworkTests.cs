using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    public class HostFrameworkTests
    {
        // The server's repeating tasks, as the platform services hand out their scheduler: a scheduled task
        // ticks with itself as sender; once its owner context is stopped it ticks no more.
        [Fact]
        public void ScheduledTaskTicksUntilItsOwnerContextStops()
        {
            var scheduler = new DaemonConnectionInfo().GetCurrentStatus();
            var owner = new ContextScope().GetHandle();
            var ticks = 0;
            object sender = null;
            var ticked = new SemaphoreSlim(0);
            var task = scheduler.Schedule(TimeSpan.FromMilliseconds(10), DispatcherPriority.Normal, (s, e) =>
            {
                sender = s;
                Interlocked.Increment(ref ticks);
                ticked.Release();
            }, owner);

            Assert.True(ticked.Wait(5000));
            Assert.Same(task, sender);

            owner.Stop();
            Thread.Sleep(100);
            var ticksAtStop = Volatile.Read(ref ticks);
            Thread.Sleep(200);
            Assert.Equal(ticksAtStop, Volatile.Read(ref ticks));
        }

        [Fact]
        public void AddedTaskTicksOnlyOnceStartedAndNotAfterRelease()
        {
            var ticked = new SemaphoreSlim(0);
            var task = new ScheduledTaskFactory().AddTask(TimeSpan.FromMilliseconds(10), DispatcherPriority.Normal, (s, e) => ticked.Release(), null);

            Assert.False(ticked.Wait(200));
            task.Start();
            Assert.True(ticked.Wait(5000));

            task.Release();
            Thread.Sleep(100);
            while (ticked.Wait(0)) { }
            Assert.False(ticked.Wait(200));
        }

        public sealed class StoredConfigReader : ICommonConfigReader
        {
            public CommonConfig Config;

            public CommonConfig GetCommonConfig()
            {
                if (Config == null)
                    throw new CommonConfigNotFoundException();
                return Config;
            }
        }

        // The configuration readers CommonConfigModule binds read the common configuration the registered
        // reader holds at each call: nothing while it has none, the servers and channel bindings once it has.
        [Fact]
        public void ConfigReadersOfTheCommonConfigModuleFollowTheReadersConfiguration()
        {
            var registry = new ServiceRegistry2();
            var reader = new StoredConfigReader();
            registry.RegisterInstance(reader);
            new CommonConfigModule<StoredConfigReader>().RegisterServices(registry, new ExecutionContext(new CommandLineOptions(new string[0], false)));
            var general = registry.Resolve<IGeneralConfigParamsReader>();
            var servers = registry.Resolve<IMultiServerConfigReader>();
            var channelId = Guid.NewGuid();

            Assert.False(general.ConfigExists);
            Assert.False(servers.ConfigExists);
            Assert.Empty(servers.Servers);
            Assert.Null(servers.FindServerByChannel(channelId));
            Assert.Throws<CommonConfigNotFoundException>(() => general.Name);

            var config = new CommonConfig("Site");
            var server = new SecServer { Id = Guid.NewGuid(), Name = "Server 1" };
            config.AddServer(server);
            config.ChannelsBindings[channelId] = new ChannelBindings { ServerId = server.Id };
            reader.Config = config;

            Assert.True(general.ConfigExists);
            Assert.Equal("Site", general.Name);
            Assert.Equal(config.RevId, general.RevId);
            Assert.Same(server, servers.FindServerByChannel(channelId));
            Assert.Equal("Server 1", servers.GetServerName(server.Id));
            Assert.Null(servers.FindServer(Guid.NewGuid()));
            Assert.Equal(new[] { server.Id }, servers.Servers.Select(s => s.Id).ToArray());
        }
    }
}
