/*
 * Controls a camera's zoom and focus through opticssetup.cgi requests sent via an IStringStorage.
 * Create polls the camera once, and each later poll parses name="value" pairs from the reply to
 * set the support flags and to cache normalized zoom and focus positions. ZoomBy and FocusBy add a
 * scaled delta to the cached position, clamp it to [0..1] and send the resulting absolute value.
 * AutoFocus polls again afterwards, so that the cache stays close to what the camera reports.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using Gardalor.RealTimeFrameProviding;

namespace MideDor
{
    /// <summary>
    /// класс, отвечающий за работу оптической системы камеры
    /// </summary>
    class OpticsSetup
    {
        /// <summary>
        /// Polls immediately so that the support flags and cached positions are filled before any
        /// command is sent.
        /// </summary>
        public static OpticsSetup Create(String source, IStringStorage storage)
        {
            var optics = new OpticsSetup(source, storage);
            optics.Poll();

            if (!optics.SupportsZoom && !optics.SupportsFocus)
                Logger.Log("Camera doesn't support optics setup");

            return optics;
        }

        private OpticsSetup(String s, IStringStorage storage)
        {
            _baseUrl = "/axis-cgi/opticssetup.cgi?source=" + s;
            _storage = storage;
        }

        /// <summary>
        /// Clamps to [0..1]: if the cached value is 0.8 and ZoomBy adds 0.3, the setter stores 1
        /// rather than 1.1; a missing value read as -1 is stored as 0.
        /// </summary>
        private double ZoomPosition
        {
            get { return _zoomPosition; }
            set
            {
                // zoom position range is [0..1]
                if (0 > value)
                    _zoomPosition = 0;
                else if (value > 1)
                    _zoomPosition = 1;
                else
                    _zoomPosition = value;
            }
        }

        private double FocusPosition
        {
            get { return _focusPosition; }
            set
            {
                // focus position range is [0..1]
                if (0 > value)
                    _focusPosition = 0;
                else if (value > 1)
                    _focusPosition = 1;
                else
                    _focusPosition = value;
            }
        }

        public bool SupportsZoom
        {
            get { return _supportsZoom; }
            private set { _supportsZoom = value; }
        }

        public bool SupportsFocus
        {
            get { return _supportsFocus; }
            private set { _supportsFocus = value; }
        }

        /// <summary>
        /// запустить автофокус
        /// </summary>
        public void AutoFocus()
        {
            if (!SupportsFocus) return;

            _storage.ReadValue(
                String.Format("{0}&autofocus=perform", _baseUrl));

            // Refreshes the cached focus position after autofocus, because FocusBy adds its delta
            // to that cached value.
            Poll();
        }

        /// <summary>
        /// change zoom value by :delta
        /// </summary>
        /// <param name="delta"></param>
        public void ZoomBy(int delta)
        {
            if (!SupportsZoom) return;

            var normDelta = ToNormDelta(delta);
            // The absolute position is sent, not the delta, so the command is only as accurate as
            // the cached position.
            ZoomPosition += normDelta;

            // Invariant culture keeps a dot as the decimal separator whatever the local culture
            // is.
            var command = String.Format("{0}&azoom={1}",
                _baseUrl,
                ZoomPosition.ToString(CultureInfo.InvariantCulture));

            _storage.Remove(command);
        }

        /// <summary>
        /// change focus value by :delta
        /// </summary>
        /// <param name="delta"></param>
        public void FocusBy(int delta)
        {
            if (!SupportsFocus) return;

            var normDelta = ToNormDelta(delta);
            FocusPosition += normDelta;

            var command = String.Format("{0}&afocus={1}",
                _baseUrl,
                FocusPosition.ToString(CultureInfo.InvariantCulture));

            _storage.Remove(command);
        }

        private static double ToNormDelta(int delta)
        {
            // Hands the delta to RangeMapper2 with the source range -100..100 and the target range
            // -0.5..0.5.
            return RangeMapper2.ToTarget(delta,
                -100, 100,
                -0.5, 0.5);
        }

        private static double FindValue(MatchCollection matches, string valueName)
        {
            // The first match carrying the wanted name wins.
            foreach (Match m in matches)
                if (m.Groups["valueName"].Value == valueName)
                {
                    var text = m.Groups["value"].Value;
                    var value = Double.Parse(text, CultureInfo.InvariantCulture);
                    return value;
                }

            // -1 lies outside [0..1], so Poll treats a missing value as an unsupported feature.
            return -1; // error (no such value)
        }

        /// <summary>
        /// Matches pairs such as zoomPosition="0.25"; only values with one digit before the dot and
        /// at least one after it are found, so a value written as "1" is not matched.
        /// </summary>
        private static readonly Regex ValueRegex = new Regex("(?<valueName>\\w+)=\"(?<value>-?\\d\\.\\d+)\"");

        private void Poll()
        {
            var response = _storage.ReadValue(
                _baseUrl + "&monitor=poll");

            // An empty reply disables both features and leaves the cached positions unchanged.
            if (String.IsNullOrEmpty(response))
            {
                SupportsFocus = false;
                SupportsZoom = false;
                return;
            }

            var matches = ValueRegex.Matches(response);

            var zoom = FindValue(matches, "zoomPosition");
            // A value of -1 marks zoom unsupported; the setter below then clamps the stored
            // position to 0.
            SupportsZoom = zoom >= 0 && zoom <= 1;
            ZoomPosition = zoom;

            var focus = FindValue(matches, "focusPosition");
            SupportsFocus = focus >= 0 && focus <= 1;
            FocusPosition = focus;

        }

        private readonly IStringStorage _storage;
        private readonly string _baseUrl;
        private double _zoomPosition;         // norm zoom position
        private double _focusPosition;        // norm focus position
        private bool _supportsZoom = false;   // has zoom
        private bool _supportsFocus = false;  // has focus
    }
}
