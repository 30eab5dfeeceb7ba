/*
 * Lists and recalls PTZ presets over the camera's HTTP API, which comes in two forms. On first
 * use, Initialize tries the older preset list path and then the V1.0 path, and it records which
 * one reports success. GetPresets and GotoPreset then use the matching paths and body layouts.
 * GetPresets fills the catalog that GotoPreset uses to map indexes to IDs, so it must run before
 * GotoPreset.
 */
using Gardalor.RealTimeFrameProviding;
using System;

public class PtzPresetController
{
	public PtzPresetController(ConnectionParameters connectionParameters)
	{
		this._connectionParameters = connectionParameters;
	}

	#region Public
	public string[] GetPresets()
	{
		if (!_isInitialized)
		{
			this.Initialize();
		}

		string response; ;
		PtzPreset[] positions;

		if (_isLapiV08)
		{
			response = HttpRequestHelper
				.ExecuteGetRequest(_requestSender, _connectionParameters,
				"/LAPI/V1.0/Channels/0/PTZ/Presets");

			positions = PresetJsonParser.ParsePresetInfos(response);
		}
		else
		{
			response = HttpRequestHelper
				.ExecuteGetRequest(_requestSender, _connectionParameters,
				"/LAPI/PTZ/PresetList");

			positions = PresetJsonParser.ParsePresetList(response);
		}

		// The catalog is replaced on each call, so the indexes passed to GotoPreset refer to the
		// latest list.
		this._presetCatalog = new PresetList(positions);

		return this._presetCatalog.GetNames();
	}

	public void GotoPreset(int presetIndex)
	{
		if (!_isInitialized)
		{
			throw new InvalidOperationException("Can not set preset position. Preset controller is not initialized.");
		}

		int presetId = _presetCatalog.GetIdByIndex(presetIndex);

		CgiRequest2 method;
		WebRequestData body;

		if (_isLapiV08)
		{
			method = new CgiRequest2(_connectionParameters,
				string.Format("/LAPI/V1.0/Channels/0/PTZ/Presets/{0}/goto", presetId));
			body = new WebRequestData("{}");
		}
		else
		{
			method = new CgiRequest2(_connectionParameters, "/LAPI/V1.0/PTZ/GoPreset");
			// Doubled braces are literal in string.Format, so preset ID 3 gives {"ID":3}.
			body = new WebRequestData(string.Format("{{\"ID\":{0}}}", presetId));
		}

		HttpRequestHelper.
			ExecutePutRequest(_requestSender, method, body);	
	}
	#endregion

	#region Private
	private void Initialize()
	{
		string response = HttpRequestHelper
				.ExecuteGetRequest(_requestSender, _connectionParameters,
				"/LAPI/PTZ/PresetList");

		bool isLapiV07 = PresetJsonParser.IsSucceeded(response);

		if (isLapiV07)
		{
			this._isInitialized = true;
			return;
		}

		response = HttpRequestHelper
				.ExecuteGetRequest(_requestSender, _connectionParameters,
				"/LAPI/V1.0/Channels/0/PTZ/Presets");

		bool isLapiV08 = PresetJsonParser.IsSucceeded(response);

		if (isLapiV08)
		{
			this._isLapiV08 = true;
			this._isInitialized = true;
			return;
		}

		// Reached when neither path reports success; _isInitialized stays false, so the next
		// GetPresets probes again.
		throw new NotSupportedException("Can not initialize preset controller. API is not supported.");
	}
	#endregion

	#region Fields
	static readonly CgiWebClient _requestSender = new CgiWebClient();
	readonly ConnectionParameters _connectionParameters;
	PresetList _presetCatalog;
	bool _isInitialized;
	bool _isLapiV08;
	#endregion
}
