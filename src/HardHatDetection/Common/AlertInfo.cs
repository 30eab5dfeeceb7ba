/*
 * Holds one alert rule, built through the constructor and exposed through get-only properties. It
 * says which checks raise alerts (hard hat, safety vest, clothes colour), which colours count as
 * allowed, and which zone the rule covers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CommonTools.Algorithms.Tracking;

namespace HardHatDetection.Common
{
    [Serializable]
    [GardalorSerializable]
    public class AlertInfo
    {
        private readonly bool _detectHardHats;

        private readonly bool _detectSafetyVests;

        private readonly bool _detectClothesColor;

        /// <summary>
        /// The list is stored and returned as the caller passed it, not copied, so its contents can
        /// still change after construction.
        /// </summary>
        private readonly List<Color> _clothesColors;

        private readonly AlertZone _alertZone;

        /// <summary>
        /// No argument is validated, so clothesColors and alertZone may be null.
        /// </summary>
        public AlertInfo(bool detectHardHats, bool detectSafetyVests, bool detectClothesColor, List<Color> clothesColors, AlertZone alertZone)
        {
            _detectHardHats = detectHardHats;
            _detectSafetyVests = detectSafetyVests;
            _detectClothesColor = detectClothesColor;
            _clothesColors = clothesColors;
            _alertZone = alertZone;
        }

        public bool DetectHardHats
        {
            get { return _detectHardHats; }
        }

        public bool DetectSafetyVests
        {
            get { return _detectSafetyVests; }
        }

        public bool DetectClothesColor
        {
            get { return _detectClothesColor; }
        }

        public List<Color> ClothesColors
        {
            get { return _clothesColors; }
        }

        public AlertZone AlertZone
        {
            get { return _alertZone; }
        }
    }
}
