/// <summary>
/// The mixture-model generator of the analysis: the clusterers here build each object's colour mixture from its own
/// pixels when asked, so there is nothing to prepare ahead.
/// </summary>
public static class GMMGeneratorImpl
{
    public static void Init()
    {
    }
}

/// <summary>
/// The analysis's colour setup: colour conversion set up before any frame is read.
/// </summary>
public static class ColorSetup
{
    public static void Configure()
    {
        ColorConverter.Initialize();
    }
}
