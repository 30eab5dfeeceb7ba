/*
 * Registers a camera plug-in with the host. A static constructor fills DeviceModelNames and
 * registers each model. Initialize sets the log manager and then calls RegisterDeviceTypes, which
 * sets up discovery, the camera service factory, the settings callback and a JPEG-over-TCP media
 * stream. Video is opened by RtspFrameProvider subclasses that set address, port and a camera path
 * before handing off to the base class, and Mpeg4FrameProvider7.SetCameraSettings pushes image
 * settings with one HTTP GET. ApexisPtzController turns pan, tilt, zoom and preset calls into
 * ptz.cgi and param.cgi requests; BufferedFrameReader keeps a growable byte buffer filled from a
 * stream.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Net;
using System.Text;
using System.Threading;
using Basic.Device.Ptz.Enums;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using System.Text.RegularExpressions;
using System.IO;
using Basic.Utils.Network;
using System.Collections.Generic; 

namespace MideDor
{
    /// <summary>
    /// Драйвер для камер производителя "Apexis" 
    /// </summary>
    public class ApexisDevicePlugin : IPlugin
    {
        //APM-J0118-WS
        public const string DeviceTypeGuidText = "DD6D2C37-713A-41F2-AE05-DE85BF5A6D31";

        
        /// <summary>
        /// Used as the brand name, as the plug-in Name and, case-insensitively, as the discovery
        /// pattern, so changing it changes all three.
        /// </summary>
        public const string PRODUCER_NAME = "Apexis";
        #region Поддерживаемые камеры
        /// <summary>
        /// Maps each device type Guid to its model name; RegisterDeviceTypes indexes it with
        /// DeviceTypeGuidText, so that key must be present or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        static public Dictionary<Guid, string> DeviceModelNames;
        #endregion

        #region Регистрация в Widget
        //Регистрация
        public void RegisterDeviceTypes(IPluginHost ipAddress)
        {
            // Регистрация камеры для потока 1
            var reg = new DevType_RegInfo();

            // В этом делегате мы возвращаем обьект, содержащий информацию о настройках поиска устройства в сети
            reg.GetDiscoveryKit = () =>
            {
                // Matches devices whose ONVIF discovery data contains the producer name in any
                // letter case; the two null arguments and the None flag add no further checks
                // here.
                return new OnvifDiscoveryKit(new Regex(PRODUCER_NAME, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
                
            };

            // The same Guid is used again for the media stream registration below, which ties the
            // stream description to this device type.
            reg.DeviceTypeGuid = new Guid(DeviceTypeGuidText);

            //Здесь имя модели берется из словаря по Guid
            reg.DevTypeModelName = DeviceModelNames[reg.DeviceTypeGuid];
            reg.DevTypeBrandName = PRODUCER_NAME;

            
            // Video capability only; PTZ is not listed among these flags.
            reg.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.Video;

            //Вставляет функционал делегата вместе с его параметрами
            reg.GetCameraService = (conParam, subParams) =>
            {
                /* Обработка подключения к камере. */
                var srv = new CameraService(conParam, subParams);

                // The command helper gets the same address, login, password and id as the service
                // itself.
                srv.HttpUtilCmder = new CameraConnectionInfo(conParam.Address, conParam.Login, conParam.Password, conParam.Id);

                // Only the first sub-stream's format is checked; for JPEG, both primary and
                // secondary channels use the same provider type, and for any other format the
                // StreamClasses are left as CameraService sets them.
                if (subParams[0].StreamFormat == VideoStreamFormats.JPEG)
                {
                    srv.StreamClasses[ChannelStreamTypes.Primary] = typeof(Mpeg4FrameProvider7);
                    srv.StreamClasses[ChannelStreamTypes.Secondary] = typeof(Mpeg4FrameProvider7);
                }

                /* Возврат готового сервиса. */
                return srv;
            };

            
            // This callback returns true in every case, including when the format is not JPEG and
            // nothing is sent to the camera.
            reg.SetDeviceParameters = (conParams, subParams) =>
            {
                if(subParams.StreamFormat == VideoStreamFormats.JPEG)
                {
                    // Any WebException from the HTTP request inside propagates out of this
                    // delegate instead of turning into a false result.
                    Mpeg4FrameProvider7.SetCameraSettings(conParams, subParams);
                }
                return true;
            };
            // The device type is registered before its media stream, whose DeviceTypeGuid refers
            // to it.
            ipAddress.RegisterDevType(reg);

            
            // Регистрация видеоканала 1 потока

            //Прибавляем данные по видеопотоку камеры (Источник в данном случае - Камера)
            MediaStream_RegInfo streamSettings = new MediaStream_RegInfo();
            streamSettings.DeviceTypeGuid = new Guid(DeviceTypeGuidText);

            // Declares the stream as JPEG over TCP with primary and secondary channels, the same
            // format that GetCameraService and SetDeviceParameters check for.
            streamSettings.StreamFormat = VideoStreamFormats.JPEG;

            //Тип сетевого подключения к интернету (или локалке)
            streamSettings.ConnectionType = NetworkConnectionTypes.Tcp;

            //Набор потоков, которые определить камера
            streamSettings.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;

            // Both arrays have two elements left at their default values; nothing here fills them.
            streamSettings.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            streamSettings.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            ipAddress.RegisterMediaStreamInfo(streamSettings);
        }

        /// <summary>
        /// Runs once before the type is first used, so DeviceModelNames is filled before
        /// RegisterDeviceTypes reads it.
        /// </summary>
        static ApexisDevicePlugin()
        {
            //Вружем конкретные GUID для каждой модели камеры
            DeviceModelNames = new Dictionary<Guid, string>();
            // Add throws if the same Guid is added twice, so each model needs its own Guid.
            DeviceModelNames.Add(new Guid(DeviceTypeGuidText), "APM-J0118-WS");

            // Настройка моделей устройств
            foreach (Guid camGuid in DeviceModelNames.Keys)
            {
                // Registers every model in the dictionary with the shared registry, not just the
                // one used by RegisterDeviceTypes.
                DeviceTypeRegistry.RegisterModel(camGuid, DeviceModelNames[camGuid]);
            }
        }

        #region IPlugin implementation
        public Guid Id
        {
            get
            {
                // This plug-in identifier is a constant. Changing it makes the ipAddress treat this as
                // a different plug-in.
                return new Guid("52E3BD19-F39C-4B4E-953A-1AAB4828C89D");
            }
        }

        public string Name
        {
            get
            {
                return PRODUCER_NAME;
            }
        }

        public string ManufacturerName
        {
            get
            {
                return "Macroscop";
            }
        }

        //Подключение к хосту включает добавление самих камер плагина
        public void Initialize(IPluginHost ipAddress)
        {
            //Логгинг камер
            LogFacade.LogManager = ipAddress.GetCamerasLogManager();
            // The log manager is set first, so registration runs with the host's camera log
            // manager already in place.
            RegisterDeviceTypes(ipAddress);
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Holds a byte buffer that ReadChunk fills from the stream at WritePosition. The invariant is
    /// Capacity == FrameBuffer.Length, kept by at_least_expand, and FrameLength is always
    /// recomputed as WritePosition - FrameStart.
    /// </summary>
    public class BufferedFrameReader
    {
        /* Stream to read from and buffer to fill. Buffer will be extended if necessary, but not shrunk. */
        protected System.IO.Stream inStream;
        /// <summary>
        /// Starts at Capacity bytes and is only replaced by a larger copy through Array.Resize.
        /// </summary>
        protected byte[] FrameBuffer;

        /* A maximum buffer size. */
        protected const int MaxBufferSize = 20971520;

        protected int PendingCount;

        protected const int ReadChunkSize = 102400;

        /* Bytes currently in buffer. */
        protected int WritePosition;

        /* Amount of data currently in buffer after shift. */
        protected int FrameLength;

        /// <summary>
        /// Offset where the current frame begins; it is 0 after construction, so FrameLength starts
        /// out equal to WritePosition.
        /// </summary>
        protected int FrameStart;

        /* 256 kb как задел под более крупные потоки (4k) */
        protected int Capacity = 262144;

        /// <summary>
        /// The stream is kept, not copied; the reader does not close or dispose it.
        /// </summary>
        public BufferedFrameReader(System.IO.Stream InStream)
        {
            inStream = InStream;
            FrameBuffer = new byte[Capacity];
            FrameStart = 0;
            WritePosition = 0;
            FrameLength = 0;
        }

        /* Basic read of at most count bytes. */
        public int ReadChunk(int count)
        {
            // Makes room for the full count before reading, so Stream.Read can never write past
            // the end of FrameBuffer.
            at_least_expand(count);
            // Stream.Read may return fewer than count bytes, and returns 0 at end of stream, in
            // which case positions stay unchanged.
            int ret_count = inStream.Read(FrameBuffer, this.WritePosition, count);
            WritePosition += ret_count;
            FrameLength = WritePosition - FrameStart;
            return ret_count;
        }

        /* Check that count more bytes fit into the buffer (ie., expand buffer if neccessary). */
        public void at_least_expand(int count)
        {
            // Example: Capacity 262144, WritePosition 200000, count 102400 gives 62144 free bytes,
            // so the buffer grows once to 364544; one pass is enough whenever WritePosition is
            // within Capacity.
            while ((this.Capacity - this.WritePosition) < count)
            {
                // The limit is checked before growing, so the buffer can end up as large as
                // MaxBufferSize plus one count before this throws.
                if (this.Capacity > BufferedFrameReader.MaxBufferSize)
                    throw new System.IO.IOException("Буффер кадров достиг " + this.Capacity + " б (камера шлёт неверные данные)");

                // Array.Resize copies the existing bytes into the new array, so data and positions
                // stay valid.
                System.Array.Resize(ref this.FrameBuffer, this.Capacity + count);
                this.Capacity += count;
            }
        }

        /* Check that a chunk of count bytes starting at skip_to exists in buffer. */
        public void at_least_expand(byte[] buf_link, int skip_to, int limit, int count)
        {
            // Grows in steps of count starting at skip_to until last - limit reaches count;
            // example: skip_to 10, limit 0, count 100 takes one step to 110.
            int last = skip_to;
            while (last - limit < count)
            {
                // Throws IOException once last exceeds MaxBufferSize, using the same message as
                // the other overload.
                if (last > BufferedFrameReader.MaxBufferSize)
                    throw new System.IO.IOException("Буффер кадров достиг " + last + " б (камера шлёт неверные данные)");

                System.Array.Resize(ref buf_link, last + count);
                last += count;
            }
        }

        /* Returns the next frame; derived readers override it. */
        public virtual byte[] GetNextFrame()
        {
            // The base reader has no framing, so it returns null.
            return null;
        }
    }

    /// <summary>
    /// Pairs a stream with a lock object created for each instance, so callers can lock SyncLock
    /// around reads of inStream.
    /// </summary>
    public class StreamWithLock
    {
        public Stream inStream;
        public object SyncLock;

        public StreamWithLock(System.IO.Stream InStream)
        {
            inStream = InStream;
            SyncLock = new object();
        }
    }

    /// <summary>
    /// Opens the camera's MJPEG stream by setting the base class's address fields and then
    /// delegating to RtspFrameProvider.
    /// </summary>
    public class MjpgReceiver : RtspFrameProvider
    {
        public MjpgReceiver(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
            : base(conParams, subParams) { }
        protected override bool OpenStream(CancellationToken cToken)
        {
            ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
            // The port defaults to 80 when the address has none; int.Parse throws FormatException
            // if the port part is not a number.
            port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
            // This is the MJPEG path on the camera, which is appended to ipAddress:port.
            auxiliaryText = "/cam1/mjpeg";

            // The host, port and path are set before base.OpenStream is called, so the base open
            // gets these values.
            return base.OpenStream(cToken);
        }
    }

    /// <summary>
    /// Stream provider registered for JPEG channels; it opens the "/cam1/mpeg4" path and also hosts
    /// the static settings call used by SetDeviceParameters.
    /// </summary>
    public class Mpeg4FrameProvider7 : RtspFrameProvider
    {
        public Mpeg4FrameProvider7(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
            : base(conParams, subParams) { }

        /// <summary>
        /// Address and port are parsed the same way as in MjpgReceiver, with 80 as the default
        /// port.
        /// </summary>
        protected override bool OpenStream(CancellationToken cToken)
        {
            ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
            port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
            auxiliaryText = "/cam1/mpeg4";

            return base.OpenStream(cToken);
        }

        protected string GetSnapshotPath()
        {
            return null;
        }

        protected string GetAudioPath()
        {
            return null;
        }

        /// <summary>
        /// Builds one param.cgi update URL with only the settings the host overrides, and sends it
        /// only when at least one is present. Example: resolution and frame rate overridden,
        /// compression kept gives
        /// "...?action=update&amp;Image.I0.Resolution=...&amp;Image.I0.FPS=15".
        /// </summary>
        public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        {
            var credentials = new NetworkCredential(conParams.Login, conParams.Password);
            var ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
            int port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

            string base64 = BasicAuthEncoder.EncodeBasic(conParams.Login, conParams.Password);
            bool settingsNeedToBeApplied = false;

            // The full conParams.Address is used here, port included, not the separately parsed
            // host.
            string cmdLine = string.Format("http://{0}{1}", conParams.Address, @"/param.cgi?action=update");

            if (!subParams.IsUsingCamResolutionSetting)
            {
                // The first three characters of the resolution code are removed before it is sent.
                cmdLine += string.Format("&Image.I0.Resolution={0}", ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3));
                settingsNeedToBeApplied = true;
            }
            if (!subParams.IsUsingCamCompressionSetting)
            {
                // The host's compression level is scaled by ten; level 5 is sent as 50.
                cmdLine += string.Format("&Image.I0.Compression={0}", subParams.CompressionLevel*10);
                settingsNeedToBeApplied = true;
            }
            if (!subParams.IsUsingCamFrameRateSetting)
            {
                cmdLine += string.Format("&Image.I0.FPS={0}", subParams.LiveFrameRate);
                settingsNeedToBeApplied = true;
            }

            // When every setting comes from the camera, no request is made at all.
            if (settingsNeedToBeApplied)
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(cmdLine);

                req.Method = "GET";
                req.ProtocolVersion = new System.Version(1, 1);
                req.Accept = @"*/*";
                req.UserAgent = ClientInfo.UserAgent;
             
                // The Basic Authorization header is added directly instead of waiting for a 401
                // challenge.
                req.Headers.Add(HttpRequestHeader.Authorization, string.Format(@"Basic {0}", base64));

                // With no proxy set to null, the default system proxy settings stay in effect.
                if (ClientInfo.UseNoProxy())
                    req.Proxy = null;

                // GetResponse throws WebException for error status codes; the response body is not
                // read, only closed.
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                resp.Close();
                // Logged only after the camera answered without an error.
                Logger.Log(
                    "Применение параметров: " + Environment.NewLine + "Запрос: " + cmdLine);
                }
        }
    }

    /// <summary>
    /// PTZ controller built on ptz.cgi requests. Diagonal moves are split into separate horizontal
    /// and vertical commands because the camera runs one axis at a time.
    /// </summary>
    public class ApexisPtzController : PtzControllerBase
    {
        /// <summary>
        /// True after MoveContinuous and false after continuous zoom; Stop uses it to choose
        /// between a move stop and a zoom stop.
        /// </summary>
        private bool ContiniousStepMove;
        /// <summary>
        /// Decides which half of a diagonal move MoveContinuous sends next; StopContiniousStepMove
        /// sets it to true, so the next diagonal starts with the horizontal command.
        /// </summary>
        private bool IsMovedLastTime;

        public ApexisPtzController(string ipAddress, string username, string password) : 
            base(ipAddress, username, password)
        {
        }

        /// <summary>
        /// Fetches the preset list and fixes the capability set; SetPresetPosition and
        /// GetPresetsNames depend on this having run.
        /// </summary>
        public override void Reinitialization()
        {
            var preset = CameraHttpClient3.GetLines(Credentials, BaseUrl + 
                $"param.cgi?action=list&group=PTZ.PresetPos.*&JsVar");

            // The last response line is not taken as a preset, so the response must have at least
            // one line.
            PresetNames = new string[preset.Length-1];

            for (int i = 0; i < preset.Length-1; i++)
            {
                // Each name is taken from the text after "Pos=", with '"' and ':' passed to
                // TextParser.GetFieldValue as the delimiters.
                PresetNames[i] = TextParser.GetFieldValue(preset[i], @"Pos=", new[] {'"'},
                                    new[] { ':' });
            }
            
            //Не отдается независимое движение по горинзонтальной и вертикальной осям
            //Интерфейкс поддерживает многонаправленные вектора в обе оси одновременно сразу, а камера умеет в одну движение
            Capabilities.MoveToSupports = 
            Capabilities.AreaZoomSupports = false;

            // Absolute zoom values are in the 10 to 230 range used by ZoomWide, ZoomTele and
            // GetMaxZoomFactor.
            Capabilities.ZoomSupports =
                Capabilities.AbsoluteZoomSupports = Capabilities.MaxMinZoomSupports = true;

            Capabilities.HomePositionSupports = true;
            Capabilities.ContiniousZoomSupports = true;
            // All eight directions are allowed; diagonals are carried out as two single-axis
            // commands.
            Capabilities.SupportedStepMoveDirections = PanTiltDirection.Left |
                                                               PanTiltDirection.DownLeft | PanTiltDirection.UpLeft | PanTiltDirection.Right |
                                                               PanTiltDirection.DownRight | PanTiltDirection.UpRight | PanTiltDirection.Up |
                                                               PanTiltDirection.Down;
        }

        /// <summary>
        /// Returns the array filled by Reinitialization, or null before it has run.
        /// </summary>
        public override string[] GetPresetsNames()
        {
            return PresetNames;
        }

        /// <summary>
        /// The preset is sent by name, indexed from the array built in Reinitialization; an index
        /// outside it throws IndexOutOfRangeException.
        /// </summary>
        public override void SetPresetPosition(int presetPosition)
        {
            CameraHttpClient3.SendRequest(Credentials, BaseUrl + $"ptz.cgi?gotoserverpresetname={PresetNames[presetPosition]}");
        }

        public override void MoveToHome()
        {
            CameraHttpClient3.SendRequest(Credentials, BaseUrl + @"ptz.cgi?move=home&speed=0&camera=1", "", Encoding.ASCII);
        }

        /// <summary>
        /// Only one kind of motion is stopped, chosen by the last continuous call; after continuous
        /// zoom it sends czoom=0.
        /// </summary>
        public override void Stop()
        {
            if (ContiniousStepMove)
                StopContiniousStepMove();
            else
                StopZoom();
        }

        private void StopContiniousStepMove()
        {
            // Resetting the flag makes the next diagonal MoveContinuous begin with its horizontal
            // command.
            IsMovedLastTime = true;
            CameraHttpClient3.SendRequest(Credentials, BaseUrl + @"ptz.cgi?con_move=stop&camera=1", "", Encoding.ASCII);
        }

        private void StopZoom()
        {
            CameraHttpClient3.SendRequest(Credentials, BaseUrl + @"ptz.cgi?czoom=0&camera=1", "", Encoding.ASCII);
        }

        /// <summary>
        /// A single-axis step moves for about 500 ms. A diagonal step sends the horizontal move,
        /// waits 500 ms, sends the vertical move, waits 5000 ms and then stops.
        /// </summary>
        public override void StepMove(int arg0, int arg1)
        {
            var cmd = GetPTZMoveCmd(arg0, arg1);

            // GetPTZMoveCmd returns null when both arguments are zero, so cmd.Length needs at
            // least one non-zero axis.
            if (cmd.Length == 1)
            {
                CameraHttpClient3.SendRequest(Credentials, cmd[0], "", Encoding.ASCII);
                ThreadHelper.Wait(500);
                StopContiniousStepMove();
                return;
            }
            
            CameraHttpClient3.SendRequest(Credentials, cmd[0], "", Encoding.ASCII);
            ThreadHelper.Wait(500);
            CameraHttpClient3.SendRequest(Credentials, cmd[1], "", Encoding.ASCII);
            // Calls block the calling thread for the full waits, about 5.5 s for a diagonal step.
            ThreadHelper.Wait(5000);
            StopContiniousStepMove();
        }

        /// <summary>
        /// Each call sends one command. For a diagonal it alternates: horizontal when
        /// IsMovedLastTime is true, otherwise vertical, so repeated calls switch axes.
        /// </summary>
        protected override void MoveContinuous(int stepMoveX, int stepMoveY)
        {
            // Recorded so that a later Stop sends con_move=stop instead of a zoom stop.
            ContiniousStepMove = true;
            var cmd = GetPTZMoveCmd(stepMoveX, stepMoveY);

            if (cmd.Length == 1)
            {
                CameraHttpClient3.SendRequest(Credentials, cmd[0], "", Encoding.ASCII);
                return;
            }

            if (IsMovedLastTime)
            {
                CameraHttpClient3.SendRequest(Credentials, cmd[0], "", Encoding.ASCII);
                IsMovedLastTime = false;
                return;
            }

            // The vertical half of a diagonal; IsMovedLastTime turns true again so the next call
            // goes back to horizontal.
            CameraHttpClient3.SendRequest(Credentials, cmd[1], "", Encoding.ASCII);
            IsMovedLastTime = true;
        }

        /// <summary>
        /// Starts continuous zoom, waits about 100 ms and stops it with czoom=0; StepZoomOut does
        /// the same with a negative czoom.
        /// </summary>
        public override void StepZoomIn(int arg0)
        {
            var cmd = GetZoomCommand(arg0, ZoomAction.Tele);
            CameraHttpClient3.SendRequest(Credentials, cmd[0]);
            ThreadHelper.Wait(100);
            StopZoom();
        }

        public override void StepZoomOut(int arg0)
        {
            var cmd = GetZoomCommand(arg0, ZoomAction.Wide);
            CameraHttpClient3.SendRequest(Credentials, cmd[0]);
            ThreadHelper.Wait(100);
            StopZoom();
        }

        /// <summary>
        /// Clears the move flag so Stop ends this zoom instead of sending a move stop.
        /// </summary>
        protected override void ZoomInContinuous(int val)
        {
            ContiniousStepMove = false;
            var cmd = GetZoomCommand(val, ZoomAction.Tele);
            CameraHttpClient3.SendRequest(Credentials, cmd[0]);
        }

        protected override void ZoomOutContinuous(int val)
        {
            ContiniousStepMove = false;
            var cmd = GetZoomCommand(val, ZoomAction.Wide);
            CameraHttpClient3.SendRequest(Credentials, cmd[0]);
        }

        /// <summary>
        /// Matches the zoom=230 sent by ZoomTele.
        /// </summary>
        public override double GetMaxZoomFactor()
        {
            double maxZoom = 230;

            return maxZoom;
        }
        public override double GetCurrentZoomFactor()
        {
            var xmlResponse = CameraHttpClient3.SendRequest(Credentials, BaseUrl + $"ptz.cgi?query=getinfo");
            var NoQuotesString = TextParser.GetFieldValue(xmlResponse, "zoom=", new[]{'"'}, new[]{'"'});
            // Double.Parse uses the current culture, so the decimal separator the camera sends
            // must match it.
            return Double.Parse(NoQuotesString);
        }

        public override void SetZoomFactor(double normalized)
        {
            // Maps 1 to 10 and 100 to 230 on a straight line; example: 50 gives (11000 + 770) / 99
            // ≈ 118.9, and the fractional value is sent as is.
            double val = (220*normalized + 770)/99;
            CameraHttpClient3.SendRequest(Credentials, BaseUrl + $"ptz.cgi?zoom={val}");
        }

        public override void ZoomTele()
        {
            CameraHttpClient3.SendRequest(Credentials, BaseUrl + $"ptz.cgi?zoom=230");
        }

        public override void ZoomWide()
        {
            CameraHttpClient3.SendRequest(Credentials, BaseUrl + $"ptz.cgi?zoom=10");
        }

        private string[] GetZoomCommand(int val, ZoomAction action)
        {
            var direction = action;

            // Integer division: val 1 gives 10, val 50 gives 118 and val 100 gives 230; 0 gives 7.
            var computedV = (220 * val + 770) / 99;

            var arg = new string[1];

            switch (direction)
            {
                case ZoomAction.Tele:
                    arg[0] = BaseUrl + $"ptz.cgi?czoom={computedV}&camera=1";
                    break;
                case ZoomAction.Wide:
                    // Zooming out uses the same magnitude with a minus sign, for example
                    // czoom=-118 for val 50.
                    arg[0] = BaseUrl + $"ptz.cgi?czoom=-{computedV}&camera=1";
                    break;
            }

            return arg;
        }

        /// <summary>
        /// Builds one command per non-zero axis, horizontal first, with speed equal to the absolute
        /// value. Example: x = -3, y = 5 gives con_move=left&amp;speed=3 followed by
        /// con_move=up&amp;speed=5.
        /// </summary>
        private string[] GetPTZMoveCmd(int x, int y)
        {
            var xAbs = Math.Abs(x);
            var yAbs = Math.Abs(y);

            var length = 0;

            if (x != 0) length++;
            if (y != 0) length++;
            
            // Stays null when both x and y are zero, because neither branch below runs.
            string[] arg = null;
            if (length == 2)
            {
                arg = new string[length];
                if (x > 0 && y > 0)
                {
                    arg[0] = BaseUrl + $"ptz.cgi?con_move=right&speed={xAbs}&camera=1";
                    arg[1] = BaseUrl + $"ptz.cgi?con_move=up&speed={yAbs}&camera=1";
                }
                else if (x > 0 && y < 0)
                {
                    arg[0] = BaseUrl + $"ptz.cgi?con_move=right&speed={xAbs}&camera=1";
                    arg[1] = BaseUrl + $"ptz.cgi?con_move=down&speed={yAbs}&camera=1";
                }
                else if (x < 0 && y > 0)
                {
                    arg[0] = BaseUrl + $"ptz.cgi?con_move=left&speed={xAbs}&camera=1";
                    arg[1] = BaseUrl + $"ptz.cgi?con_move=up&speed={yAbs}&camera=1";
                }
                else if (x < 0 && y < 0)
                {
                    arg[0] = BaseUrl + $"ptz.cgi?con_move=left&speed={xAbs}&camera=1";
                    arg[1] = BaseUrl + $"ptz.cgi?con_move=down&speed={yAbs}&camera=1";
                }
            }

            if (length == 1)
            {
                arg = new string[length];
                if (x > 0 && y == 0)
                {
                    arg[0] = BaseUrl + $"ptz.cgi?con_move=right&speed={xAbs}&camera=1";
                }
                else if (x < 0 && y == 0)
                {
                    arg[0] = BaseUrl + $"ptz.cgi?con_move=left&speed={xAbs}&camera=1";
                }
                else if (x == 0 && y > 0)
                {
                    arg[0] = BaseUrl + $"ptz.cgi?con_move=up&speed={yAbs}&camera=1";
                }
                else if (x == 0 && y < 0)
                {
                    arg[0] = BaseUrl + $"ptz.cgi?con_move=down&speed={yAbs}&camera=1";
                }
            }

            return arg;
        }
    }
}
