/*
 * Answers a query for the state of one monitored server as XML. ProcessXmlQuery reads server_url
 * from the query parameters, finds that server's state in AgentMain.ServerStates while holding
 * ServerStatesLockObj, and then takes a grouped snapshot of every channel from
 * AgentMain.ChannelStates. ConstructServerXml builds a "server" element from the state and that
 * server's channel list. It calls ConstructChannelXml for each channel and AddLicInfoToXml for
 * each licence block. The element is then attached to an XmlQueryResult. The three builder methods
 * are public static, so they can build the same XML outside this query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Gardalor.MonitoringServer.Classes.XmlQueryProcessors
{
    /// <summary>
    /// Получить состояние сервера.
    /// </summary>
    [System.Serializable]
    internal class XQP_GetServerState : XmlQueryProcessor
    {
        /// <summary>
        /// The query name is passed to the base class and is used later as the name of the result
        /// this handler returns.
        /// </summary>
        public XQP_GetServerState(string queryName)
            : base(queryName)
        {
        }

        /// <summary>
        /// Требует ли обработчик выполнения процедуры аутентификации перед обработкой полученного запроса.
        /// </summary>
        public override bool NeedAuth => false;

        /// <summary>
        /// queryParams is read through dynamic, so any object with a server_url member is accepted.
        /// A missing member fails only at run time, when the member is accessed.
        /// </summary>
        public override XmlQueryResult ProcessXmlQuery(object queryParams)
        {
            // Answers without authentication (NeedAuth is false). An unknown or empty URL throws
            // GardalorException instead of returning a result.
            XmlQueryResult xmlRes = new XmlQueryResult(queryName, true, string.Empty, null);

            // Assigning the dynamic member to a string variable needs a run-time conversion, so a
            // value that cannot convert to string throws here rather than reaching the empty
            // check.
            string serverUrl = ((dynamic)queryParams).server_url;
            if (serverUrl == null || serverUrl == "")
                throw new GardalorException("Не задано поле server_url");

            Gardalor.Monitoring.VideoServerState serverState = null;
            lock (Gardalor.MonitoringServer.AgentMain.ServerStatesLockObj)
            {
                // ServerStates is keyed by the normalised URL, as the settings' servers are stored.
                string key = UrlUtils.NormalizeUrl(serverUrl);
                // The key must be present and must map to a non-null state. Both failures throw
                // inside the lock, so serverState is never null after the lock block.
                if(Gardalor.MonitoringServer.AgentMain.ServerStates.Keys.Contains(key))
                {
                    serverState = Gardalor.MonitoringServer.AgentMain.ServerStates[key];
                    if (serverState == null)
                    {
                        throw new GardalorException("serverState = null for " + serverUrl);
                    }
                }
                else
                {
                    throw new GardalorException("Сервер с заданным URL не существует, либо URL некорректен: " + serverUrl);
                }

            }

            // The grouping covers every server's channels, not only this one's. It is looked up by
            // serverState.ServerUrl rather than by the normalised key, so channels match only when
            // their ServerUrl is exactly that string.
            var serversChannels = GetServerChannels();

            // The empty default means a server with no matching channels still produces an empty
            // "channels" element.
            List<Gardalor.Monitoring.ChannelInfo> channelStates = new List<Gardalor.Monitoring.ChannelInfo>();
            if (serversChannels.ContainsKey(serverState.ServerUrl))
                channelStates = serversChannels[serverState.ServerUrl];

            xmlRes.AddTree(ConstructServerXml(serverState, channelStates));

            return xmlRes;
        }

        /// <summary>
        /// Builds a new dictionary while holding a lock on the ChannelStates collection itself, so
        /// callers can use the grouping after the lock is released. For example, channels with URLs
        /// A, B, A in enumeration order give {A: [first, third], B: [second]}.
        /// </summary>
        public static Dictionary<string, List<Monitoring.ChannelInfo>> GetServerChannels()
        {
            var serversChannels = new Dictionary<string, List<Gardalor.Monitoring.ChannelInfo>>();

            lock (Gardalor.MonitoringServer.AgentMain.ChannelStates)
            {
                foreach(var channelState in Gardalor.MonitoringServer.AgentMain.ChannelStates.Values)
                {
                    if (!serversChannels.ContainsKey(channelState.ServerUrl))
                        serversChannels.Add(channelState.ServerUrl, new List<Gardalor.Monitoring.ChannelInfo>());

                    serversChannels[channelState.ServerUrl].Add(channelState);
                }
            }

            return serversChannels;
        }

        /// <summary>
        /// IsVideoServer is written explicitly as "1" or "0". The two error fields hold whatever
        /// IsFuncError returns, formatted by XElement's normal content conversion.
        /// </summary>
        public static XElement ConstructChannelXml(Gardalor.Monitoring.ChannelInfo channelState)
        {
            XElement xmlRes;

            xmlRes = new XElement("channel");
            xmlRes.Add(new XElement("name", channelState.Name));
            xmlRes.Add(new XElement("ip", channelState.Ip));
            xmlRes.Add(new XElement("id", channelState.ChannelId));
            xmlRes.Add(new XElement("brand_name", channelState.BrandName));
            xmlRes.Add(new XElement("is_videoserver", channelState.IsVideoServer ? "1" : "0"));
            xmlRes.Add(new XElement("videoserver_channel", channelState.ChannelNum));
            xmlRes.Add(new XElement("rt_video_errors", channelState.IsFuncError(Monitoring.ChFuncTypes.RTMainVideo)));
            xmlRes.Add(new XElement("archive_video_errors", channelState.IsFuncError(Monitoring.ChFuncTypes.ArchiveVideo)));

            return xmlRes;
        }

        /// <summary>
        /// Without ServerInformation or its PerformServerInfo, only url and is_available=false are
        /// emitted. Everything after the early return can rely on both being non-null.
        /// </summary>
        public static XElement ConstructServerXml(Monitoring.VideoServerState serverState, List<Monitoring.ChannelInfo> channelStates)
        {
            XElement xmlRes = new XElement("server");

            // Short-circuit evaluation makes the second check safe when ServerInformation is null.
            if (serverState.ServerInformation == null || serverState.ServerInformation.PerformServerInfo == null)
            {
                xmlRes.Add(new XElement("url", serverState.ServerUrl));
                xmlRes.Add(new XElement("is_available", false));

                return xmlRes;
            }

            ClientServer.ServerInfoEx servInfo = serverState.ServerInformation;
            // Availability comes from the performance data, not from whether the state entry
            // exists.
            xmlRes.Add(new XElement("url", serverState.ServerUrl), new XElement("is_available", servInfo.PerformServerInfo.IsAvailable));
            xmlRes.Add(new XElement("id", serverState.ServerId));
            xmlRes.Add(new XElement("name", serverState.ServerName));

            if (serverState != null)
            {
                // добавление данных о сервере в xml
                xmlRes.Add(new XElement("server_version", servInfo.ServerVersion));

                // server_state
                bool isGalsaVel = true;
                // Only a server with an empty ServerId can be reported as RequestServer or
                // Balancer. Any other config name, or a non-empty id, falls through to
                // GalsaVel. Only the GalsaVel branch emits server_state.
                if(serverState.ServerId == Guid.Empty)
                {
                    // The two checks are independent, but ConfigName can equal only one of the
                    // strings, so this block writes at most one server_type. Together with the
                    // GalsaVel branch, exactly one server_type is written.
                    if (servInfo.ConfigName == "RequestServer")
                    {
                        xmlRes.Add(new XElement("server_type", "RequestServer"));
                        isGalsaVel = false;
                    }
                    if(servInfo.ConfigName == "Balancer")
                    {
                        xmlRes.Add(new XElement("server_type", "Balancer"));
                        isGalsaVel = false;
                    }
                }

                if (isGalsaVel)
                {
                    xmlRes.Add(new XElement("server_type", "GalsaVel"));

                    xmlRes.Add(new XElement("server_state", servInfo.ServerState));
                }

                // cpu/ram
                if (servInfo.PerformServerInfo != null)
                {
                    // PerformServerInfo was already checked for null before the early return, so
                    // this check always passes here.
                    xmlRes.Add(new XElement("cpu", servInfo.PerformServerInfo.CurrentCPU));
                    xmlRes.Add(new XElement("ram", servInfo.PerformServerInfo.CurrentRAM));
                }

                // Текущие лицензии
                if(servInfo.LicenseParameters != null)
                {
                    // Current limits and used licences share the same child layout, so a client
                    // can compare lic_params and used_lics field by field.
                    XElement licParamsXmlRes = new XElement("lic_params");
                    AddLicInfoToXml(licParamsXmlRes, servInfo.LicenseParameters);

                    xmlRes.Add(licParamsXmlRes);
                }
                // Уже использованные лицензии
                if (servInfo.UsedLicenses != null)
                {
                    XElement usedLicXmlRes = new XElement("used_lics");
                    AddLicInfoToXml(usedLicXmlRes, servInfo.UsedLicenses);

                    xmlRes.Add(usedLicXmlRes);
                }

                // Количество имперических дней предыстории
                if (servInfo.ServerLatestRecordTime != DateTime.MinValue)
                {
                    // The (int) cast truncates toward zero. A latest record 10.7 days ago gives
                    // 10, and a time up to one day in the future gives 0.
                    TimeSpan defDepth = DateTime.UtcNow - servInfo.ServerLatestRecordTime;
                    xmlRes.Add(new XElement("archive_depth_days", (int)defDepth.TotalDays));
                }

                // Размер архива
                xmlRes.Add(new XElement("archive_size_gb", servInfo.TotalArchiveSizeInMb / 1024));
                // MB are divided by 1024 to give GB, and bytes are divided by 1024 twice to give
                // MB. If these fields are integer types, both results drop the fraction.
                xmlRes.Add(new XElement("archive_write_per_second_mb", servInfo.ArchiveWriteBytesPerSecond / 1024 / 1024));
                // This does not need a null check, because PerformServerInfo was checked before
                // the early return.
                xmlRes.Add(new XElement("reload_count", servInfo.PerformServerInfo.ReloadCount));

                // Unlike the other fields, ipdevicepack_version is left out entirely when the
                // value is null or empty.
                if (!string.IsNullOrEmpty(servInfo.IpDevicePackVersion))
                    xmlRes.Add(new XElement("ipdevicepack_version", servInfo.IpDevicePackVersion));

                // добавление данных о подключённых к серверу камерах
                XElement camsXml = new XElement("channels");
                // ProcessXmlQuery always passes a non-null list, so on that path "channels" is
                // always present, possibly empty. A direct caller passing null gets no "channels"
                // element.
                if (channelStates != null)
                {
                    foreach (var channelState in channelStates)
                    {
                        camsXml.Add(ConstructChannelXml(channelState));
                    }
                    xmlRes.Add(camsXml);
                }
            }

            return xmlRes;
        }

        /// <summary>
        /// Writes 19 fixed children in a fixed order. licParams must be non-null, and both callers
        /// check for that before calling.
        /// </summary>
        static void AddLicInfoToXml(XElement element, Gardalor.Config.LicParams licParams)
        {
            element.Add(new XElement("max_cameras", licParams.MaxCameras));
            element.Add(new XElement("max_sound", licParams.MaxSoundChannels));
            element.Add(new XElement("max_ptz", licParams.MaxPTZChannels));
            element.Add(new XElement("max_face_detector", licParams.MaxFaceDetectorChannels));
            element.Add(new XElement("max_interactive_search", licParams.MaxInteractiveSearchChannels));
            element.Add(new XElement("max_face_recognition", licParams.MaxFaceRecognChannels));
            element.Add(new XElement("max_plate_recognition", licParams.MaxPlateRecognChannels));
            element.Add(new XElement("max_people_counting", licParams.MaxPeopleCntChannels));
            element.Add(new XElement("max_tracking", licParams.MaxTrackingChannels));
            element.Add(new XElement("max_crowd_counting", licParams.MaxCrowdCountingChannels));
            element.Add(new XElement("max_heat_map", licParams.MaxHeatMapChannels));
            element.Add(new XElement("max_queue_map", licParams.MaxQueueCounterChannels));
            element.Add(new XElement("max_abandonded_object_map", licParams.MaxAbandonedObjectChannels));
            element.Add(new XElement("max_reserved_channels", licParams.MaxReservedChannels));
            element.Add(new XElement("max_fire_smoke", licParams.MaxFireAndSmokeChannels));
            element.Add(new XElement("max_personal_control", licParams.MaxPersonalControlChannels));
            element.Add(new XElement("max_sound_detector", licParams.MaxLoudSoundChannels));
            element.Add(new XElement("max_fisheye", licParams.MaxFishEyeChannels));
            element.Add(new XElement("max_lannonia", licParams.MaxLannoNiaChannels));
        }
    }
}
