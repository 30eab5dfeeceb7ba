using System;
using Basic.Device.Doorphone;
using Xunit;

namespace Backend.Tests
{
    // The doorphone's call (UserActionController): ringing, the user's actions, the end of the call.
    public class DoorphoneTests
    {
        // A doorphone call: ringing, the user accepts, opens the door and finishes; the call ends once.
        // An action while nothing rings is refused; a code outside the action range is ignored.
        [Fact]
        public void DoorphoneCallRunsFromRingingToEnd()
        {
            var controller = new UserActionController();
            int rang = 0, unlocked = 0, ended = 0;
            controller.Ringing += () => rang++;
            controller.DoorUnlocked += () => unlocked++;
            controller.CallEnded += () => ended++;

            Assert.Throws<InvalidOperationException>(() => controller.HandleUserAction((int)DoorphoneUserAction.CallAccepted));
            controller.StartRinging();
            Assert.False(controller.HandleUserAction(999));
            Assert.True(controller.HandleUserAction((int)DoorphoneUserAction.CallAccepted));
            controller.CheckTimeout();
            Assert.True(controller.HandleUserAction((int)DoorphoneUserAction.DoorUnlocked));
            Assert.True(controller.HandleUserAction((int)DoorphoneUserAction.CallFinished));

            Assert.Equal(new[] { 1, 1, 1 }, new[] { rang, unlocked, ended });
        }
    }
}
