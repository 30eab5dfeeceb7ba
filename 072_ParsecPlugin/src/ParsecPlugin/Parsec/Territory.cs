using System;
using System.Collections.Generic;

namespace ParsecPlugin.Parsec
{
    /// <summary>
    /// A node of a domain's territory tree as DomainSessionManager builds it from the service's territories (written
    /// from its calls): a door is an entry point, whose children are not walked.
    /// </summary>
    internal class Territory
    {
        public Territory(ParsecService.Territory territory)
        {
            Id = territory.ID;
            Name = territory.NAME;
            Type = (TerritoryTypes) territory.TYPE;
        }

        public Guid Id { get; }

        public string Name { get; }

        public TerritoryTypes Type { get; }

        public bool IsEntryPoint => Type == TerritoryTypes.Door;

        public List<Territory> ChildTerritories { get; } = new List<Territory>();
    }
}
