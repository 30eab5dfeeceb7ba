using System;
using Xunit;

namespace Backend.Tests
{
    public class ServerHostReserveTests
    {
        // ServerHost (set A) asks its reserve registry whether a channel is taken over here
        // (IsMyChannel), takes one over (TryReserve) and gives it back (RemoveReservedServer).
        [Fact]
        public void ReservedChannelIsHeldUntilGivenBackAndTheLimitStopsMore()
        {
            var registry = new ReservedChannelsManager(null);
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            registry.IsReservationActive(1);

            Assert.True(registry.TryReserve(first));
            Assert.False(registry.TryReserve(second));
            Assert.True(registry.IsReserved(first));

            registry.RemoveReservedServer(first);

            Assert.False(registry.IsReserved(first));
            Assert.True(registry.TryReserve(second));
        }
    }
}
