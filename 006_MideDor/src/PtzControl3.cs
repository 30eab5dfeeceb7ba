/*
 * Drives a camera's PTZ through ptz2.fcgi. ReadPtzInfo fetches the ptzid and declares support for
 * zoom, focus and eight-direction step movement. Every command then posts a form body carrying
 * that ptzid to the same path. Continuous moves take signed speeds, with zoom out and focus far
 * sent as the negated speed. Commands sent before a successful ReadPtzInfo format the null ptzid
 * as an empty value.
 */
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using Newtonsoft.Json;

internal class PtzControl3 :
	PtzControllerBase {
	private string ptzId;
	private readonly string ptzPath = "/nvc-cgi/ptz/ptz2.fcgi";

	public PtzControl3(ConnectionParameters conParams)
		: base(conParams) {
	}

	public override void ReadPtzInfo() {
		var path = "nvc-cgi/ptz/ptz2.fcgi?query=ptzinfo";
		var con = new RequestSettings(ConParams, path);
		var req = WebRequestFactory.CreateGetRequest(con);
		var parsedObject = Requester.GetResponseValues(req);
		// Without a ptzid the method returns early and leaves the capability flags as they were.
		if(parsedObject.ContainsKey("ptzid"))
			ptzId = parsedObject["ptzid"];
		else
			return;
		// установим поддержку функций PTZ
		PtzCapabilities.ZoomSupports = PtzCapabilities.MaxMinZoomSupports = true;
		PtzCapabilities.ContiniousZoomSupports = true;
		PtzCapabilities.ManualFocusSupports = PtzCapabilities.ContiniousFocusSupports = true;
		PtzCapabilities.SupportedStepMoveDirections = PanTiltDirection.N_W_S_E_NW_NE_SW_SE;
	}

	private void SendCommand(string body) {
		CameraCommandSender.ExecutePostRequest(Requester, ConParams, ptzPath, body);
	}

	public override string[] GetPresetsNames() {
		// Asks the base class for 20 presets each time the names are read.
		CreatePresets(20);
		return PresetNames;
	}

	public override void SetPresetPosition(int i) {
		// Sends the preset's name, not its number, so i must be a valid index into PresetNames.
		SendCommand(string.Format("ptzid={0}&gotodevicepreset={1}", ptzId, PresetNames[i]));
	}

	public override void Stop() {
		// Zeroing the pan, tilt and zoom speeds in one command stops all three continuous
		// movements.
		SendCommand(string.Format("ptzid={0}&cpantiltzoommove=0,0,0", ptzId));
	}

	protected override void PanTiltMove(int speedX, int speedY) {
		SendCommand(string.Format("ptzid={0}&cpantiltmove={1},{2}", ptzId, speedX, speedY));
	}

	protected override void ZoomIn(int speed) {
		SendCommand(string.Format("ptzid={0}&czoommove={1}", ptzId, speed));
	}

	protected override void ZoomOut(int speed) {
		// The speed is negated, e.g. speed 3 sends czoommove=-3; FocusFar does the same with
		// cfocusmove.
		SendCommand(string.Format("ptzid={0}&czoommove={1}", ptzId, -speed));
	}

	protected override void FocusNear(int speed) {
		SendCommand(string.Format("ptzid={0}&cfocusmove={1}", ptzId, speed));
	}

	protected override void FocusFar(int speed) {
		SendCommand(string.Format("ptzid={0}&cfocusmove={1}", ptzId, -speed));
	}
}
