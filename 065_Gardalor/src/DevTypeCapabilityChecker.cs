/*
 * Answers capability and naming questions about a device type identified by a Guid. Each method
 * fetches the type's registration record through the shared DevTypeLookup and reads one property
 * from it. An unregistered id does not throw here: boolean checks give false, name getters give an
 * empty string, and the analyst getter gives an empty array. No state besides the lookup is held,
 * so results reflect what the registry contains at call time.
 */
using Gardalor;
using Gardalor.IpDevices.Registration;
using System;

internal class DevTypeCapabilityChecker
{
    readonly DevTypeLookup _devTypeLookup;


    public DevTypeCapabilityChecker(DevTypeLookup devTypeLookup)
    {
        _devTypeLookup = devTypeLookup;
    }

    public bool HasRequiredCapabilities(Guid devTypeId)
    {
        var g = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (g == null)
        {
            return false;
        }
        // Both bits must be set, so a type carrying only one of the two raw flag values yields
        // false.
        return g.Capabilities.HasFlag((DevType_Capabilities)64) && g.Capabilities.HasFlag((DevType_Capabilities)16);
    }

    public bool HasCapability2(Guid devTypeId)
    {
        var g = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (g == null)
        {
            return false;
        }
        return g.Capabilities.HasFlag((DevType_Capabilities)2);
    }

    public bool HasCapability1048576(Guid devTypeId)
    {
        var g = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (g == null)
        {
            return false;
        }
        return g.Capabilities.HasFlag(DevType_Capabilities.CapabilitySupportsVpmdSpecificParams);
    }

    public bool HasCapability128(Guid devTypeId)
    {
        var g = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (g == null)
        {
            return false;
        }
        // Tests for a nonzero intersection instead of calling HasFlag, so any bit of the named
        // flag being set counts as true.
        return (g.Capabilities & DevType_Capabilities.CapabilityAppliesPartialSubscription) != 0;
    }

    public bool HasCapability1(Guid devTypeId)
    {
        var g = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (g == null)
        {
            return false;
        }
        return g.Capabilities.HasFlag((DevType_Capabilities)1);
    }

    public string GetDevTypeModelName(Guid devTypeId)
    {
        var g = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (g == null)
        {
            // Returns an empty string rather than null for an unknown type, so callers can display
            // the result without a null check.
            return string.Empty;
        }

        return g.DevTypeModelName;
    }

    public string GetDevTypeBrandName(Guid devTypeId)
    {
        var g = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (g == null)
        {
            return string.Empty;
        }
        return g.DevTypeBrandName;
    }

    public bool HasCapability2097152(Guid devTypeId)
    {
        var g = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (g == null)
        {
            return false;
        }
        return g.Capabilities.HasFlag(DevType_Capabilities.CapabilitySupportsSupplementalSnapshots);
    }

    public CameraBuiltInAnalystDescription[] GetCameraBuiltInAnalystDescriptions(Guid devTypeId)
    {
        var g = _devTypeLookup.GetDevTypeInfo(devTypeId);
        // The null-conditional folds an unknown type and a type with no descriptions into the same
        // empty-array result.
        if (g?.CameraBuiltInAnalystDescriptions == null)
        {
            return Array.Empty<CameraBuiltInAnalystDescription>();
        }
        return g.CameraBuiltInAnalystDescriptions;
    }
}
