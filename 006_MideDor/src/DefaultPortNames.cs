// The port numbers the recorders' port descriptors are registered under (006 NvrTypeRegistration.cs): the number is
// both the key a channel's ExternalNetworkPortStorage keeps the port under and its default value.
public static class DefaultPortNames
{
    /// <summary>The LTV recorder's TCP data port. No file gives its number: the LTV data port LtvCameraPlugin registers
    /// (LtvCameraPlugin.DataPort.cs), 9008.</summary>
    public const int NvrDataPort = 9008;
}
