/*
 * Pairs a list of cardholders with one status value for the batch.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

class CardholderBatch
{
    public NamedId Status { get; set; }

    public List<Cardholder> Cardholders { get; set; }
}
