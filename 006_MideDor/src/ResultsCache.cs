using System;
using System.Collections.Generic;

/// <summary>
/// Keeps each key's result for the lifetime given in milliseconds; a result the factory marks as
/// empty is not kept, so the next call asks again.
/// </summary>
internal class ResultsCache<TKey, TValue>
{
  public delegate TValue ValueFactory(out bool keep);

  private readonly Dictionary<TKey, Tuple<DateTime, TValue>> _items = new Dictionary<TKey, Tuple<DateTime, TValue>>();
  private readonly int _lifetimeMs;

  public ResultsCache(int lifetimeMs) {
    _lifetimeMs = lifetimeMs;
  }

  public TValue Get(TKey key, ValueFactory factory) {
    lock (_items) {
      Tuple<DateTime, TValue> item;
      if (_items.TryGetValue(key, out item) && (DateTime.UtcNow - item.Item1).TotalMilliseconds < _lifetimeMs) {
        return item.Item2;
      }
    }
    bool keep;
    var value = factory(out keep);
    lock (_items) {
      if (keep) {
        _items[key] = Tuple.Create(DateTime.UtcNow, value);
      } else {
        _items.Remove(key);
      }
    }
    return value;
  }
}
