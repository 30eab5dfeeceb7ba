/*
 * Applies tuning values from an XML-serialized ChannelSettings file to existing channel settings,
 * and checks from the client whether a channel's remote database is reachable.
 * SetDynamicParamsFromFile deserializes the whole file but copies only selected members. It treats
 * sentinel or non-positive values as "leave as is" and logs what it applied.
 * CheckFirebirdConnection sends a check command through the client tool set to the first
 * recognition engine and reads a boolean reply for that one channel.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Gardalor;
using AutoVPRSPlugin;
using PlateRecognition.Commands;
using PlateRecognition.Common;

namespace PlateRecognition.Settings.Vit.Settings
{
    public static class CommonSettingProcessor
    {
        /// <summary>
        /// Returns true when the file was read and applied, and false when it is absent or reading
        /// fails. settings is changed in place; the ref is never reassigned.
        /// </summary>
        public static bool SetDynamicParamsFromFile(ref ChannelSettings settings, string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }
            ChannelSettings loadedSettings;
            XmlSerializer serializer;
            string strInfo;
            try
            {
                serializer = new XmlSerializer(typeof(ChannelSettings));
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    loadedSettings = (ChannelSettings) serializer.Deserialize(stream);
                    stream.Close();
                }

                strInfo = "Apply dynamic settings from ChannelSettings.xml: ";

                // For these three timing values, -1 in the file means "keep the current value".
                // Any other number, including 0, is applied.
                if (loadedSettings.DynamicOutputTimeout != -1)
                {
                    settings.DynamicOutputTimeout = loadedSettings.DynamicOutputTimeout;
                    strInfo += "DynamicOutputTimeout: " + loadedSettings.DynamicOutputTimeout + "   ";
                }

                if (loadedSettings.DynamicDurationWithoutAccess != -1)
                {
                    settings.DynamicDurationWithoutAccess = loadedSettings.DynamicDurationWithoutAccess;
                    strInfo += "DynamicDurationWithoutAccess: " + loadedSettings.DynamicDurationWithoutAccess + "   ";
                }

                if (loadedSettings.DynamicComparableTimeMax != -1)
                {
                    settings.DynamicComparableTimeMax = loadedSettings.DynamicComparableTimeMax;
                    strInfo += "DynamicComparableTimeMax: " + loadedSettings.DynamicComparableTimeMax + "   ";
                }

                // Only true is applied, so the file can switch this on but never off.
                if (loadedSettings.PlateExtraAngleAnalise != false)
                {
                    settings.PlateExtraAngleAnalise = loadedSettings.PlateExtraAngleAnalise;
                    strInfo += "PlateExtraAngleAnalise: " + loadedSettings.PlateExtraAngleAnalise + "   ";
                }

                // Scale factors, pixel size limits and the threshold are applied only when
                // positive; 0 or a negative value keeps the current one.
                if (loadedSettings.PlateScaleFactorWidth > 0)
                {
                    settings.PlateScaleFactorWidth = loadedSettings.PlateScaleFactorWidth;
                    strInfo += "PlateScaleFactorWidth:" + loadedSettings.PlateScaleFactorWidth + "   ";
                }

                if (loadedSettings.PlateScaleFactorHeight > 0)
                {
                    settings.PlateScaleFactorHeight = loadedSettings.PlateScaleFactorHeight;
                    strInfo += "PlateScaleFactorHeight:" + loadedSettings.PlateScaleFactorHeight + "   ";
                }

                if (loadedSettings.PlatePixSizeMin > 0)
                {
                    settings.PlatePixSizeMin = loadedSettings.PlatePixSizeMin;
                    strInfo += "PlatePixSizeMin:" + loadedSettings.PlatePixSizeMin + "   ";
                }

                if (loadedSettings.PlatePixSizeMax > 0)
                {
                    settings.PlatePixSizeMax = loadedSettings.PlatePixSizeMax;
                    strInfo += "PlatePixSizeMax:" + loadedSettings.PlatePixSizeMax + "   ";
                }

                if (loadedSettings.ImageThreshold > 0)
                {
                    settings.ImageThreshold = loadedSettings.ImageThreshold;
                    strInfo += "ImageThreshold:" + loadedSettings.ImageThreshold + "   ";
                }

                // These two are copied without any check, whatever value the loaded object holds.
                settings.DynamicOutputFrameCount = loadedSettings.DynamicOutputFrameCount;
                strInfo += "DynamicOutputFrameCount: " + loadedSettings.DynamicOutputFrameCount + "   ";

                settings.DynamicComparableSymbolsMin = loadedSettings.DynamicComparableSymbolsMin;
                strInfo += "DynamicComparableSymbolsMin: " + loadedSettings.DynamicComparableSymbolsMin + "   ";

                PlateRecognitionCommon.Logger.LogInfo(strInfo);

                return true;
            }
            catch (Exception exc)
            {
                // Any failure to open or parse the file is logged with its path and reported as
                // false.
                PlateRecognitionCommon.Logger.LogError($"Не удалось считать ChannelSettings из файла {filePath}; " + exc);
                return false;
            }
        }
    }

    public static class GeneralSettingsExtention
    {
        /// <summary>
        /// The reply dictionary is keyed by channel id, and only a boxed true for channelId counts
        /// as reachable.
        /// </summary>
        public static async Task<bool> CheckFirebirdConnection(this GeneralSettings settings, IPluginClientToolSet pluginClientToolSet, Guid channelId)
        {
            var cmd = new CheckRemoteDbConnCommand(settings);
            var resultCheckRemoteDb = pluginClientToolSet.SendChannelsCommand(PlateRecognitionCommon.RecognitionEnginesIds[0], new System.Collections.Generic.List<Guid>() { channelId }, cmd);
            // No reply, or no entry for this channel, gives false without logging.
            if (resultCheckRemoteDb == null || !resultCheckRemoteDb.ContainsKey(channelId))
                return false;

            if (resultCheckRemoteDb[channelId] is bool checkRemoteDb && checkRemoteDb)
                return true;

            // A false or non-boolean reply is logged with the settings' IpAddress and Port.
            PlateRecognitionCommon.Logger.LogError($"На удаленном сервере {settings.IpAddress}:{settings.Port} недоступна СУБД Firebird");
            return false;
        }
    }
}
