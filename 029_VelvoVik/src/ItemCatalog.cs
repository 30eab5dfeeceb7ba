/*
 * Container pairing a list of Cardholder items with a list of CardholderBatch items.
 */
using System.Collections.Generic;

internal class ItemCatalog
{
	public List<Cardholder> PrimaryItems { get; set; }
	public List<CardholderBatch>
	SecondaryItems { get; set; }
}
