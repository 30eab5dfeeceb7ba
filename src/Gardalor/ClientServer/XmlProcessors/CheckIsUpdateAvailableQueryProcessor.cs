/*
 * Answers an XML query that needs no authentication and reports whether an update matching the
 * caller's bitness, update level and target type exists. ProcessXmlQuery requires the string
 * parameters is_x64 and need_packages, optionally reads package_type, and builds an UpdateType
 * from them. It then puts the result of three AutoUpdateChecker calls into is_exists, adds fixed
 * SDK and protocol version fields and the required OS version, and returns the result. Logging
 * through IFrameLog uses the shared "AutoUpdate" logger and passes messages through unchanged.
 */
namespace Gardalor.ClientServer.XmlProcessors
{
    using Gardalor;
    using System;
    using MacroscopSDK;

    [SerializableAttribute, GardalorSerializableAttribute]
    internal class CheckIsUpdateAvailableQueryProcessor : XmlQueryProcessor, IFrameLog
    {
        private static readonly IMcLogger Logger = LoggerFactory.GetLogger("AutoUpdate");

        public CheckIsUpdateAvailableQueryProcessor(string queryName) : base(queryName)
        {
        }

        public override bool NeedAuth
        {
            get
            {
                return false;
            }
        }

        public override XmlQueryResult ProcessXmlQuery(dynamic queryParams)
        {
            string is64Bit = queryParams.is_x64;
            if (string.IsNullOrEmpty(is64Bit))
            {
                throw new GardalorException("Не задано поле is_x64");
            }
            string needPackagesStr = queryParams.need_packages;
            if (string.IsNullOrEmpty(needPackagesStr))
            {
                throw new GardalorException("Не задано поле need_packages");
            }
            // Package is the target type used when package_type is absent or empty.
            AutoUpdateType autoUpdateType = AutoUpdateType.Package;
            if (!string.IsNullOrEmpty(queryParams.package_type))
            {
                Enum.TryParse(queryParams.package_type, out autoUpdateType);
            }
            // Only the exact string "1" selects Critical or sets Is64Bit; any other value, such as
            // "0" or "true", gives Regular and Is64Bit false.
            UpdateType updateType = new UpdateType()
            {
                UpdateLevel = needPackagesStr == "1" ? AutoUpdateLevels.Critical : AutoUpdateLevels.Regular,
                Is64Bit = is64Bit == "1",
                UpdateTargetType = autoUpdateType,
            };
            XmlQueryResult queryResult = new XmlQueryResult(this.queryName, true, "", null);
            // The && chain short-circuits, so merging runs only after the local check returns
            // true, and the update lookup only after both return true; any false gives is_exists
            // "0".
            bool flg = AutoUpdateChecker.CheckExistsLocalUpdates((Version)null) && AutoUpdateChecker.MergeLocalUpdatesFile() && AutoUpdateChecker.IsExistsUpdate(updateType);
            queryResult.AddField("is_exists", flg ? "1" : "0");
            // Macroscop SDK
            queryResult.AddField(AddressFormatter.SdkVersionField, "3.5.34");
            queryResult.AddField(AddressFormatter.SdkProtocolVersionField, "1.12");
            // Required OS Version
            queryResult.AddField(AddressFormatter.WindowsVersionField, AppVersion.GetInstance().GetRequieredOsVersion());
            return queryResult;
        }

        IMcLogger IFrameLog.LoggerInstance
        {
            get
            {
                return Logger;
            }
        }

        string IFrameLog.GetFormattedLogStr(string info)
        {
            return info;
        }
    }
}
