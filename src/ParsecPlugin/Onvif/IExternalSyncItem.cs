using System;

namespace ParsecPlugin.Onvif
{
    /// <summary>
    /// An item of the external system kept in sync (used by OnvifSyncItem, its one implementer): its id and name there,
    /// when it was last updated, and the id of its item type.
    /// </summary>
    internal interface IExternalSyncItem
    {
        string Id { get; }

        string Name { get; }

        DateTime LastUpdateTime { get; set; }

        Guid TypeId { get; }
    }
}
