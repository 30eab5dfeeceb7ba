/// <summary>
/// Parameterless void callback; any method taking and returning nothing fits.
/// </summary>
public delegate void ArchiveCallback();
