/*
 * Exposes one static read-only switch, IsEnabled, which has no initializer and so reads false.
 */
using Basic.Logging;

using Basic.Parsing.TransportLevel;

using Basic.Data;


using Basic.Parsing.ContentLevel;


public static class FeatureFlags
{
  public static readonly bool IsEnabled;
}
