/*
 * Dewarp parameters for the four-view mode: defaults from the server-side FishEyeSettings, a copy
 * of all six fields, and the supported camera positions.
 */
using System;
using System.Collections.Generic;

namespace FishEye
{
    [Serializable, GardalorSerializable]
    public class QuadViewSettings : BaseDewarpParams
    {
        public static QuadViewSettings DefaultSettings()
        {
            // Theta and Zoom are left at 0; BaseDewarpParams replaces those zeros with 45 and 0.4
            // only when an instance is deserialized, not here.
            return new QuadViewSettings()
            {
                Phi = FishEyeSettings.DefaultSettings().Angle0,
                Radius = FishEyeSettings.DefaultSettings().FishEyeRadius,
                Center = FishEyeSettings.DefaultSettings().ViewCenter,
                CameraPosition = FishEyeSettings.DefaultSettings().CameraPosition
            };
        }

        public override object Clone()
        {
            return new QuadViewSettings()
            {
                Center = Center,
                Phi = Phi,
                Radius = Radius,
                Theta = Theta,
                Zoom = Zoom,
                CameraPosition = CameraPosition
            };
        }

        public override List<FishEyeCameraPosition> AppropriatePositions
        {
            get
            {
                // Only Ceiling and Floor are supported, and a new list is built on each call.
                return new List<FishEyeCameraPosition>() { FishEyeCameraPosition.Ceiling, FishEyeCameraPosition.Floor };
            }
        }


    }
}
