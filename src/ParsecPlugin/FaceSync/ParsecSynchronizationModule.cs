/*
 * Exposes people and organizational units from a Parsec integration web service as an external
 * face provider for synchronization. Create builds the SOAP client, constructs the module and
 * opens a domain session, and every later query sends that session's id, so no query can work
 * before InitializeAsync has succeeded. Person queries read the org-unit hierarchy, keep only its
 * Person entries and drop anyone who has a schedule fix of one excluded type, fetching fixes
 * person by person. Group queries map org units directly. Communication faults and timeouts are
 * rethrown as ExternalSystemConnectionException and other failures as ExternalSystemException;
 * Dispose closes the session.
 */
using Gardalor.ExternalSystemSync;
using ExternalSystemDataSync.Common;
using FaceRecognition.Common;
using Localization;
using Strings = Localization.Strings;
using ParsecPlugin.Parsec.WebServiceResultsMapping;
using ParsecPlugin.FaceSync.Settings;
using ParsecPlugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Security;

namespace ParsecPlugin.FaceSync
{
    internal class ParsecSynchronizationModule : IDisposable, IExternalFaceProvider
    {
        /// <summary>
        /// A person with at least one schedule fix of this TYPE_ID is left out of person counts,
        /// person lists and single-person lookups.
        /// </summary>
        private const int PersonTypeScheduleFixId = 8;

        private readonly Parsec.IntegrationServiceSoapClient _parsecConnection;
        /// <summary>
        /// Template type id passed to both the person mappings and the group mappings.
        /// </summary>
        private readonly Guid _photoTemplateTypeId;

        private bool _disposed;
        /// <summary>
        /// Assigned by InitializeAsync from OpenSession; its DomainSessionId accompanies every
        /// service call, and Dispose releases it.
        /// </summary>
        private Parsec.DomainSessionManager _parsecSession;
        /// <summary>
        /// Localized text built once per instance and passed to each person mapping.
        /// </summary>
        private readonly string _syncAdditionalInfo = $"{Strings.ExternalSystemDataSync.Parsec.SynchronizationAdditionalInfo}";

        /// <summary>
        /// Создает экземпляр класса ParsecSynchronizationModule
        /// </summary>
        /// <param name="parsecConnection"></param>        
        /// <param name="faceTemplateTypeId"></param>
        private ParsecSynchronizationModule(Parsec.IntegrationServiceSoapClient parsecConnection, Guid faceTemplateTypeId)
        {
            _parsecConnection = parsecConnection;
            _photoTemplateTypeId = faceTemplateTypeId;
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            // The flag is set before the session is disposed, so a later call returns at once even
            // if this one throws.
            _disposed = true;
            try
            {
                _parsecSession.Dispose();
            }
            catch (Exception exception)
            {
                // Any failure while closing the session surfaces as ExternalSystemException, with
                // the original kept as the inner exception.
                throw new ExternalSystemException("An exception occured while disposing Parsec synchronization module", exception);
            }
        }

        /// <summary>
        /// Создает экземпляр класса 
        /// </summary>
        /// <param name="parsecSettings"></param>
        /// <param name="faceTemplateTypeId">ID типа шаблона по-умолчанию</param>
        public static async Task<IExternalFaceProvider> Create(ParsecSettings parsecSettings, Guid faceTemplateTypeId)
        {
            var parsecConnection = CreateConnection(parsecSettings.GetUrl());
            var parsecModule = new ParsecSynchronizationModule(parsecConnection, faceTemplateTypeId);
            // If opening the session fails, the exception propagates and no module is returned to
            // the caller.
            await parsecModule.InitializeAsync(
                    parsecSettings.Domain,
                    parsecSettings.Login,
                    parsecSettings.Password
                    );
            return parsecModule;
        }

        private static Parsec.IntegrationServiceSoapClient CreateConnection(string url)
        {
            return new Parsec.IntegrationServiceSoapClient(url);
        }

        public async Task<int> GetPersonsCountAsync()
        {
            try
            {
                // The hierarchy response returns org units and persons together in one array.
                var response = await _parsecConnection.IntegrationService.GetOrgUnitsHierarhyWithPersonsAsync(_parsecSession.DomainSessionId);

                // Keeps only the Person elements; for example, an array of 2 org units and 3
                // persons yields a list of 3 persons.
                var parsecPersons = response.Body.GetOrgUnitsHierarhyWithPersonsResult.ToList().FindAll(x => x is ParsecService.Person).ConvertAll(x => x as ParsecService.Person);

                var sentings = new List<ParsecService.Person>();

                foreach (var person in parsecPersons)
                {
                    // Sends one schedule-fix request per person, awaited one after another, so the
                    // number of service calls grows with the number of persons.
                    var schedule = await _parsecConnection.IntegrationService.GetPersonScheduleFixesAsync(_parsecSession.DomainSessionId, person.ID);
                    // A person whose fixes have TYPE_ID 3 and 8 is skipped, while one with only
                    // type 3, or with no fixes, is kept; with 3 persons of whom one has a type-8
                    // fix, the count is 2.
                    if (!schedule.Body.GetPersonScheduleFixesResult.ToList().Any(x => x.TYPE_ID == PersonTypeScheduleFixId))
                        sentings.Add(person);
                }

                return sentings.Count;

            }
            catch (Exception exception)
            {
                // Communication faults and timeouts map to the connection exception, and
                // everything else, including errors while reading the response, maps to the
                // general one.
                if (exception is CommunicationException || exception is TimeoutException)
                    throw new ExternalSystemConnectionException($"An exception occured while try to get persons count from Parsec: {exception.Message}", exception);

                throw new ExternalSystemException($"An exception occured while try to get persons count from Parsec: {exception.Message}", exception);
            }
        }

        /// <summary>
        /// Uses the same hierarchy read and schedule-fix filter as GetPersonsCountAsync and
        /// converts every person that passes, so for an unchanged source the list length equals
        /// that count.
        /// </summary>
        public async Task<IEnumerable<ExternalPersonDescription>> GetPersonsAsync(int offset, int portionSize)
        {
            try
            {
                var response = await _parsecConnection.IntegrationService.GetOrgUnitsHierarhyWithPersonsAsync(_parsecSession.DomainSessionId);
                var parsecPersons = response.Body.GetOrgUnitsHierarhyWithPersonsResult.ToList().FindAll(x => x is ParsecService.Person).ConvertAll(x => x as ParsecService.Person);
                var sentings = new List<ParsecService.Person>();

                foreach (var person in parsecPersons)
                {
                    var schedule = await _parsecConnection.IntegrationService.GetPersonScheduleFixesAsync(_parsecSession.DomainSessionId, person.ID);
                    if (!schedule.Body.GetPersonScheduleFixesResult.ToList().Any(x => x.TYPE_ID == PersonTypeScheduleFixId))
                        sentings.Add(person);
                }

                // An empty filtered set returns a new empty list rather than a converted one.
                if (!sentings.Any())
                    return new List<ExternalPersonDescription>();                
                return sentings.ConvertAll(ConvertToPerson);
            }
            catch (Exception exception)
            {
                if (exception is CommunicationException || exception is TimeoutException)
                    throw new ExternalSystemConnectionException($"An exception occured while try to get person portion from Parsec: {exception.Message}", exception);

                throw new ExternalSystemException($"An exception occured while try to get person portion from Parsec: {exception.Message}", exception);
            }

        }

        /// <summary>
        /// Maps one Person using the instance's template type id and its additional info text.
        /// </summary>
        ExternalPersonDescription ConvertToPerson(ParsecService.Person personData)
        {
            return PersonMapping.ConvertToPersonFace(personData, _photoTemplateTypeId, _syncAdditionalInfo);
        }


        public async Task<ExternalPersonDescriptionWithPhoto> FindPersonWithPhotoByIdAsync(string externalId)
        {
            try
            {
                // A null or non-Guid id throws here, and the catch below reports that as
                // ExternalSystemException rather than as a connection failure.
                var workerId = new Guid(externalId);
                var workerSchedule = await _parsecConnection.IntegrationService.GetPersonScheduleFixesAsync(_parsecSession.DomainSessionId, workerId);
                var schedule = workerSchedule.Body.GetPersonScheduleFixesResult;
                // A null fix list counts as having no fixes. A person with a fix of the excluded
                // type is reported as not found (null) before the person record is ever requested.
                if (schedule != null)
                    if (schedule.ToList().Any(x => x.TYPE_ID == PersonTypeScheduleFixId))
                        return null;

                var response = await _parsecConnection.IntegrationService.GetPersonAsync(_parsecSession.DomainSessionId, workerId);
                var personData = response.Body.GetPersonResult;
                // An unknown id comes back as a null result and is passed on as null.
                if (personData == null)
                    return null;

                return PersonMapping.ConvertToPersonFaceWithPhoto(personData, _photoTemplateTypeId, _syncAdditionalInfo);
            }
            catch (Exception exception)
            {
                if (exception is CommunicationException || exception is TimeoutException)
                    throw new ExternalSystemConnectionException($"An error occured while try to get person data with photo from Parsec. External ID = {externalId}", exception);

                throw new ExternalSystemException($"An error occured while try to get person data with photo from Parsec. External ID = {externalId}", exception);
            }
        }

        /// <summary>
        /// Counts every org unit in the hierarchy, with no filtering applied.
        /// </summary>
        public async Task<int> GetGroupsCountAsync()
        {
            try
            {
                var response = await _parsecConnection.IntegrationService.GetOrgUnitsHierarhyAsync(_parsecSession.DomainSessionId);

                return response.Body.GetOrgUnitsHierarhyResult.Length;
            }
            catch (Exception exception)
            {
                if (exception is CommunicationException || exception is TimeoutException)
                    throw new ExternalSystemConnectionException("An exception occured while try to get Groups count from Parsec", exception);

                throw new ExternalSystemException("An exception occured while try to get Groups count from Parsec", exception);
            }
        }

        public async Task<IEnumerable<ExternalGroupDescription>> GetGroupsAsync(int offset, int portionSize)
        {
            try
            {
                var response = await _parsecConnection.IntegrationService.GetOrgUnitsHierarhyAsync(_parsecSession.DomainSessionId);
                // Converts every org unit in the hierarchy; the schedule-fix filter applies only
                // to persons, never to groups.
                return response.Body.GetOrgUnitsHierarhyResult.ToList().ConvertAll(ConvertToGroup);
            }
            catch (Exception exception)
            {
                if (exception is CommunicationException || exception is TimeoutException)
                    throw new ExternalSystemConnectionException("An exception occured while try to get companies from Parsec", exception);

                throw new ExternalSystemException("An exception occured while try to get companies from Parsec", exception);
            }

        }

        ExternalGroupDescription ConvertToGroup(ParsecService.OrgUnit company)
        {
            return BaseOrgUnitMapping.ConvertToPersonGroup(company, _photoTemplateTypeId);
        }

        public async Task<ExternalGroupDescriptionWithColor> FindGroupByIdAsync(string externalId)
        {
            try
            {
                // As with persons, a malformed id fails here and is wrapped as
                // ExternalSystemException.
                var id = new Guid(externalId);
                var response = await _parsecConnection.IntegrationService.GetOrgUnitAsync(_parsecSession.DomainSessionId, id);
                var company = response.Body.GetOrgUnitResult;
                // An unknown org unit id yields null instead of an exception.
                if (company == null)
                    return null;
                return BaseOrgUnitMapping.ConvertToPersonGroupWithColor(company, _photoTemplateTypeId);
            }
            catch (Exception exception)
            {
                if (exception is CommunicationException || exception is TimeoutException)
                    throw new ExternalSystemConnectionException($"An error occured while try to get company from Parsec. External ID = {externalId}", exception);

                throw new ExternalSystemException($"An error occured while try to get company from Parsec. External ID = {externalId}", exception);
            }
        }

        /// <summary>
        /// Устанавливает соединение с Parsec
        /// </summary>
        private async Task InitializeAsync(string domain, string login, string password)
        {
            try
            {
                // Bundles the domain, login and password into the settings that OpenSession
                // expects.
                var settings = new ParsecPlugin.Settings.GeneralSettings.DomainConnectionSettings(domain, login, password);
                // Opens the session whose id every other method sends, so this call must complete
                // before any query runs.
                _parsecSession = await _parsecConnection.OpenSession(settings);
            }
            catch (Exception exception)
            {
                // Only CommunicationException maps to the connection exception here, so a
                // TimeoutException during login surfaces as ExternalSystemException.
                if (exception is CommunicationException)
                    throw new ExternalSystemConnectionException("An exception occured while try to connect to Parsec integration module", exception);
                throw new ExternalSystemException("An exception occured while try to connect to Parsec integration module", exception);
            }

        }


    }
}
