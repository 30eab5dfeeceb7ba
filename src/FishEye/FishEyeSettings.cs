/*
 * Holds the fish-eye warp parameters, namely a view center, a radius, a base angle and the camera
 * mounting, each behind a plain get/set property. The class is marked serializable; the copy
 * constructor duplicates an instance, and DefaultSettings builds a centered setup with the camera
 * on the floor.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;

namespace FishEye
{
    [Serializable]
    [GardalorSerializable]
    public class FishEyeSettings
    {
        Point _warpViewCenterRel;
        double _warpRadiusRel;
        double _angle0;
        /// <summary>
        /// Optional, so serialized data without this field still loads; such data then gets the
        /// enum default, Ceiling, rather than the Floor chosen in DefaultSettings.
        /// </summary>
        [OptionalField] FishEyeCameraPosition _cameraPosition;

        public Point ViewCenter { get { return _warpViewCenterRel; } set { _warpViewCenterRel = value; } }
        public double FishEyeRadius { get { return _warpRadiusRel; } set { _warpRadiusRel = value; } }
        public double Angle0 { get { return _angle0; } set { _angle0 = value; } }
        public FishEyeCameraPosition CameraPosition { get { return _cameraPosition; } set { _cameraPosition = value; } }

        public FishEyeSettings() { }

        public FishEyeSettings(FishEyeSettings oldSettings)
        {
            // A null oldSettings throws NullReferenceException here.
            _warpViewCenterRel = oldSettings._warpViewCenterRel;
            _warpRadiusRel = oldSettings.FishEyeRadius;
            _angle0 = oldSettings.Angle0;
            _cameraPosition = oldSettings.CameraPosition;
        }

        public static FishEyeSettings DefaultSettings()
        {
            return new FishEyeSettings {
                _warpRadiusRel = 0.45,
                _angle0 = 45,
                _warpViewCenterRel = new Point(0.5,0.5),
                _cameraPosition = FishEyeCameraPosition.Floor
            };
        }
    }
}
