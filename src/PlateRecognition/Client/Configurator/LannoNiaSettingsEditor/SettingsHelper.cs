/*
 * Imports LannoNia channel settings from an XML configuration file. UpdateChannelSettingsFromFile
 * loads the document and finds the VideoChannel whose ChannelName carries this channel's Guid. If
 * one is found, it rebuilds CheckedCountries from enabled models' stencils that have a positive
 * weight. It then reads individual settings under that channel's inner Id, and changes each
 * setting only when its node and attribute are present. The helpers query
 * /Kernel/VideoChannels/VideoChannel[@Id='id']/path and parse floats with the invariant culture.
 */
using PlateRecognition.Common.CountryParsing;
using PlateRecognition.Common.Settings.LannoNia;
using System;

using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;

namespace PlateRecognition.Client.Configurator.LannoNiaSettingsEditor
{
    internal class SettingsHelper
    {
        public SettingsHelper(Guid channelId)
        {
            _channelId = channelId;
        }

        public void UpdateChannelSettingsFromFile(LannoNiaChannelSettings channelSettings, string path)
        {
            var doc = new XmlDocument();
            // Load throws if the file is missing or is not well-formed XML; nothing here catches
            // it.
            doc.Load(path);

            var channelNode = GetChannelNode(doc, _channelId);

            // When no channel matches, nothing is changed, not even the countries.
            if (channelNode == null)
                return;

            // Countries are read from the document-wide Models section, not from the matched
            // channel node.
            UpdateCountries(doc, channelSettings);

            var innerId = channelNode.Attributes?["Id"]?.Value;

            // val is written only when a value is found, and each setter below is guarded by the
            // same success flag.
            int val = 0;

            // Convert.ToInt32 uses the current culture and throws FormatException on non-numeric
            // text; the exception is not caught.
            if (ParseIntSettingValue(doc, innerId, @"ProcessUnit/DecisionMaking/MinDecisionFrames", ref val))
                channelSettings.MinDecisionFrames = val;

            if (ParseIntSettingValue(doc, innerId, @"ProcessUnit/Composite/MaxAllowedUnrecognizedChars", ref val))
                channelSettings.UnrecognizedSymbolsMaxCount = val;

            string motionDetectorEnabled = GetSettingValue(doc, innerId, @"ProcessUnit/MotionDetectMethod");
            if (motionDetectorEnabled != null)
                channelSettings.IsMotionDetectorEnabled = motionDetectorEnabled == "VideoProcessing";

            string decisionKeepTimeout = GetSettingValue(doc, innerId, @"ProcessUnit/DecisionKeepTimeout");
            if (decisionKeepTimeout != null)
            {
                // Only the first run of digits is read, as seconds. "30s" gives 30 seconds, but
                // "00:01:30" gives 0.
                var timeSpan = ParseTimeSpanSettingValue(decisionKeepTimeout);
                // A zero result is treated like a missing value, so it never overwrites the
                // current setting.
                if (timeSpan != TimeSpan.Zero)
                    channelSettings.SupressIdenticalDecisionTimeS = (int)timeSpan.TotalSeconds;
            }

            string getNextDecisionSetting = GetSettingValue(doc, innerId, @"ProcessUnit/BlockByPrevDecisionMode");
            if (getNextDecisionSetting != null)
            {
                // Only the exact values "Last" and "First" change the flags; any other value
                // leaves both flags as they were.
                if (getNextDecisionSetting == "Last")
                {
                    channelSettings.IsSupressIdenticalDecisionOfLastPlate = true;
                    channelSettings.IsSupressIdenticalDecisionOfFirstPlate = false;
                }
                if (getNextDecisionSetting == "First")
                {
                    channelSettings.IsSupressIdenticalDecisionOfLastPlate = false;
                    channelSettings.IsSupressIdenticalDecisionOfFirstPlate = true;
                }
            }

            var roi = GetRoiSettingValue(doc, innerId, @"ProcessUnit/Convenient/Roi");
            // Rect.Empty marks a missing ROI node or a point count other than four.
            if (roi != Rect.Empty)
                channelSettings.RecognitionArea = roi;

            float val1 = 0, val2 = 0;
            // Width and height must both be present; the && stops at the first missing one, and
            // the size is then left unchanged. val1 and val2 are reused for the second size.
            if (ParseFloatSettingValue(doc, innerId, @"ProcessUnit/Convenient/RealPlateSize1", ref val1, @"Width") &&
                ParseFloatSettingValue(doc, innerId, @"ProcessUnit/Convenient/RealPlateSize1", ref val2, @"Height"))
                channelSettings.MinPlateSize = new Size(val1, val2);

            if (ParseFloatSettingValue(doc, innerId, @"ProcessUnit/Convenient/RealPlateSize2", ref val1, @"Width") &&
                ParseFloatSettingValue(doc, innerId, @"ProcessUnit/Convenient/RealPlateSize2", ref val2, @"Height"))
                channelSettings.MaxPlateSize = new Size(val1, val2);

            string makeUnrecogDecisionByMotion = GetSettingValue(doc, innerId,
                @"ProcessUnit/DecisionMaking/MakeUnrecogDecisionByMotion");
            if (makeUnrecogDecisionByMotion != null)
                channelSettings.MakeUnrecogDecisionByMotion = makeUnrecogDecisionByMotion.ToLower() == "true";

            int numFrames = 0;
            if (ParseIntSettingValue(doc, innerId, @"ProcessUnit/DecisionMaking/MinUnrecogDecisionFrames", ref numFrames))
                channelSettings.MinUnrecogDecisionFrames = numFrames;
        }

        /// <summary>
        /// Replaces CheckedCountries with a map from model Id to the stencil Ids of enabled models
        /// that have a positive weight.
        /// </summary>
        private void UpdateCountries(XmlDocument doc, LannoNiaChannelSettings channelSettings)
        {
            List<string> modelNames = new List<string>();
            XmlNodeList modelNodes = doc.SelectNodes(@"/Kernel/Models/Model");

            if (modelNodes == null)
                return;

            // CheckedCountries must be non-null here. It is emptied before it is repopulated, so
            // countries absent from the file are dropped.
            channelSettings.CheckedCountries.Clear();

            foreach (XmlNode modelNode in modelNodes)
            {
                // A model without an Id attribute adds a null name.
                modelNames.Add(modelNode.Attributes?.GetNamedItem("Id")?.Value);
            }

            foreach (string name in modelNames)
            {
                // The Value attribute of IsEnabled is compared case-insensitively against "true".
                string isEnabled = doc.SelectSingleNode(string.Format(@"/Kernel/Models/Model[@Id='{0}']/IsEnabled", name))?.Attributes?.GetNamedItem("Value")?.Value?.ToLower();
                if (isEnabled == "true")
                {
                    XmlNode stencilNode = doc.SelectSingleNode(string.Format(@"/Kernel/Models/Model[@Id='{0}']/Stencils", name));

                    if (stencilNode != null)
                    {
                        foreach (XmlNode node in stencilNode.ChildNodes)
                        {
                            var id = node?.Attributes?.GetNamedItem("Id")?.Value;
                            var weightStr = node?.Attributes?.GetNamedItem("Weight")?.Value;
                            float weight = 0;

                            try
                            {
                                // A missing Weight attribute converts to 0 and is skipped below;
                                // text that cannot be parsed skips just that stencil.
                                weight = Convert.ToSingle(weightStr, CultureInfo.InvariantCulture);
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                            // For example, stencils A with weight 0.5 and B with weight 0 list
                            // only A.
                            if (weight > 0)
                            {
                                // A model key is added only with its first positive stencil, so
                                // enabled models without one do not appear.
                                if (!channelSettings.CheckedCountries.ContainsKey(name))
                                    channelSettings.CheckedCountries.Add(name, new List<string>());

                                // A stencil without an Id adds null, and repeated Ids are added
                                // again.
                                channelSettings.CheckedCountries[name].Add(id);
                            }
                        }
                    }
                }
            }
        }

        #region Settings Parsing Helpers

        /// <summary>
        /// Reads the ROI as a list of point nodes and builds a rectangle from the first and third
        /// points.
        /// </summary>
        private static Rect GetRoiSettingValue(XmlDocument doc, string channelInnerId, string settingPath)
        {
            var roiNode = doc.SelectSingleNode(String.Format(@"/Kernel/VideoChannels/VideoChannel[@Id='{0}']/{1}", channelInnerId, settingPath));
            if (roiNode == null)
                return Rect.Empty;
            List<Point> points = new List<Point>();

            foreach (XmlNode ptNode in roiNode.ChildNodes)
            {
                // Each point node must carry both X and Y; a missing attribute makes .Value throw.
                var xVal = ptNode.Attributes?["X"].Value;
                var yVal = ptNode.Attributes?["Y"].Value;
                float x = Convert.ToSingle(xVal, CultureInfo.InvariantCulture);
                float y = Convert.ToSingle(yVal, CultureInfo.InvariantCulture);
                points.Add(new Point(x, y));
            }
            // Exactly four points are required. For example, (10,20), (110,20), (110,80), (10,80)
            // gives x=10, y=20, width 100 and height 60. If the third point lies left of or above
            // the first, the negative Size throws ArgumentException.
            if (points.Count != 4)
                return Rect.Empty;
            return new Rect(points[0], new Size(points[2].X - points[0].X, points[2].Y - points[0].Y));
        }

        private static TimeSpan ParseTimeSpanSettingValue(string settingValue)
        {
            Regex regexCaptcha = new Regex(@"\d+", RegexOptions.IgnoreCase);
            MatchCollection matches = regexCaptcha.Matches(settingValue);
            if (matches.Count > 0)
                return TimeSpan.FromSeconds(Convert.ToInt32(matches[0].Value));
            return TimeSpan.Zero;
        }

        /// <summary>
        /// val is only written when the attribute is found, so callers keep their previous value on
        /// false.
        /// </summary>
        private static bool ParseIntSettingValue(XmlDocument doc, string channelInnerId, string settingPath, ref int val, string attrName = @"Value")
        {
            var strVal = GetSettingValue(doc, channelInnerId, settingPath, attrName);
            if (strVal != null)
            {
                val = Convert.ToInt32(strVal);
                return true;
            }
            return false;
        }

        private static bool ParseFloatSettingValue(XmlDocument doc, string channelInnerId, string settingPath, ref float val, string attrName = @"Value")
        {
            var strVal = GetSettingValue(doc, channelInnerId, settingPath, attrName);
            if (strVal != null)
            {
                // With the invariant culture, "1.5" parses the same on any machine locale.
                val = Convert.ToSingle(strVal, CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }

        private static string GetSettingValue(XmlDocument doc, string channelInnerId, string settingPath, string attrName = @"Value")
        {
            // Returns null when either the node or the named attribute is missing.
            return doc.SelectSingleNode(String.Format(@"/Kernel/VideoChannels/VideoChannel[@Id='{0}']/{1}", channelInnerId, settingPath))?.Attributes?[attrName]?.Value;
        }

        /// <summary>
        /// Returns the first VideoChannel element, at any depth, that has a ChannelName child whose
        /// Value yields this Guid as its second underscore-separated part. For example,
        /// "Camera_guid" has the guid in part 1.
        /// </summary>
        private static XmlNode GetChannelNode(XmlDocument doc, Guid channelId)
        {
            XmlElement root = doc.DocumentElement;
            try
            {
                foreach (XmlNode node in root.GetElementsByTagName("VideoChannel"))
                {
                    foreach (XmlNode ch in node.ChildNodes)
                    {
                        if (ch.Name == "ChannelName")
                        {
                            var parts = ch.Attributes?.GetNamedItem("Value")?.Value?.Split('_');
                            Guid guid;
                            // TryParse returns false instead of throwing, so a malformed name does
                            // not match and the search moves on.
                            if (parts != null && parts.Length > 1 && Guid.TryParse(parts[1], out guid) && guid == channelId)
                                return node;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A malformed ChannelName is skipped; any other error stops the search and
                // returns null.
                return null;
            }
            return null;
        }

        #endregion

        private readonly Guid _channelId;
    }
}
