/*
 * Serializable detector options: whether to look for smoke, whether to look for fire, and which
 * detection library to run. A bare constructor gives both flags false and FireLogicKonst, the
 * enum's zero value, since that field has no initializer. GetDefaultSettings turns both flags on
 * and picks FireLogicYastr, so the two starting points differ.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace SmokeFireDetectorLogic
{
    [Serializable]
    [GardalorSerializable]
    public class SmokeFireDetectorSettings
    {
        [OptionalField] private bool _detectSmoke = false;
        [OptionalField] private bool _detectFire = false;
        [OptionalField] private FireLogicType _fireLogicType;
        
        public bool DetectSmoke
        {
            get => _detectSmoke;
            set => _detectSmoke = value;
        }

        public bool DetectFire
        {
            get => _detectFire;
            set => _detectFire = value;
        }

        public FireLogicType FireLogicType
        {
            get => _fireLogicType;
            set => _fireLogicType = value; 
        }
        
        [NotNull]
        public static SmokeFireDetectorSettings GetDefaultSettings()
        {
            return new SmokeFireDetectorSettings
            {
                _detectSmoke = true,
                _detectFire = true,
                _fireLogicType = FireLogicType.FireLogicYastr
            };
        }
    }
}
