/*
 * Dewarp parameters for a wall-mounted camera's panorama. Its setter clamps Theta to [-55, 55].
 * Defaults start at Theta -30 with the Wall position, and Wall is the only supported position.
 */
using System;
using System.Collections.Generic;

namespace FishEye
{
    [Serializable, GardalorSerializable]
    public class WallPanoramaSettings : BaseDewarpParams
    {
        private const double MaxTheta = 55;
        private const double MinTheta = -55;
        private const double ThetaNorm = -30;

        public double IncorrectTheta
        {
            get { return Theta; }
            set
            {
                // Out-of-range values are clamped rather than rejected, and NaN fails both tests
                // and is stored as is.
                if (value > MaxTheta)
                {
                    Theta = MaxTheta;
                    return;
                }

                if (value < MinTheta)
                {
                    Theta = MinTheta;
                    return;
                }

                Theta = value;
            }
        }

        public static WallPanoramaSettings DefaultSettings()
        {
            return new WallPanoramaSettings()
            {
                Theta = ThetaNorm,
                Phi = FishEyeSettings.DefaultSettings().Angle0,
                Radius = FishEyeSettings.DefaultSettings().FishEyeRadius,
                Center = FishEyeSettings.DefaultSettings().ViewCenter,
                CameraPosition = FishEyeCameraPosition.Wall
            };
        }

        public override object Clone()
        {
            return new WallPanoramaSettings()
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
                return new List<FishEyeCameraPosition>() { FishEyeCameraPosition.Wall };
            }
        }
    }
}
