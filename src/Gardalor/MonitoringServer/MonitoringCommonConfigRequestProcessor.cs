/*
 * Two request processors for the shared monitoring configuration. The apply processor stores the
 * request's config in a field during validation and passes it to AgentMain.SetNewCommonConfig
 * during processing, so both steps must run on the same instance in that order. The read processor
 * loads the settings file from the executable's folder as XML. It puts the result into a one-slot
 * queue for streamed sending and reports work done once the item is queued.
 */
namespace Gardalor.MonitoringServer
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    using Gardalor.ClientServer;
    using Gardalor.Monitoring;
    using Gardalor.Threading;
    using CommonTools.DataQueue;

    using Localization;
    using Strings = global::Localization.Strings;

    /// <summary>
    /// Процессор для применения общей конфигурации
    /// </summary>
    [RequestProcessorRegInfo(NeedAuth = false, NeedConfig = false, NeedLicense = false, NeedSameVersion = false)]
    public class ApplyMonitoringCommonConfigRequestProcessor : RequestProcessor<ApplyMonitoringCommonConfigRequest>
    {
        /// <summary>
        /// Null until _ValidateRequestSafe runs; ProcessRequestInternal uses this field, not the
        /// request.
        /// </summary>
        private MonitoringCommonConfig _newConfig;
        /// <summary>
        /// Static, so every instance writes to the same "ApplyConfigs" logger.
        /// </summary>
        private static readonly IMcLogger ApplyLogger;

        static ApplyMonitoringCommonConfigRequestProcessor()
        {
            ApplyLogger = LoggerFactory.CreateLogger("ApplyConfigs");
        }

        /// <inheritdoc />
        protected override Exception _ValidateRequestSafe(ApplyMonitoringCommonConfigRequest request)
        {
            this._newConfig = request.CommonConfig;

            ApplyLogger.LogInfo("Применение общей конфигурации: инициализация.");
            // A missing config is reported by returning the exception object, not by throwing it.
            if (this._newConfig == null)
            {
                ApplyLogger.LogInfo("Применение общей конфигурации: конфигурация не задана.");
                return new ServerRequestErrorException(Strings.ServerLib.ConfigIsNotSet);
            }

            ApplyLogger.LogInfo("Применение общей конфигурации: инициализация успешно завершена.");
            return null;
        }

        /// <inheritdoc />
        protected override void ProcessRequestInternal(ApplyMonitoringCommonConfigRequest request)
        {
            this.LogInfo("Примененяется новая конфигурация системы.");

            ApplyLogger.LogInfo("Применение общей конфигурации: запущено.");

            // Applies the instance cached during validation.
            AgentMain.SetNewCommonConfig(this._newConfig);

            ApplyLogger.LogInfo("Применение общей конфигурации: завершено.");
        }
    }

    /// <summary>
    /// Процессор для получения общей конфигурации мониторинга по сети.
    /// </summary>
    [RequestProcessorRegInfo(NeedAuth = false, NeedConfig = false, NeedLicense = false, NeedSameVersion = false)]
    class MonitoringCommonConfigRequestProcessor : StreamedRequestProcessor<CommonConfigRequest, MonitoringCommonConfig>
    {
        /// <summary>
        /// Объект очереди.
        /// </summary>
        DataQueue<MonitoringCommonConfig> _queue;

        /// <summary>
        /// Stays false until the config has been queued; reported through _WorkDone.
        /// </summary>
        bool _workDone;

        public MonitoringCommonConfigRequestProcessor()
            : base()
        {
            // Capacity is one item, which is all this processor ever enqueues; the same queue is
            // assigned to queueReader, so it is what gets read for sending.
            _queue = new DataQueue<MonitoringCommonConfig>(1, false, false);
            queueReader = _queue;
        }

        protected override void _Initialize(CommonConfigRequest request)
        {
        }

        protected override void _PrepareDataForSending(CommonConfigRequest request)
        {
            MonitoringCommonConfig config = new MonitoringCommonConfig();

            // Reads the whole file into memory first; a missing file or invalid XML throws out of
            // this method before anything is queued.
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(Path.Combine(Paths.GetExecutableDir(), AgentMain.SettingsFileName))))
            {
                // The first instance only supplies the type for the serializer and is then
                // replaced by the deserialized one.
                XmlSerializer serializer = new XmlSerializer(config.GetType());
                config = (MonitoringCommonConfig)serializer.Deserialize(ms);
            }

            _queue.Enqueue(config);
            // Set after Enqueue, so _WorkDone turns true only when the config is already in the
            // queue.
            _workDone = true;
        }

        protected override bool _WorkDone
        {
            get
            {
                return _workDone;
            }
        }

        protected override void _Release()
        {
            // Drops the queue reference; the instance is not usable for sending after release.
            _queue = null;
        }
    }
}
