/*
 * Controls pan, tilt, zoom, focus and presets of a PSIA camera by sending XML over HTTP to URLs
 * built from the channel id. InitializeChannel must run first, since every request formats
 * ChannelPath into its URL. Pan, tilt and zoom speeds are held in shared fields. Each move or
 * reset call updates its own field and then sends all three in one continuous-move request, so a
 * pan keeps the current zoom speed running. Focus works the same way with its own field and URL.
 * Presets go through a name list and a name-to-id table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Gardalor.RealTimeFrameProviding;
using Basic.Diagnostic.Logging;
using Basic.Exceptions;
using Basic.Utils;

internal class PsiaPtzController : PtzControllerBase
{
	protected string ChannelPath;
	private readonly PsiaClient _httpHelper;
	/// <summary>
	/// These are the last pan and tilt speeds: pOS11 fills the pan slot of the XML and pOS12 the
	/// tilt slot.
	/// </summary>
	private volatile int pOS11;
	private volatile int pOS12;
	/// <summary>
	/// zOS is the last zoom speed, negative when zooming out. fS is the last focus step count,
	/// negative when focusing out.
	/// </summary>
	private volatile int zOS;
	private volatile int fS;

	protected virtual string ChannelUrlFormat
	{
		get
		{
			return @"/PSIA/PTZ/channels/{0}";
		}
	}

	protected virtual string ContinuousMoveUrlFormat
	{
		get
		{
			return @"/PSIA/PTZ/channels/{0}/continuous";
		}
	}

	protected virtual string PresetsUrlFormat
	{
		get
		{
			return @"/PSIA/PTZ/channels/{0}/presets";
		}
	}

	protected virtual string HomePositionUrlFormat => @"/PSIA/PTZ/channels/{0}/homeposition/goto";

	protected virtual string GotoPresetUrlFormat => @"/PSIA/PTZ/channels/{0}/presets/{1}/goto";

	protected virtual string FocusUrlFormat
	{
		get
		{
			return @"/PSIA/System/Video/inputs/channels/{0}/focus";
		}
	}		

	protected virtual string FocusXmlFormat
	{
		get
		{
			return @"<FocusData><focus>{0}</focus></FocusData>";
		}
	}

	protected virtual string PtzXmlFormat
	{
		get
		{
			return @"<PTZData><pan>{0}</pan><tilt>{1}</tilt><zoom>{2}</zoom></PTZData>";
		}
	}

	/// <summary>
	/// Here this equals PtzXmlFormat. BuildContinuousXml uses it only when zoom is zero, so the two
	/// formats differ only in a subclass that overrides this one.
	/// </summary>
	protected virtual string ContinuousPtzXmlFormat => PtzXmlFormat;

	private readonly Dictionary<string, int> presetsDic = new Dictionary<string, int>();


	public PsiaPtzController(ConnectionParameters conParams)
		: base(conParams)
	{
		_httpHelper = new PsiaClient(conParams);

		base.SupportsInfo.ContiniousFocusSupports = base.SupportsInfo.ManualFocusSupports = true;
		base.SupportsInfo.ZoomSupports = base.SupportsInfo.ContiniousZoomSupports = true;
		base.SupportsInfo.HomePositionSupports = true;
	}


	public override void InitializeChannel()
	{
		var channelToInit = string.Format(ChannelUrlFormat, ConParams.ChannelNum);
		this.ChannelPath = _httpHelper.GetChannelIdByPath(channelToInit);
	}

	/// <summary>
	/// Rebuilds presetsDic from the presets response and returns the names in response order. An
	/// empty response is logged and yields an empty array. A preset lacking either an id or a name
	/// is left out of both the table and the list.
	/// </summary>
	private string[] _initPresetsNames()
	{
		var ptzPresetNames = new List<string>();
		presetsDic.Clear();

		var presetsToInit = string.Format(PresetsUrlFormat, this.ChannelPath);
		var ptzPresets = SendGetRequest(presetsToInit);
		if (string.IsNullOrEmpty(ptzPresets))
		{
			ErrorLogger.LogMessage("Ошибка при получении пресетов PTZ-камеры", "{7B7E67E4-2514-474B-A97B-4E0F5E2AC61D}");
			return ptzPresetNames.ToArray();
		}

		var xdoc = XDocument.Parse(ptzPresets);
		if (xdoc.Root == null)
			throw new ParsingException("Ошибка при чтении xml");
		var ns = xdoc.Root.GetDefaultNamespace();
		var elements = xdoc.Root.Descendants(ns + "PTZPreset");

		foreach (var element in elements)
		{
			var idElement = element.Descendants(ns + "id").FirstOrDefault();
			var nameElement = element.Descendants(ns + "presetName").FirstOrDefault();

			if (idElement != null && nameElement != null)
			{
				var id = StringMatcher.ConvertTo(idElement.Value, 0);
				// Two presets with the same name keep the id of the later one.
				presetsDic[nameElement.Value] = id;
				ptzPresetNames.Add(nameElement.Value);
			}
		}

		return ptzPresetNames.ToArray();
	}

	public override string[] GetPresetsNames()
	{
		presetsNames = _initPresetsNames();
		return presetsNames;
	}

	/// <summary>
	/// userId indexes the names from the last GetPresetsNames call, and the name then gives the
	/// device id. For example, names ["A","B"] with ids 3 and 7 turn userId 1 into 7. Both list
	/// entries of a repeated name resolve to the same id.
	/// </summary>
	protected virtual int GetPresetId(int userId)
	{
		return presetsDic[presetsNames[userId]];
	}


	public override void SetPresetPosition(int presetNum)
	{
		var loadPresetNum = GetPresetId(presetNum);
		var psiaUri = string.Format(GotoPresetUrlFormat, this.ChannelPath, loadPresetNum);
		SendRequest(psiaUri);
	}

	public override void MoveToHome()
	{
		var psiaUri = string.Format(HomePositionUrlFormat, this.ChannelPath);
		SendRequest(psiaUri);
	}



	/// <summary>
	/// Zeroes only pan and tilt; the stored zoom speed stays and is sent again in the same request.
	/// </summary>
	protected override void ResetPosition()
	{
		pOS11 = pOS12 = 0;
		SendContinuousMove();
	}

	/// <summary>
	/// Likewise, only zoom is zeroed here, so any running pan or tilt is resent unchanged.
	/// </summary>
	protected override void ResetZoom()
	{
		zOS = 0;
		SendContinuousMove();
	}
	
	protected override void ResetFocus()
	{
		fS = 0;
		ManualFocus();
	}

	protected override void MovePanTilt(int speed1, int speed2)
	{
		this.pOS12 = speed2;
		this.pOS11 = speed1;
		SendContinuousMove();
	}

	protected override void SetZoom(int speed)
	{
		this.zOS = speed;
		SendContinuousMove();
	}		
	
	protected override void ZoomOut(int speed)
	{
		// Zooming out is expressed as a negative speed in the same field, which BuildContinuousXml
		// then maps.
		this.zOS = -speed;
		SendContinuousMove();
	}

	protected override void SetFocus(int steps)
	{
		fS = steps;
		ManualFocus();
	}

	protected override void FocusOut(int steps)
	{
		fS = -steps;
		ManualFocus();
	}

	private void ManualFocus()
	{
		var focusUri = string.Format(FocusUrlFormat, this.ChannelPath);
		string focusString = BuildFocusXml(fS);
		SendRequest(focusUri, focusString);
	}

	protected void SendContinuousMove()
	{
		var movetUri = string.Format(ContinuousMoveUrlFormat, this.ChannelPath);
		string moveString = BuildContinuousXml(pOS11, pOS12, zOS);
		SendRequest(movetUri, moveString);
	}

	/// <summary>
	/// Every command goes through the PUT/DELETE request builder. Preset and home goto calls send
	/// an empty body.
	/// </summary>
	protected void SendRequest(string postUri, string content = "")
	{
		var httpCon = new PsiaRequest(ConParams, postUri);
		httpCon.ChangeAuthMethodToPredefined(isChanged: true);
		var data = new RequestBody(content);
		var webReq = HttpHelper.constructPutDeleteWebRequest(httpCon);
		HttpRequestExecutor.SendHttpRequest(webReq, data, null, null);
	}

	protected string SendGetRequest(string postUri)
	{
		var conParams = new PsiaRequest(ConParams, postUri);
		var webReq = HttpHelper.constructGetWebRequest(conParams);
		string response = HttpRequestExecutor.SendHttpRequest(webReq);
		
		return response;
	}

	//Формат запроса на перемещение
	protected virtual string BuildContinuousXml(int pOS11, int pOS12, int zOS)
	{
		// When both pan and tilt are non-zero, each is first mapped onto 30..100 here and then onto
		// the camera's 12..60 by the next block, so a diagonal keeps to that range with a higher
		// lowest speed.
		if ((pOS11 != 0) && (pOS12 != 0))
		{
			pOS11 = ValueTo(pOS11, 100, 30, 100, 1, true);
			pOS12 = ValueTo(pOS12, 100, 30, 100, 1, true);
		}

		// An axis at 0 skips the mapping only when both pan and tilt are 0. If just one axis is
		// non-zero, the other's 0 also goes through ValueTo.
		if((pOS11 != 0) || (pOS12 != 0))
		{
			pOS11 = ValueTo(pOS11, 60, 12, 100, 1, true);
			pOS12 = ValueTo(pOS12, 60, 12, 100, 1, true);
		}

		var psiaContent = ContinuousPtzXmlFormat;
		// A zoom of 0 is sent as 0 using ContinuousPtzXmlFormat. Any other zoom is mapped like pan
		// and tilt and uses PtzXmlFormat.
		if (zOS != 0)
		{
			zOS = ValueTo(zOS, 60, 12, 100, 1, true);
			psiaContent = PtzXmlFormat;
		}

		var content = string.Format(psiaContent, pOS11, pOS12, zOS);
		return content;
	}

	//Формат запроса на изменение фокуса
	protected virtual string BuildFocusXml(int focus)
	{
		// A focus of 0 stays 0, which is the value ResetFocus sends.
		if (focus != 0)
			focus = ValueTo(focus, 60, 12, 100, 1, true);

		var content = string.Format(FocusXmlFormat, focus);
		return content;
	}
}
