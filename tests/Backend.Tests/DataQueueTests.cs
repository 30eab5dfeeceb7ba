using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Device.MultiChanneling;
using Basic.Exceptions;
using Basic.Queues;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Basic.Queues' DataQueue: a bounded queue that hands its items out in order and drops the oldest when full.
    [Collection("LogFacade.LogManager")]
    public class DataQueueTests
    {
        [Fact]
        public void DataQueueHandsItemsOutInOrderAndDropsTheOldestWhenFull()
        {
            var queue = new DataQueue<int>(2);
            queue.Enqueue(1);
            queue.Enqueue(2);
            queue.Enqueue(3);

            Assert.True(queue.Overload);
            Assert.Equal(1, queue.ShrinkedCnt);
            Assert.Equal(2, queue.Dequeue());
            Assert.Equal(3, queue.Dequeue(10));
            Assert.False(queue.HasData);
            Assert.Equal(0, queue.Dequeue(10));
            queue.Dispose();
        }

        [Fact]
        public void DisposeWakesAReaderWaitingWithoutTimeout()
        {
            var queue = new DataQueue<int>(2);
            var reader = System.Threading.Tasks.Task.Run(() => queue.Dequeue(Timeout.Infinite));
            Thread.Sleep(200);

            queue.Dispose();

            Assert.True(reader.Wait(5000));
            Assert.Equal(0, reader.Result);
        }
    }
}
