internal partial class EventSubscription : System.IDisposable, IDecodeSession
{
 /// <summary>
 /// The custom accessors update the handler list without a lock, so concurrent add and remove calls
 /// do not lose each other's changes.
 /// </summary>
 public event System.Action Changed
 {
  add
  {
   System.Action current = _changed;
   for (;;)
   {
    System.Action original = current;
    System.Action combined = (System.Action)System.Delegate.Combine(original, value);
    // CompareExchange stores the new delegate only if _changed still equals the snapshot;
    // otherwise it returns the newer value, and the loop retries from it.
    current = System.Threading.Interlocked.CompareExchange(ref _changed, combined, original);
    if (current == original)
     break;
   }
  }
  remove
  {
   System.Action current = _changed;
   for (;;)
   {
    System.Action original = current;
    // Delegate.Remove yields null once the last handler goes, and leaves the list unchanged if
    // value was never added.
    System.Action combined = (System.Action)System.Delegate.Remove(original, value);
    current = System.Threading.Interlocked.CompareExchange(ref _changed, combined, original);
    if (current == original)
     break;
   }
  }
 }
 
 public System.Guid Id
 {
  get { return _id; }
 }

 public EventSubscription(System.Guid id)
 {
  _id = id;
 }
 
 public bool Matches(DecodeRequest request)
 {
  return false;
 }

 public void Dispose()
 {
  // Drops every handler at once.
  _changed = null;
 }

 private readonly System.Guid _id;
}
