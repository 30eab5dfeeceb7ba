/*
 * Pairs a status item with the list of cardholders returned together.
 */
using System.Collections.Generic;

class CardholderResult
{
    public NamedItem Status { get; set; }
    public List<Cardholder> Cardholders { get; set; }
}
