using System;
using System.Collections.Generic;
using System.Linq;
using ConfigStorage.Rest.Configure.Objects.System;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The /configure REST objects of the config store, read from the store's CommonConfig under the licence's
    /// left-out features (the storage registers DisabledFeaturesInfo with everything left out).
    /// </summary>
    public class ConfigStorageRestTests
    {
        static readonly DisabledFeaturesInfoProvider NoLicence = new DisabledFeaturesInfoProvider(new DisabledFeaturesInfo(true, true));

        static CommonConfig Config(out User admin)
        {
            var config = new CommonConfig("system");
            admin = new User { Name = "admin", Group = new UserGroup { Name = "Admins", IsAdmin = true, CanConfigure = true } };
            config.AddUser(admin);
            return config;
        }

        [Fact]
        public void UsersListIsReadWithoutRestLicence()
        {
            var config = Config(out User admin);
            var resource = new UsersResource(Guid.Empty, new UserRestMapper());

            resource.CheckAccessForProductType(NoLicence, HttpRequestMethod.Get);
            var users = (List<RestUserDescription>)resource.Get(config);

            var user = Assert.Single(users);
            Assert.Equal(admin.Id, user.Id);
            Assert.Equal("admin", user.Login);
        }

        [Fact]
        public void SingleUserIsRefusedWithoutRestLicence()
        {
            var config = Config(out User admin);
            var resource = new UsersResource(admin.Id, new UserRestMapper());

            Assert.Throws<RestUnknownException>(() => resource.CheckAccessForProductType(NoLicence, HttpRequestMethod.Get));
        }
    }
}
