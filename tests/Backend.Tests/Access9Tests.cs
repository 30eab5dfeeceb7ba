using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using Gardalor;
using ExternalSystemDataSync.Common;
using Xunit;

namespace Backend.Tests
{
    // Issue 44 (part access9): 044's Orion face sync, registered through the server's plug-in host: the face provider the
    // Orion plug-in registers logs in to Orion Pro's SOAP service (the stand-in stubs/OrionProSoap on 127.0.0.1) and lists
    // its persons (the dismissed left out) and companies as the external system's persons and groups; its settings'
    // connection test; 072's Parsec face sync lists the domain's persons (the stand-in stubs/ParsecIntegrationService).
    public class Access9Tests
    {
        private static readonly Guid OrionSystemId = new Guid("F8346B43-965A-4B76-91F6-AD2CC606EFF6");

        private static string Settings(int port, string password) =>
            "{\"secure\":false,\"host\":\"127.0.0.1\",\"port\":" + port + ",\"login\":\"operator\",\"password\":\"" + password + "\"}";

        [Fact]
        public void TheRegisteredOrionFaceProviderListsThePersonsAndCompanies()
        {
            var factory = PluginFactory.GetDeviceRegistry().FaceProviderFactories[OrionSystemId];
            using (var orion = new OrionProSoap.OrionProService())
            {
                orion.AddUser("operator", "secret");
                orion.AddCompany(3, "Staff");
                orion.AddCompany(4, "Guards");
                orion.AddPerson(new OrionProSoap.OrionProService.Person { Id = 42, LastName = "Petrov", FirstName = "Ivan", MiddleName = "Sergeevich", CompanyId = 3, Photo = new byte[] { 1, 2, 3 } });
                orion.AddPerson(new OrionProSoap.OrionProService.Person { Id = 43, LastName = "Sidorov", FirstName = "Oleg", CompanyId = 4, IsDismissed = true });
                var syncId = Guid.NewGuid();
                var provider = factory.CreateConnectionAsync(Settings(orion.Port, "secret"), syncId).Result;
                try
                {
                    Assert.Equal(2, provider.GetPersonsCountAsync().Result);
                    var person = Assert.Single(provider.GetPersonsAsync(0, 100).Result);
                    Assert.Equal("42", person.ExternalId);
                    Assert.Equal("Petrov", person.SecondName);
                    Assert.Equal("Sergeevich", person.Patronymic);
                    Assert.Equal(syncId.ToString(), person.ExternalSystemId);

                    var withPhoto = provider.FindPersonWithPhotoByIdAsync("42").Result;
                    Assert.Equal(new[] { "3" }, withPhoto.ExternalGroupsIds);
                    Assert.Equal(new[] { Convert.ToBase64String(new byte[] { 1, 2, 3 }) }, withPhoto.FaceImagesInBase64);
                    Assert.Null(provider.FindPersonWithPhotoByIdAsync("43").Result);

                    Assert.Equal(2, provider.GetGroupsCountAsync().Result);
                    var groups = provider.GetGroupsAsync(0, 100).Result.ToList();
                    Assert.Equal(new[] { "3", "4" }, groups.Select(g => g.ExternalId));
                    Assert.Equal("Guards", groups[1].Name);
                    Assert.Equal("Staff", provider.FindGroupByIdAsync("3").Result.Name);
                }
                finally
                {
                    provider.Dispose();
                }
            }
        }

        // The Orion general settings' connection test (the settings window's view model, no WPF-typed field): it logs in
        // and loads each section's readers, loops and relays for the channel tab; a wrong password ends as WrongAuth with
        // no devices loaded.
        [Fact]
        public void TheSettingsConnectionTestLoadsTheSectionsDevices()
        {
            PluginFactory.GetDeviceRegistry();
            using (var orion = new OrionProSoap.OrionProService())
            {
                orion.AddUser("operator", "secret");
                orion.AddSection(1, "Hall");
                orion.AddSection(2, "Yard");
                orion.AddDeviceItem(7, "Reader 7", "READER");
                orion.AddDeviceItem(8, "Relay 8", "RELAY");
                orion.AddDeviceItem(9, "Zone 9", "ZONE");
                orion.AddSectionItem(1, 7);
                orion.AddSectionItem(1, 9);
                orion.AddSectionItem(2, 8);
                Assert.Equal("TestSuccessful", TestConnection(orion, "secret", out var loaded));
                Assert.Equal(2, loaded.Count);
                Assert.Equal("Reader 7", Assert.Single(Items(loaded[0], "DeviceReaders")));
                Assert.Empty(Items(loaded[0], "DeviceLoops"));
                Assert.Equal("Relay 8", Assert.Single(Items(loaded[1], "DeviceRelays")));

                Assert.Equal("WrongAuth", TestConnection(orion, "wrong", out loaded));
                Assert.Null(loaded);
            }
        }

        private static string TestConnection(OrionProSoap.OrionProService orion, string password, out System.Collections.IList loaded)
        {
            var type = typeof(PluginFactory).Assembly.GetType("GeneralSettingsViewModel", true);
            var vm = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { orion.Address, "operator", password, false }, null);
            System.Collections.IList devices = null;
            var devicesLoaded = type.GetEvent("DevicesLoaded");
            Action<object> handler = list => devices = (System.Collections.IList)list;
            devicesLoaded.AddEventHandler(vm, Delegate.CreateDelegate(devicesLoaded.EventHandlerType, handler.Target, handler.Method));
            ((ICommand)type.GetProperty("TestConnectionCommand").GetValue(vm)).Execute(null);
            var deadline = DateTime.Now.AddSeconds(30);
            while ((bool)type.GetProperty("IsCheckingConnection").GetValue(vm) && DateTime.Now < deadline)
                Thread.Sleep(50);
            loaded = devices;
            return type.GetProperty("ConnectionStatus").GetValue(vm).ToString();
        }

        private static IEnumerable<string> Items(object section, string list) =>
            ((System.Collections.IEnumerable)section.GetType().GetProperty(list).GetValue(section)).Cast<object>()
            .Select(i => (string)i.GetType().GetProperty("Name").GetValue(i));

        // 072's Parsec face sync: the face provider the Parsec plug-in registers lists the domain's persons (those with a
        // schedule fix of type 8 left out) from the org unit hierarchy with persons, and a person with photo and org unit, and finds the org unit.
        [Fact]
        public void TheRegisteredParsecFaceProviderListsTheDomainsPersons()
        {
            var factory = PluginFactory.GetDeviceRegistry().FaceProviderFactories[new Guid("A64D2A4C-867B-459F-94C3-9BE0F45681C8")];
            using (var service = new ParsecIntegrationService.ParsecIntegrationServer())
            {
                service.AddDomain("SYSTEM", "parsec", "secret");
                var staff = Guid.NewGuid();
                service.AddOrgUnit("SYSTEM", staff, "Staff", Guid.Empty);
                var ivan = new ParsecIntegrationService.ParsecIntegrationServer.Person
                    { Domain = "SYSTEM", Id = Guid.NewGuid(), FirstName = "Ivan", LastName = "Petrov", MiddleName = "S", OrgId = staff, Photo = new byte[] { 9, 8 } };
                var fixedOne = new ParsecIntegrationService.ParsecIntegrationServer.Person
                    { Domain = "SYSTEM", Id = Guid.NewGuid(), FirstName = "Oleg", LastName = "Sidorov", OrgId = staff, ScheduleFixTypes = new[] { 8 } };
                service.AddPerson(ivan);
                service.AddPerson(fixedOne);
                var json = "{\"secure\":false,\"host\":\"127.0.0.1\",\"port\":" + service.Port +
                           ",\"login\":\"parsec\",\"password\":\"secret\",\"domain\":\"SYSTEM\"}";
                var provider = factory.CreateConnectionAsync(json, Guid.NewGuid()).Result;
                try
                {
                    Assert.Equal(1, provider.GetPersonsCountAsync().Result);
                    var person = Assert.Single(provider.GetPersonsAsync(0, 100).Result);
                    Assert.Equal(ivan.Id.ToString(), person.ExternalId);
                    Assert.Equal("Petrov", person.SecondName);
                    var withPhoto = provider.FindPersonWithPhotoByIdAsync(ivan.Id.ToString()).Result;
                    Assert.Equal(new[] { staff.ToString() }, withPhoto.ExternalGroupsIds);
                    Assert.Equal(new[] { Convert.ToBase64String(new byte[] { 9, 8 }) }, withPhoto.FaceImagesInBase64);
                    Assert.Null(provider.FindPersonWithPhotoByIdAsync(fixedOne.Id.ToString()).Result);
                    Assert.Equal("Staff", provider.FindGroupByIdAsync(staff.ToString()).Result.Name);
                }
                finally
                {
                    provider.Dispose();
                }
            }
        }

        // A wrong password: the service refuses the login, and the factory reports a connection error, not a provider.
        [Fact]
        public void AWrongOrionPasswordIsAConnectionError()
        {
            var factory = PluginFactory.GetDeviceRegistry().FaceProviderFactories[OrionSystemId];
            using (var orion = new OrionProSoap.OrionProService())
            {
                orion.AddUser("operator", "secret");
                var error = Assert.Throws<AggregateException>(() => factory.CreateConnectionAsync(Settings(orion.Port, "wrong"), Guid.NewGuid()).Result);
                Assert.IsType<ExternalSystemConnectionException>(error.InnerException);
            }
        }
    }
}
