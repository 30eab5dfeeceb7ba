/*
 * Builds the platform description once in the constructor and exposes it through a read-only
 * property. It reports an undefined operating system, no disabled features, and the version from
 * Environment.OSVersion.
 */
using System;
using Gardalor.Config;
using Gardalor.PlatformDependent.PlatformInfo;
using JetBrains.Annotations;

public class WindowsPlatformInformationProvider : IPlatformInformationProvider
{
    public WindowsPlatformInformationProvider()
    {
        var operatingSystem = PlatformOperatingSystem.Undefined;
        var disabledFeatures = PlatformDisabledFeatures.None;
        var version = Environment.OSVersion.Version;

        PlatformInformation = new PlatformInformation(operatingSystem, disabledFeatures, version);
    }

    public PlatformInformation PlatformInformation { [NotNull] get; }
}
