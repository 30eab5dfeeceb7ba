/*
 * Holds wall-camera PTZ parameters whose latitude and longitude stay inside a field of view that
 * narrows as zoom grows. The limit is a line through 80 at zoom 0.3 and 55 at zoom 1, and each
 * angle is clamped to plus or minus that limit.
 */
using System;
using System.Collections.Generic;
using FishEye.LocalDevice;

namespace FishEye.Client.Visualisator.VisualisatorSettings
{
    [Serializable]
    [GardalorSerializable]
    public class WallPtzSettings : BaseDewarpParams
    {
        private const double MinZoom = 0.3;
        private const double MaxZoom = 1;
        private const double FovAtMinZoom = 80;
        private const double FovAtMaxZoom = 55;
        /// <summary>
        /// (55 - 80) / (1 - 0.3), about -35.7 per unit of zoom.
        /// </summary>
        private const double FovPerZoom = (FovAtMaxZoom - FovAtMinZoom) / (MaxZoom - MinZoom);

        private double MaxFov
        {
            get
            {
                return GetFov(Zoom);
            }
        }

        private double MinFov
        {
            get
            {
                return -GetFov(Zoom);
            }
        }

        public double Latitude
        {
            get { return Theta; }
            set { Theta = SetVal(value, MinFov, MaxFov); }
        }

        public double Longitude
        {
            get { return Phi; }
            set { Phi = SetVal(value, MinFov, MaxFov); }
        }

        /// <summary>
        /// Clamps zoom to [0.3, 1], then re-assigns both angles so they are clamped against the
        /// limit for the new zoom.
        /// </summary>
        public double IncorrectZoom
        {
            get { return Zoom; }
            set
            {
                Zoom = SetVal(value, MinZoom, MaxZoom);
                Latitude = Theta;
                Longitude = Phi;
            }
        }

        public override List<FishEyeCameraPosition> AppropriatePositions
        {
            get { return new List<FishEyeCameraPosition> { FishEyeCameraPosition.Wall }; }
        }

        /// <summary>
        /// Copies the stored fields directly, so no clamping is applied to the copy.
        /// </summary>
        public override object Clone()
        {
            return new WallPtzSettings
            {
                Center = Center,
                Phi = Phi,
                Radius = Radius,
                Theta = Theta,
                Zoom = Zoom,
                CameraPosition = CameraPosition
            };
        }

        public static WallPtzSettings DefaultSettings()
        {
            // Zoom is assigned directly here, skipping the clamp done by IncorrectZoom.
            return new WallPtzSettings
            {
                Latitude = 0,
                Longitude = 0,
                Zoom = 0.8,
                Radius = FishEyeSettings.DefaultSettings().FishEyeRadius,
                Center = FishEyeSettings.DefaultSettings().ViewCenter,
                CameraPosition = FishEyeSettings.DefaultSettings().CameraPosition
            };

        }

        private static double SetVal(double proposalVal, double minVal, double maxVal)
        {
            if (proposalVal > maxVal)
                return maxVal;

            if (proposalVal < minVal)
                return minVal;

            return proposalVal;
        }

        private static double GetFov(double zoom)
        {
            // For zoom 0.8: -35.7 × 0.8 + (80 + 10.7) ≈ 62.1, so the angles are held within about
            // ±62.1.
            return FovPerZoom * zoom + (FovAtMinZoom - FovPerZoom * MinZoom);
        }
    }
}
