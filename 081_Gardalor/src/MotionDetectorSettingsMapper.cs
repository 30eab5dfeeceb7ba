/*
 * Maps motion detector settings between a SecChannel and RestMotionDetectorSettings in both
 * directions. Reading derives the REST flags from the channel's config mode and analysis flags,
 * and copies zones. In simple mode, the first zone is given the channel-level minimum object size.
 * Writing first moves the channel into MD mode, then applies each supplied flag with rules that
 * keep the I-frame, custom FPS and optimized modes consistent. It then syncs zones by id and
 * rejects built-in camera detection when no stream registration for the device type advertises
 * camera MD.
 */
using System;
using System.Linq;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Gardalor.Rest.Exceptions;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using static Localization.Strings.Configurator;
using Localization;

public class MotionDetectorSettingsMapper
{
    public RestMotionDetectorSettings ToRestMotionDetectorSettings(SecChannel secChannel)
    {
        var result = new RestMotionDetectorSettings
        {
            BuildInCameraDetectorEnabled = secChannel.IsCamMDEnabled,
            GenerationOfEventMotionStartAndEndEnabled = secChannel.MotionStartEndEventEnabled,
            DetectOnlyIndependentFrames = (secChannel.MdConfigMode == MdConfigModes.MDCM_MD) && secChannel.IsUseOprimizedAnalyzeTemp && secChannel.UseOnlyIFrame,
            CustomFpsEnabled = (secChannel.MdConfigMode == MdConfigModes.MDCM_MD) && !secChannel.IsUseOprimizedAnalyzeTemp && secChannel.IsUseAnalyzeTemp,
            CustomFpsValue = secChannel.AnalyzeTemp,
            Zones = secChannel.Zones.Select(CreateRestMotionDetectorZone).ToList()
        };
        FixRestZonesUpgrade25(secChannel, result);
        return result;
    }

    /// <summary>
    /// In simple mode the minimum object size is stored on the channel rather than per zone, so the
    /// first REST zone shows the channel values. With no zones, nothing is changed.
    /// </summary>
    private static void FixRestZonesUpgrade25(SecChannel secChannel, RestMotionDetectorSettings r)
    {
        if (secChannel.MdConfigMode != MdConfigModes.MDCM_SIMPLE)
        {
            return;
        }
        if (r.Zones.Count <= 0)
        {
            return;
        }
        r.Zones[0].MinObjHeight = secChannel.MinObjHeight;
        r.Zones[0].MinObjWidth = secChannel.MinObjWidth;
    }

    /// <summary>
    /// Switches any non-MD channel to MD mode in optimized-analysis form, with I-frame and custom
    /// FPS off. It removes every existing zone, iterating over a ToList copy so that removal does
    /// not alter the sequence being walked. It then adds a single zone numbered 1 that carries the
    /// channel-level minimum object size.
    /// </summary>
    private void MakeZonesUpgrade25(SecChannel secChannel)
    {
        if (secChannel.MdConfigMode == MdConfigModes.MDCM_MD)
        {
            return;
        }
        secChannel.MdConfigMode = MdConfigModes.MDCM_MD;
        secChannel.IsUseOprimizedAnalyzeTemp = true;
        secChannel.UseOnlyIFrame = false;
        secChannel.IsUseAnalyzeTemp = false;
        foreach (var oz in secChannel.Zones.ToList())
        {
            secChannel.RemoveZone(oz);
        }
        MDZoneDef mdZone = new MDZoneDef
        {
            Name = String.Format(ChannelSettingsEditor.ZoneDefaultName, 1),
            MinObjWidth = secChannel.MinObjWidth,
            MinObjHeight = secChannel.MinObjHeight
        };
        secChannel.AddZone(mdZone);
    }

    /// <summary>
    /// Null properties in settings leave the channel value untouched. The flag blocks run in order,
    /// so if both DetectOnlyIndependentFrames and CustomFpsEnabled are true, custom FPS wins:
    /// UseOnlyIFrame and the optimized flag are set first, then cleared again by the custom FPS
    /// block.
    /// </summary>
    public void ModifySecChannel(SecChannel secChannel, RestMotionDetectorSettings settings)
    {
        MakeZonesUpgrade25(secChannel);
        if(settings.BuildInCameraDetectorEnabled.HasValue)
        {
            secChannel.IsCamMDEnabled = settings.BuildInCameraDetectorEnabled.Value;
        }
        if(settings.GenerationOfEventMotionStartAndEndEnabled.HasValue)
        {
            secChannel.MotionStartEndEventEnabled = settings.GenerationOfEventMotionStartAndEndEnabled.Value;
        }
        if (settings.DetectOnlyIndependentFrames.HasValue)
        {
            secChannel.UseOnlyIFrame = settings.DetectOnlyIndependentFrames.Value;
            if (settings.DetectOnlyIndependentFrames == true)
            {
                secChannel.IsUseOprimizedAnalyzeTemp = true;
                secChannel.IsUseAnalyzeTemp = false;
            }
        }
        if (settings.CustomFpsEnabled.HasValue)
        {
            secChannel.IsUseAnalyzeTemp = settings.CustomFpsEnabled.Value;
            if (settings.CustomFpsEnabled == true)
            {
                secChannel.IsUseOprimizedAnalyzeTemp = false;
                secChannel.UseOnlyIFrame = false;
            }
        }
        // Values below LogicConstants.TimeoutDefaults.DefaultCount are raised to it instead of
        // being rejected.
        if (settings.CustomFpsValue.HasValue)
        {
            int newValue = settings.CustomFpsValue.Value;
            if(newValue<LogicConstants.TimeoutDefaults.DefaultCount)
            {
                newValue = LogicConstants.TimeoutDefaults.DefaultCount;
            }
            secChannel.AnalyzeTemp = newValue;
        }
        // If neither I-frame-only nor custom FPS remains on, the channel falls back to optimized
        // mode, so one of the three modes is always selected.
        if(!secChannel.UseOnlyIFrame && !secChannel.IsUseAnalyzeTemp)
        {
            secChannel.IsUseOprimizedAnalyzeTemp = true;
            secChannel.UseOnlyIFrame = false;
            secChannel.IsUseAnalyzeTemp = false;
        }
        ModifyZones(secChannel, settings);
        // Runs after all changes above have been applied to secChannel, so a RestParsingException
        // thrown here leaves those changes in place on the channel object.
        CheckAndRepairProblems(secChannel, settings);
    }

    private void CheckAndRepairProblems(SecChannel secChannel, RestMotionDetectorSettings settings)
    {
        bool SupportsCameraMd = false;
        // Camera MD counts as supported if any registered stream for the channel's device type has
        // the CAMERA_MD flag.
        foreach (MediaStream_RegInfo mediaStreamRegInfo in AnalystSource.GetInstance().RtfrReferences[secChannel.DevTypeId].Values)
        {
            if (mediaStreamRegInfo.Capabilities.SupportedStreamTypes.HasFlag(GardalorStreamClassCapabilities.CAMERA_MD))
            {
                SupportsCameraMd = true;
            }
        }
        // Without support, an explicit request to enable camera MD is rejected. An already-enabled
        // camera MD that was not requested is switched off, together with the motion detector.
        if(!SupportsCameraMd)
        {
            if (settings.BuildInCameraDetectorEnabled == true)
            {
                throw new RestParsingException(String.Format("value of {0} is incorrect", nameof(settings.BuildInCameraDetectorEnabled)));
            }
            if(secChannel.IsCamMDEnabled)
            {
                secChannel.IsCamMDEnabled = false;
                secChannel.IsMotionDetectorEnabled = false;
            }
        }
    }

    /// <summary>
    /// A null zone list keeps the existing zones, while an empty list removes them all. Removal
    /// runs before the updates so that new zones get names numbered after the surviving zones.
    /// </summary>
    private void ModifyZones(SecChannel secChannel, RestMotionDetectorSettings settings)
    {
        if (settings.Zones == null)
        {
            return;
        }
        RemoveMissingZones(secChannel, settings);
        settings.Zones.ForEach(c => ModifySecChannel(secChannel, c));
    }

    private void RemoveMissingZones(SecChannel secChannel, RestMotionDetectorSettings settings)
    {
        // A zone survives only if some requested zone has the same id. ToList snapshots the
        // matches before any removal.
        var missingZones = secChannel.Zones.Where(zoneDef => settings.Zones.All(c => c.Id != zoneDef.ZoneId)).ToList();
        missingZones.ForEach(secChannel.RemoveZone);
    }

    private RestMotionDetectorZone CreateRestMotionDetectorZone(MDZoneDef zoneOld)
    {
        return new RestMotionDetectorZone
                    {
                        Id = zoneOld.ZoneId,
                        Name = zoneOld.Name,
                        MinObjHeight = zoneOld.MinObjHeight,
                        MinObjWidth = zoneOld.MinObjWidth,
                    };
    }

    /// <summary>
    /// An empty id marks a new zone and is replaced with a fresh Guid written back into the request
    /// object. An id that matches no existing zone also creates a new zone with that id. A blank
    /// name leaves the existing name unchanged.
    /// </summary>
    private void ModifySecChannel(SecChannel secChannel, RestMotionDetectorZone restZone)
    {
        if (restZone.Id == Guid.Empty)
        {
            restZone.Id = Guid.NewGuid();          
        }
        MDZoneDef existsZone = secChannel.Zones.FirstOrDefault(def => def.ZoneId == restZone.Id);
        if (existsZone == null)
        {
            CreateNewZoneInSecChannel(secChannel, restZone);
            return;
        }
        if (!string.IsNullOrEmpty(restZone.Name))
        {
            existsZone.Name = restZone.Name;
        }
        if(restZone.MinObjHeight.HasValue)
        {
            float minObjHeight = restZone.MinObjHeight.Value;
            // Bounds are inclusive: 0 and 1 are accepted, while 1.2 or -0.1 throws. Zones
            // processed before the failing one have already been changed.
            if( minObjHeight < 0f || minObjHeight > 1f)
            {
                throw new RestParsingException(string.Format("value of {0} should be from 0 to 1", nameof(minObjHeight)));
            }
            existsZone.MinObjHeight = minObjHeight;
        }
        if (restZone.MinObjWidth.HasValue)
        {
            float minObjWidth = restZone.MinObjWidth.Value;
            if (minObjWidth < 0f || minObjWidth > 1f)
            {
                throw new RestParsingException(string.Format("value of {0} should be from 0 to 1", nameof(minObjWidth)));
            }
            existsZone.MinObjWidth = minObjWidth;
        }
    }

    private void CreateNewZoneInSecChannel(SecChannel secChannel, RestMotionDetectorZone restZone)
    {
        MDZoneDef zoneDef = new MDZoneDef(restZone.Id)
                    {
                        Name = string.IsNullOrWhiteSpace(restZone.Name) ? GenerateNewZoneName(secChannel) : restZone.Name
                    };
        if (restZone.MinObjHeight.HasValue)
        {
            float minObjHeight = restZone.MinObjHeight.Value;
            if (minObjHeight < 0f || minObjHeight > 1f)
            {
                throw new RestParsingException(string.Format("value of {0} should be from 0 to 1", nameof(minObjHeight)));
            }
            zoneDef.MinObjHeight = minObjHeight;
        }
        if (restZone.MinObjWidth.HasValue)
        {
            float minObjWidth = restZone.MinObjWidth.Value;
            if (minObjWidth < 0f || minObjWidth > 1f)
            {
                throw new RestParsingException(string.Format("value of {0} should be from 0 to 1", nameof(minObjWidth)));
            }
            zoneDef.MinObjWidth = minObjWidth;
        }
        secChannel.AddZone(zoneDef);
    }

    private static string GenerateNewZoneName(SecChannel secChannel)
    {
        // Numbers the name from the current zone count, so a channel holding 2 zones gives the new
        // zone number 3.
        int zoneNumber = secChannel.Zones.Count() + 1;
        return string.Format(ChannelSettingsEditor.ZoneDefaultName, zoneNumber);
    }
}
