/*
 * Wraps one domain session of the Parsec SOAP integration service, identified by a session GUID,
 * and runs territory and event queries under it. Dispose closes the session and sets the closed
 * flag only after CloseSession succeeds, so a failed close is logged and a later Dispose tries
 * again. GetAllTerritoriesAsync turns the flat territory array into a tree. GetEventsResolvedAsync
 * parses each returned JSON string into an EventMessage through JsonConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ParsecService;
using ParsecPlugin.Parsec.EventMessageJsonParsing;
using ParsecPlugin.Parsec.Exceptions;

namespace ParsecPlugin.Parsec
{
    class DomainSessionManager : IDisposable
    {
        readonly ParsecService.IntegrationServiceSoapClient _integrationService;
        bool _isClosed = false;

        public DomainSessionManager(ParsecService.IntegrationServiceSoapClient integrationService, Guid domainSessionId)
        {
            _integrationService = integrationService;
            DomainSessionId = domainSessionId;
        }

        public Guid DomainSessionId { get; }

        public void Dispose()
        {
            // Repeated Dispose calls after a successful close do nothing.
            if (_isClosed) return;

            try
            {
                _integrationService.CloseSession(DomainSessionId);
                _isClosed = true;
            }
            catch (Exception ex)
            {
                ParsecLogger.LogException(ex, "The error occured while closing domain session");
            }
        }

        public async Task<TreeItemTerritory> GetAllTerritoriesAsync()
        {
            var response = await _integrationService.GetTerritoriesHierarhyAsync(DomainSessionId);
            return BuildTerritoriesHierarhy(response.Body.GetTerritoriesHierarhyResult);
        }

        public async Task<IList<EventMessage>> GetEventsResolvedAsync(int periodInMinutes)
        {
            var resolvedEventsResponse = await _integrationService.GetHardwareEventsResolvedAsync(DomainSessionId, periodInMinutes);

            var result = new List<EventMessage>();
            // An event string that fails to parse throws out of the loop, so the whole batch is
            // lost, not just that one event.
            foreach (var eventJsonStringResolved in resolvedEventsResponse.Body.GetHardwareEventsResolvedResult)
            {
                var resolvedEvent = JsonConverter.ConvertToEvent(eventJsonStringResolved);
                result.Add(resolvedEvent);
            }

            return result;
        }

        private static TreeItemTerritory BuildTerritoriesHierarhy(ParsecService.Territory[] territories)
        {
            // The root is the first item whose parent is itself or empty. If no item matches,
            // including when the array is empty, First throws InvalidOperationException.
            var result = new TreeItemTerritory(territories.First(t => t.PARENT_ID == t.ID || t.PARENT_ID == Guid.Empty));

            AddToChildTerritoriesForParentTerritoryNode(result, territories);

            return result;
        }

        private static void AddToChildTerritoriesForParentTerritoryNode(TreeItemTerritory parentNode,
            ParsecService.Territory[] allTerritories)
        {
            // Leaving out items that are their own parent stops the root from being added as its
            // own child and recursing without end. Each level rescans the whole array.
            foreach (var territory in allTerritories.Where(t => t.PARENT_ID == parentNode.Id &&
                                                                t.PARENT_ID != t.ID))
            {
                var childNode = new TreeItemTerritory(territory);
                parentNode.Children.Add(childNode);

                // Doors are treated as leaves, so any territories placed under a door never appear
                // in the tree.
                if (childNode.Type != TerritoryTypes.Door)
                    AddToChildTerritoriesForParentTerritoryNode(childNode, allTerritories);
            }
        }
    }
}
