/*
 * Pairs a list of Cardholder items with a list of CardholderResult items; both stay null until
 * assigned.
 */
using System.Collections.Generic;

internal class ResourceCatalog
{
    public List<Cardholder> ResourceItems { get; set; }

    public List<CardholderResult> DeviceItems { get; set; }
}
