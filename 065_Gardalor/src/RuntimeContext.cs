using Gardalor.Config;

/// <summary>
/// The configuration of the system the running program works with (the archive events reader lists its channels,
/// bindings and servers); null until the program has one.
/// </summary>
public static class RuntimeContext
{
    public static CommonConfig Config { get; set; }
}
