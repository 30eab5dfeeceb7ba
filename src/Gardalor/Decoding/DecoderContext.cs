/*
 * Wraps a Guid, fixed at construction and exposed as UniversalId, in a disposable context object.
 */
using System;

namespace Gardalor.Decoding
{
  class DecoderContext : IDisposable, IContext
  {
    readonly Guid _universalId;

#region IContext Members

    public event Action Changed;

    public Guid UniversalId
    {
      get { return _universalId; }
    }

    public DecoderContext(Guid universalId)
    {
      _universalId = universalId;
    }
#endregion
#region IObject Members

    public bool IsEqual(AdditionString additionString)
    {
      // Returns false for every input, null included, so nothing ever compares equal.
      return false;
    }

#endregion
#region IDisposable Members

    public void Dispose()
    {
      // Nulling the event drops all subscribers.
      Changed = null;
    }

#endregion
  }
}
