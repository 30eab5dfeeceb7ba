using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Text.RegularExpressions;
using HttpRequestSender = CgiWebClient;
using AlarmStream = EventStreamProvider;
using PtzMoveDirection = Basic.Device.Ptz.Enums.PtzMoveDirection;

public class GtiDevicePlugin : IPlugin {
	public const string DevTypeGuidText = "C6ED1FB5-FE83-488D-B9FB-63E8B7EBC755";
	public const string BrandName = "GTvs";
	public static Dictionary<Guid, string> ModelNamesByGuid;

	static GtiDevicePlugin() {
		ModelNamesByGuid = new Dictionary<Guid, string>();
		ModelNamesByGuid.Add(new Guid(DevTypeGuidText), "GTI-xxxxxx");

		// Models are added to the registry in the static constructor, so this runs before
		// Initialize and before the Id, Name or Vendor members are first used.
		foreach (Guid c in ModelNamesByGuid.Keys)
			DeviceTypeRegistry.RegisterModel(c, ModelNamesByGuid[c]);

	}

	// Идентификатор плагина. Выбран произвольно
	public Guid Id { get { return new Guid("080611EA-4950-461F-92E1-862FB12EE51C"); } }
	// Название плагина
	public string Name { get { return BrandName; } }
	// Имя производителя
	public string Vendor { get { return "Macroscop"; } }

	// Инициализация плагина.
	public void Initialize(IPluginHost ipAddress) {
		// The camera log manager is set before any device type is registered, so code built from
		// those types can log from the start.
		LogFacade.LogManager = ipAddress.GetCamerasLogManager();
		RegisterDeviceTypes(ipAddress);
	}

	/// <summary>
	/// Регистрация моделей устройств в комплексе
	/// </summary>
	/// <param name="ipAddress">Интерфейс для взаимодействия с комплексом</param>
	private void RegisterDeviceTypes(IPluginHost ipAddress) {
		// Оригинальное устройство GTvs

		DevType_RegInfo original =
			new DevType_RegInfo {
				DeviceTypeGuid = new Guid(DevTypeGuidText),

				GetDiscoveryKit = CreateDiscoveryKit

			};

		// This lookup depends on the static constructor having already added this GUID. Without
		// that entry it throws KeyNotFoundException.
		original.DevTypeModelName = ModelNamesByGuid[original.DeviceTypeGuid];
		original.DevTypeBrandName = BrandName;

		original.Capabilities = DevType_Capabilities.IsCamera |
			DevType_Capabilities.DigitalInputs | DevType_Capabilities.DigitalOutputs |
			DevType_Capabilities.Audio;

		// Output sound is declared as G.711 μ-law with the parameter 240.
		original.SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(240);


		original.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {

			CameraService svc = new CameraService(conParam, subParams);

			svc.AudioSource = new AudioFrameSource(conParam);

			// Привязка потоков по умолчанию
			svc.StreamClasses[ChannelStreamTypes.IO] = typeof(EventStreamProvider);
			// The VodAudio slot is bound to the alarm stream type, while live audio comes from
			// AudioSource above.
			svc.StreamClasses[ChannelStreamTypes.MdStream] = typeof(AlarmStream);

			// Основной поток
			svc.StreamClasses[ChannelStreamTypes.Primary] = typeof(StreamUriRtspStream);
			svc.StreamClasses[ChannelStreamTypes.MainArchiveStream] = typeof(StreamUriRtspStream);

			// Exactly two substream parameters turn on the secondary stream. One, three or more
			// leave only the main stream bound.
			if (subParams.Length == 2) {
				// Дополнительный поток
				svc.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(StreamUriRtspStream);
				svc.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(StreamUriRtspStream);
			}

			return svc;
		};

		// Регистрируем тип устройства
		ipAddress.RegisterDevType(original);

		// Сообщаем, какой поток поддерживает данный тип устройства.
		MediaStream_RegInfo fmtDesc_MJPEG =
			new MediaStream_RegInfo {
				DeviceTypeGuid = new Guid(DevTypeGuidText),
				StreamFormat = VideoStreamFormats.MPEG4,
				ConnectionType = NetworkConnectionTypes.Tcp
			};
		// Both format registrations list the same stream types. Only the format differs, even
		// though the variable names do not match the formats they register.
		fmtDesc_MJPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | 
			ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.ExtraStream | 
			ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;

		ipAddress.RegisterMediaStreamInfo(fmtDesc_MJPEG);

		// Сообщаем, какой поток поддерживает данный тип устройства.
		MediaStream_RegInfo fmtDesc_mpeg4 =
			new MediaStream_RegInfo {
				DeviceTypeGuid = new Guid(DevTypeGuidText),
				StreamFormat = VideoStreamFormats.MJpeg,
				ConnectionType = NetworkConnectionTypes.Tcp
			};
		fmtDesc_mpeg4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | 
			ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.ExtraStream | 
			ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;

		ipAddress.RegisterMediaStreamInfo(fmtDesc_mpeg4);
	}

	private readonly Regex OnvifRegex = new Regex("ONVIF", RegexOptions.IgnoreCase);
	/// <summary>
	/// This pattern is matched against the device addresses (Xaddrs flag), not against a model name
	/// field.
	/// </summary>
	private readonly Regex ModelRegex = new Regex(@"\d{2}_\d{4}_0178_00", RegexOptions.IgnoreCase);

	private DiscoveryKit CreateDiscoveryKit() {

		DiscoveryKit kit = new DiscoveryKit();
		kit.AddTools(new OnvifDeviceFinder(), new OnvifDeviceVerificator(OnvifRegex, ModelRegex, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.Xaddrs));
		// These are the credentials discovery tries on the devices it finds.
		kit.AuthInformation = new NetworkCredential("admin", "admin");

		return kit;
	}
}

/// <summary>
/// Класс, соответствующий каналу для ONVIF-устройства GTvs (rtsp-сервер). 
/// Возвращает путь к потоку вида /cam0_N.
/// </summary>
class Cam0RtspStream : RtspFrameProvider {
	readonly HttpRequestSender requestSender = new HttpRequestSender();


	public Cam0RtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) { }


	/// <summary>
	/// Возвращает номер порта удаленного устройства, используемый для rtsp-сервера
	/// </summary>
	protected override int GetTcpPort() {
		return 554;
	}

	/// <summary>
	/// Возвращает полный путь к ресурсу, соответствующему текущему запрошенному потоку данных на удаленном устройстве
	/// </summary>
	protected override string GetMediaPath() {
		// The path follows the same rule: /cam0_0 for the default stream type and /cam0_1 for any
		// other.
		return string.Format("/cam0_{0}", subParams.StreamType == Gardalor.StreamTypes.Main ? 0 : 1);
	}

}


/// <summary>
/// Класс, соответствующий каналу для ONVIF-устройства (rtsp-сервер). 
/// Путь к потоку запрашивается у устройства HTTP-командой.
/// </summary>
class StreamUriRtspStream : RtspFrameProvider {
	readonly HttpRequestSender requestSender = new HttpRequestSender();


	public StreamUriRtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{ }


	/// <summary>
	/// Возвращает номер порта удаленного устройства, используемый для rtsp-сервера
	/// </summary>
	protected override int GetTcpPort()
	{
		return 554;
	}

	/// <summary>
	/// Возвращает полный путь к ресурсу, соответствующему текущему запрошенному потоку данных на удаленном устройстве
	/// </summary>
	protected override string GetMediaPath()
	{
		// Делается запрос к устройству HTTP-командой. Полученный ответ анализируется на наличие в нем строки RTSP, содержащей путь
		const string streamUriQuery = "/cgi-bin/media.cgi?submenu=StreamUri&action=View&Channel=0&Stream={0}&StreamSetup.Transport=RTSP&StreamSetup.StreamType=RTP-unicast";

		// The default stream type asks the device for Stream=0 and any other type for Stream=1, so
		// only two device streams can be reached.
		string query = string.Format(streamUriQuery, subParams.StreamType == Gardalor.StreamTypes.Main ? 0 : 1);
		string reply = HttpRequestHelper.ExecuteGetRequest(requestSender, conParams, query);

		// The capture keeps everything after the ipAddress part of the URI up to the first whitespace,
		// so the path keeps its query string. A reply with no StreamUri line makes the method
		// return null.
		Regex re = new Regex(@"StreamUri=rtsp://[^/]+(?<mediaPath>\S+)");
		Match m = re.Match(reply);

		if (m.Success) {

			return m.Groups["mediaPath"].Value;
		}
		else
			return null;
	}
}

/// <summary>
/// Представляет реализацию ptz-управления камерами через HTTP-интерфейс fwptzctr.cgi для устройств E-RONIX
/// </summary>
class FwPtzController : PtzControllerBase {

	/// <summary>
	/// This flag is a local guess at the camera state and starts as true. The first manual focus
	/// call always sends Focus=0, and later calls skip it until SetAutoFocus sets the flag again.
	/// </summary>
	private bool autoFocusEnabled = true;

	private readonly CgiWebClient HttpCommandSender = new CgiWebClient();

	/// <summary>
	/// Минимальная скорость
	/// </summary>
	private const int MinSpeed = 1;

	/// <summary>
	/// Максимальная скорость
	/// </summary>
	private const int MaxSpeed = 16;

	readonly Regex presetNameRegex = new Regex("PRESETNAME\\d+=\"(?<presetName>[^\"]+)\";");
	readonly Regex presetPageRegex = new Regex("PRESETENPAGE\\d+=0x(?<presetPage>[0-9A-Fa-f]+);");


	public FwPtzController(ConnectionParameters conParams)
		: base(conParams) { }


	// Обновляет данные о камере - поддерживаемых операциях
	public override void Reinitialization()
	{

		// This chained assignment sets all six flags to true. Pan and tilt flags are not set here,
		// and preset flags are not set either, although the class overrides preset methods.
		Capabilities.ContiniousFocusSupports =
		Capabilities.ManualFocusSupports =
		Capabilities.ZoomSupports =
		Capabilities.ContiniousZoomSupports =
		Capabilities.AutoFocusSupports =
		Capabilities.HomePositionSupports = true;
	}

	/// <summary>
	/// Переводит камеру в исходное положение
	/// </summary>
	public override void MoveToHome()
	{
		// PtzCode 260 with PtzParm 0 is the home command. The call returns at once and does not
		// wait for the camera to stop moving.
		HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams,
			string.Format("/cgi-bin/fwptzctr.cgi?FwModId=0&PortId=0&PtzCode={0}&PtzParm={1}&RcvData=NO&FwCgiVer=0x0001",
				260,
				0)
			);
		
	}

	/// <summary>
	/// Начинает движение камеры в направлении, заданном скоростями по осям. 
	/// </summary>
	protected override void MoveContinuous(int panSpeed, int tiltSpeed)
	{
		// Определяем направление движения
		Basic.Device.Ptz.Enums.PtzMoveDirection dir = PtzCommandHelper.GetMoveDirection(panSpeed, tiltSpeed);

		// Переводим в шкалу устройства
		int speedX = ScaleSpeed(panSpeed, 1, MaxSpeed, false);
		int speedY = ScaleSpeed(tiltSpeed, 1, MaxSpeed, false);

		int speed;
		int code;

		// For a pure west or east move the speed comes from the tilt value, and for a pure south
		// or north move it comes from the pan value.
		if (dir == PtzMoveDirection.Left) {
			code = 263;
			speed = ScaleSpeed(tiltSpeed, 1, MaxSpeed, false);
		}
		else if (dir == PtzMoveDirection.Right) {
			code = 257;
			speed = ScaleSpeed(tiltSpeed, 1, MaxSpeed, false);
		}
		else if (dir == PtzMoveDirection.Down) {
			code = 259;
			speed = ScaleSpeed(panSpeed, 1, MaxSpeed, false);
		}
		else if (dir == PtzMoveDirection.Up) {
			code = 261;
			speed = ScaleSpeed(panSpeed, 1, MaxSpeed, false);
		} else {
			// Для E-Ronix выбираем большую из скоростей
			speed = ScaleSpeed(Math.Max(speedX, speedY), 1, MaxSpeed, false);

			// The direction is a flag combination, so a diagonal has to equal the OR of both flags
			// exactly. Any other value, such as an empty direction, throws.
			if (dir == (PtzMoveDirection.Down | PtzMoveDirection.Left)) {
				code = 262;
			}
			else if (dir == (PtzMoveDirection.Down | PtzMoveDirection.Right)) {
				code = 256;
			} 
			else if (dir == (PtzMoveDirection.Up | PtzMoveDirection.Left)) {
				code = 264;
			} 
			else if (dir == (PtzMoveDirection.Up | PtzMoveDirection.Right)) {
				code = 258;
			}
			else
				throw new PtzControllerException("Неверное направление движения");
		}

		HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams,
			string.Format("/cgi-bin/fwptzctr.cgi?FwModId=0&PortId=0&PtzCode={0}&PtzParm={1}&RcvData=NO&FwCgiVer=0x0001",
			code,
			speed)
			);
	}

	// Остановка камеры
	public override void Stop()
	{
		HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams,
			// Остановка
			"/cgi-bin/fwptzctr.cgi?FwModId=0&PortId=0&PtzCode=519&PtzParm=0&RcvData=NO&FwCgiVer=0x0001");
	}

	/// <summary>
	/// Поставить камеру на автоматический фокус.
	/// </summary>
	public override void SetAutoFocus()
	{
		// The flag is set before the request, so it reads true even if the POST fails.
		autoFocusEnabled = true;

		HttpRequestHelper.ExecutePostRequest(HttpCommandSender, ConParams,
			"/cgi-bin/admin/fwcamctlset.cgi",
			"Focus=1"
			);
	}

	/// <summary>
	/// Перемещает камеру к предустановленной позиции по ее номеру.
	/// </summary>
	public override void SetPresetPosition(int preset)
	{
		// The preset number is sent to the camera as given, with no range check.
		HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams,
		string.Format("/cgi-bin/fwptzctr.cgi?FwModId=0&PortId=0&PtzCode=274&PtzParm={0}&RcvData=NO&FwCgiVer=0x0001",
			preset)
		);
	}

	/// <summary>
	/// Получает имена предустановленных позиций.
	/// </summary>
	public override string[] GetPresetsNames()
	{
		string replybody = HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams,
			"/asp-get/fwpresetget.asp?FwModId=0&PortId=0"
			);

		MatchCollection nameMatches = presetNameRegex.Matches(replybody);
		MatchCollection pageMatches = presetPageRegex.Matches(replybody);

		// Each PRESETENPAGE value is read as hex, giving one 32-bit word of enable flags per
		// match, in the order the reply lists them.
		int[] pageBits = new int[pageMatches.Count];
		for (int i = 0; i < pageMatches.Count; i++) {
			pageBits[i] = int.Parse(pageMatches[i].Groups["presetPage"].Value,
						System.Globalization.NumberStyles.HexNumber);
		}

		// The array is sized by the number of names, not by the number of enabled presets.
		PresetNames = new string[nameMatches.Count];
		int counterTwo = 0;
		for (int counterOne = 0; counterOne < nameMatches.Count; counterOne++) {
			// Preset names and enable bits share one index: name i is kept only if bit i%32 of
			// page word i/32 is set. With 40 names, name 35 reads bit 3 of word 1. Kept names are
			// packed to the front, so when some are skipped the array ends in null slots.
			bool take_this = ByteArrayExtentions.GetBit(pageBits[counterOne / 32], counterOne % 32) != 0;
			if (take_this) {
				PresetNames[counterTwo++] = nameMatches[counterOne].Groups["presetName"].Value;
			}
		}
		return PresetNames;
	}

	/// <summary>
	/// Приближает изображение камеры
	/// </summary>
	protected override void ZoomInContinuous(int zoomSpeed)
	{
		// Zoom and focus speeds are mapped to the device range 1..16, the same scale used for pan
		// and tilt.
		int speed = ScaleSpeed(zoomSpeed, 1, MaxSpeed, false);

		HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams,
			string.Format("/cgi-bin/fwptzctr.cgi?FwModId=0&PortId=0&PtzCode={0}&PtzParm={1}&RcvData=NO&FwCgiVer=0x0001",
				267,
				speed)
				);
	}

	/// <summary>
	/// Отдаляет изображение камеры
	/// </summary>
	protected override void ZoomOutContinuous(int zoomSpeed)
	{
		int speed = ScaleSpeed(zoomSpeed, 1, MaxSpeed, false);

		HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams,
			string.Format("/cgi-bin/fwptzctr.cgi?FwModId=0&PortId=0&PtzCode={0}&PtzParm={1}&RcvData=NO&FwCgiVer=0x0001",
				268,
				speed)
				);
	}

	/// <summary>
	/// Начинает вести фокус камеры в сторону близкой фокусировки
	/// </summary>
	/// <param name="focusSpeed">Скорость фокусировки</param>
	protected override void FocusNearContinuous(int focusSpeed)
	{
		// Autofocus is turned off before the focus command is sent, so the manual move is not
		// overridden.
		DisableAutoFocus();

		int speed = ScaleSpeed(focusSpeed, 1, MaxSpeed, false);

		HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams,
			string.Format("/cgi-bin/fwptzctr.cgi?FwModId=0&PortId=0&PtzCode={0}&PtzParm={1}&RcvData=NO&FwCgiVer=0x0001",
				269,
				speed)
				);
	}

	/// <summary>
	/// Выключает автофокус, если он включен
	/// </summary>
	private void DisableAutoFocus()
	{
		// The flag is cleared only after the POST returns. If the request throws, the next focus
		// call tries Focus=0 again.
		if (autoFocusEnabled) {
			HttpRequestHelper.ExecutePostRequest(HttpCommandSender, ConParams,
				"/cgi-bin/admin/fwcamctlset.cgi",
				"Focus=0");
			autoFocusEnabled = false;
		}
	}

	/// <summary>
	/// Начинает вести фокус камеры в сторону дальней фокусировки
	/// </summary>
	/// <param name="focusSpeed">Скорость фокусировки</param>
	protected override void FocusFarContinuous(int focusSpeed)
	{
		DisableAutoFocus();

		int speed = ScaleSpeed(focusSpeed, 1, MaxSpeed, false);

		HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams,
			string.Format("/cgi-bin/fwptzctr.cgi?FwModId=0&PortId=0&PtzCode={0}&PtzParm={1}&RcvData=NO&FwCgiVer=0x0001",
				270,
				speed)
				);
	}
}


public class EronixDevicePlugin : IPlugin {
	public const string DevTypeGuidText = "2EFEB0BD-B31B-4A5D-9C2A-E9451AA34729";
	public const string BrandName = "E-ronix";
	public static Dictionary<Guid, string> ModelNamesByGuid;

	static EronixDevicePlugin() {
		ModelNamesByGuid = new Dictionary<Guid, string>();
		ModelNamesByGuid.Add(new Guid(DevTypeGuidText), "EPPN-HDS2030");

		foreach (Guid c in ModelNamesByGuid.Keys)
			DeviceTypeRegistry.RegisterModel(c, ModelNamesByGuid[c]);

	}

	/// <summary>
	/// Идентификатор плагина. Выбран произвольно
	/// </summary>
	public Guid Id { get { return new Guid("6DCC3E26-DC97-45CF-B354-D9AA87250B18"); } }

	/// <summary>
	/// Название плагина
	/// </summary>
	public string Name { get { return BrandName; } }

	/// <summary>
	/// Имя производителя
	/// </summary>
	public string Vendor { get { return "Macroscop"; } }

	/// <summary>
	/// Инициализация плагина.
	/// </summary>
	public void Initialize(IPluginHost ipAddress) {
		LogFacade.LogManager = ipAddress.GetCamerasLogManager();
		RegisterDeviceTypes(ipAddress);
	}

	#region Регистрация моделей устройств в комплексе

	/// <summary>
	/// Регистрация моделей устройств в комплексе
	/// </summary>
	/// <param name="ipAddress">Интерфейс для взаимодействия с комплексом</param>
	private void RegisterDeviceTypes(IPluginHost ipAddress) {
		#region Оригинальное устройство E-ronix

		// No discovery kit is set here, so this model is not found automatically on the network.
		DevType_RegInfo original =
			new DevType_RegInfo {
				DeviceTypeGuid = new Guid(DevTypeGuidText)
			};

		original.DevTypeModelName = ModelNamesByGuid[original.DeviceTypeGuid];
		original.DevTypeBrandName = BrandName;

		original.Capabilities = 
			DevType_Capabilities.IsCamera |
			DevType_Capabilities.DigitalInputs | DevType_Capabilities.DigitalOutputs |
			DevType_Capabilities.Can_SetNetParam |
			DevType_Capabilities.Ptz;

		// Структура портов
		original.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> {

			NetworkPortCatalog.DefaultPortDescriptor
		};	

		original.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {

			CameraService svc = new CameraService(conParam, subParams);

			// Привязка потоков, выбранных пользователем
			svc.StreamClasses[ChannelStreamTypes.Primary] = typeof(Cam0RtspStream);

			// A new PTZ controller is created for each camera service, so autofocus state is kept
			// per service.
			svc.PtzController = new FwPtzController(conParam);

			// The secondary stream uses the same provider class, and its stream type picks
			// /cam0_1.
			if (subParams.Length == 2) {
				// Дополнительный поток
				svc.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(Cam0RtspStream);
			}

			return svc;
		};

		// Регистрируем тип устройства
		ipAddress.RegisterDevType(original);

		// Сообщаем, какой поток поддерживает данный тип устройства.
		MediaStream_RegInfo fmtDesc_MJPEG =
			new MediaStream_RegInfo {
				DeviceTypeGuid = new Guid(DevTypeGuidText),
				StreamFormat = VideoStreamFormats.MPEG4,
				ConnectionType = NetworkConnectionTypes.Tcp
			};
		// This device registers only live main and secondary streams, with no archive, audio or
		// alarm types.
		fmtDesc_MJPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
			ChannelStreamTypes.ExtraStream;

		ipAddress.RegisterMediaStreamInfo(fmtDesc_MJPEG);

		// Сообщаем, какой поток поддерживает данный тип устройства.
		MediaStream_RegInfo fmtDesc_mpeg4 =
			new MediaStream_RegInfo {
				DeviceTypeGuid = new Guid(DevTypeGuidText),
				StreamFormat = VideoStreamFormats.MJpeg,
				ConnectionType = NetworkConnectionTypes.Tcp
			};
		fmtDesc_mpeg4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
			ChannelStreamTypes.ExtraStream;

		ipAddress.RegisterMediaStreamInfo(fmtDesc_mpeg4);

		#endregion
	}
	#endregion
}
