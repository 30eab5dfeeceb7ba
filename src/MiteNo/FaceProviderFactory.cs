/*
 * Builds RusGuard face providers from settings JSON. The public entry point deserializes the
 * settings. The private overload then creates a client, awaits its login and wraps the client
 * together with the login result in a RusGuardFaceProvider. Communication failures during creation
 * or login are rethrown as ExternalSystemConnectionException. A static Test routine drives a
 * provider end to end: it reads all groups, then pages through persons and fetches each person's
 * photo record.
 */
using Gardalor;
using Gardalor.ExternalSystemSync;
using ExternalSystemDataSync.Common;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace MiteNo
{
    class FaceProviderFactory : IExternalFaceProviderFactory
    {
        private readonly IJsonConverter _jsonConverter;

        public FaceProviderFactory(IJsonConverter jsonConverter)
        {
            _jsonConverter = jsonConverter;
        }

        public Task<IExternalFaceProvider> CreateConnectionAsync(string settingsJsonString, System.Guid synchronizationId)
        {
            var settings = _jsonConverter.DeserializeObj<RusGuardGeneralSettings>(settingsJsonString);
            // The private overload's task is returned directly, so any exception it raises
            // surfaces when the caller awaits.
            return CreateConnectionAsync(settings);
        }

        private static async Task<IExternalFaceProvider> CreateConnectionAsync(RusGuardGeneralSettings settings)
        {
            try
            {
                var client = RusGuardClient.CreateClient(settings);

                // Login completes before the provider is built, so a provider is only returned for
                // a client whose ConnectAsync succeeded.
                var loginResult = await client.ConnectAsync();

                var facesProvider = new RusGuardFaceProvider(client, loginResult);
                return facesProvider;
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                // Only CommunicationException is translated here; other exception types propagate
                // unchanged.
                throw new ExternalSystemConnectionException("Error connection to Rusguard. CommunicationException", communicationException);
            }
        }

        /// <summary>
        /// Метод для ручного тестирования GetPersonsAsync
        /// </summary>
        [McObfuscation(Obfuscation.Exclude)]
        public static async void Test()
        {
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback((sender, certificate, chain, errors) => true);

            var facesProvider = await CreateConnectionAsync(new RusGuardGeneralSettings
            {
                ServerPath = "192.168.100.91",
                UserName = "Admin",
                Password = "",
            });

            var groupsCount = await facesProvider.GetGroupsCountAsync();
            // The group count is used as the page size from offset 0, so all groups are requested
            // in a single call.
            var groups = await facesProvider.GetGroupsAsync(0, groupsCount);
            var groupsWithColor = new List<ExternalGroupDescriptionWithColor>();
            foreach (var group in groups)
            {
                // Each group is fetched again by id to get its variant that includes a color.
                var groupWithColor = await facesProvider.FindGroupByIdAsync(group.ExternalId);
                groupsWithColor.Add(groupWithColor);
            }

            var personsCount = await facesProvider.GetPersonsCountAsync();
            var allPersons = new List<ExternalPersonDescriptionWithPhoto>();

            var pageSize = 100;
            // The loop has no increment clause; pageStart advances by the number of persons
            // actually returned. For example, with a count of 250 and pages of 100, 100 and 50, it
            // stops at 250.
            for (int pageStart = 0 ; pageStart < personsCount; )
            {
                var persons = (await facesProvider.GetPersonsAsync(pageStart, pageSize)).ToList();
                if (persons.Any())
                {
                    pageStart += persons.Count;
                    foreach (var person in persons)
                    {
                        var personWithPhoto = await facesProvider.FindPersonWithPhotoByIdAsync(person.ExternalId);
                        allPersons.Add(personWithPhoto);
                        // Only the first group matching any of the person's group ids is reported;
                        // none may match, hence the null-conditional Name.
                        var group = groupsWithColor.FirstOrDefault(g => personWithPhoto.ExternalGroupsIds.Contains(g.ExternalId));
                        System.Console.WriteLine($"Got person {personWithPhoto.FirstName} {personWithPhoto.SecondName} from group {group?.Name}");
                    }
                }
                else
                {
                    // An empty page ends the loop even if fewer than personsCount persons were
                    // read, so the loop cannot spin forever when the count overstates the data.
                    break;
                }
            }
        }
    }
}
