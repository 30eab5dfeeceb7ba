using Gardalor;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    // The main server's first start: a server with no configuration makes a one-server configuration (empty super
    // account) and saves the store's location it creates on itself under that account (ServerStorageInitializer →
    // StorageAccessService.SaveStorageInfo, which lets only who may configure do it).
    public class SrvStartTests
    {
        [Fact]
        public void ANewServersEmptySuperAccountMayConfigureItsOwnConfig()
        {
            var config = new CommonConfig();

            Assert.True(config.CanConfigure(AuthInfo.CreateFromStrings(config.SuperUser, config.SuperPass)));
            Assert.False(config.CanConfigure(AuthInfo.CreateFromStrings("", "wrong")));
        }
    }
}
