using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    public class ScheduledTasksTests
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
    }
}
