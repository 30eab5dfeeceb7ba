/*
 * Controls a pan-tilt-zoom camera over HTTP by building command/inquiry.cgi and command/ptzf.cgi
 * URLs and sending them through CameraHttpClient3 with the base class's Credentials and BaseUrl.
 * Reinitialization has to run before any other call. It reads the video standard, zoom mode, model
 * name, feature flags, speed limits, firmware version and presets. From these it sets the camera
 * generation, the speed limits and a zoom table that maps zoom factors to the camera's zoom
 * counter. The movement, zoom and preset methods then branch on that generation and on the
 * continuous pan-tilt flag to pick a raw VISCA hex command, a named move command or
 * ContinuousPanTiltZoom. The formulas map a caller speed of 1 to the lowest device speed and 100
 * to the highest. Stop depends on lastPtzAction, which only the continuous move and zoom methods
 * set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

internal class SonyPtzControl : PtzControllerBase {
	/// <summary>
	/// Set from the ModelName value with its quotes removed. The zoom methods check it for
	/// substrings, and it is only non-null after a ModelName key has been seen.
	/// </summary>
	private string _deviceName;

	/// <summary>
	/// Highest pan/tilt speed, from PanTiltMaxVelocity, or 24 if that value is missing or cannot be
	/// parsed. MoveContinuous scales caller speeds into 1..moveSpeed, and preset calls pass it
	/// unchanged.
	/// </summary>
	private int moveSpeed;
	/// <summary>
	/// Taken from ZoomMaxVelocity, or 8 if that value cannot be parsed.
	/// </summary>
	private int zoomMoveSpeed;
	/// <summary>
	/// Integer part of the firmware version times 100, so "2.10" gives 200. The default of 100
	/// keeps area zoom off for first-generation cameras.
	/// </summary>
	private int softwareVersion;

	/// <summary>
	/// Current Slave device camera generation
	/// </summary>
	private MideDor.DevCon.Sony.Ptz.SonyCameraGeneration _sonyCameraGeneration;

	/// <summary>
	/// True, если поддерживается непрерывное движение в заданном направлении в заданном темпе
	/// </summary>
	private bool continiousPanTilt;

	/// <summary>
	/// Строка с цифрой, соответствующей определенной настройке Home position
	/// </summary>
	private string homePositionVal;

	/// <summary>
	/// Массив значений Id пресетов
	/// </summary>
	private int[] _presetsIdList;

	// The presets' names, index-aligned with _presetsIdList (the old base's Presets; PtzControllerBase keeps none).
	private string[] Presets;

	/// <summary>
	/// Словарь, содержащий соответствия между углами зумирования и значениями счетчика камеры
	/// </summary>
	private Dictionary<double, int> _dictVisca;

	/// <summary>
	/// Set by MoveContinuous, ZoomInContinuous and ZoomOutContinuous. For FIFTH_GENERATION cameras,
	/// Stop uses it to choose between stopping the motor and stopping the zoom.
	/// </summary>
	private Basic.Device.Ptz.Enums.PtzAction lastPtzAction;

	/// <summary>
	/// Конструктор создания объекта слейва камер SONY
	/// </summary>
	/// <param name="ipAddress"></param>
	/// <param name="login"></param>
	/// <param name="password"></param>
	public SonyPtzControl(string ipAddress, string login, string password) : base(ipAddress, login, password) { }

	/// <summary>
	/// Base zoom table. Keys are zoom factors in ascending order and values are camera zoom counter
	/// values. Reinitialization copies one base table into _dictVisca, and the zoom-factor methods
	/// interpolate linearly between neighbouring entries.
	/// </summary>
	static private Dictionary<double, int> 
		//описанное соответствие между углом зумирования и текущим значением счетчика zoom камеры записанные в Dictionary
		dict_f = new Dictionary<double, int>() {
			{ 1.0 , 0 },
			{ 2.0 , 5638 },
			{ 3.0 , 8529 },
			{ 4.0 , 10336 },
			{ 5.0 , 11445 },
			{ 6.0 , 12384 },
			{ 7.0 , 13011 },
			{ 8.0 , 13637 },
			{ 9.0 , 14119 },
			{ 10.0, 14505 },
			{ 11.0, 14914 },
			{ 12.0, 15179 },
			{ 13.0, 15493 },
			{ 14.0, 15733 },
			{ 15.0, 15950 },
			{ 16.0, 16119 },
			{ 17.0, 16288 },
			{ 18.0, 16384 }
		};

	static private Dictionary<double, int>
		//описанное соответствие между углом зумирования и текущим значением счетчика zoom камеры записанные в Dictionary
		dict_f2 = new Dictionary<double, int>() {
			{ 1.0 , 0 },
			{ 2.0 , 5743 },
			{ 3.0 , 8176 },
			{ 4.0 , 9597 },
			{ 5.0 , 10560 },
			{ 6.0 , 11266 },
			{ 7.0 , 11954 },
			{ 8.0 , 12270 },
			{ 9.0 , 12650 },
			{ 10.0, 12978 },
			{ 11.0, 13268 },
			{ 12.0, 13529 },
			{ 13.0, 13768 },
			{ 14.0, 13988 },
			{ 15.0, 14195 },
			{ 16.0, 14390 },
			{ 17.0, 14576 },
			{ 18.0, 14752 },
			{ 19.0, 14921 },
			{ 20.0, 15080 },
			{ 21.0, 15231 },
			{ 22.0, 15372 },
			{ 23.0, 15502 },
			{ 24.0, 15622 },
			{ 25.0, 15731 },
			{ 26.0, 15828 },
			{ 27.0, 15916 },
			{ 28.0, 15996 },
			{ 29.0, 16066 },
			{ 30.0, 16128 },
			{ 31.0, 16184 },
			{ 32.0, 16232 },
			{ 33.0, 16276 },
			{ 34.0, 16317 },
			{ 35.0, 16351 },
			{ 36.0, 16384 }
		};
		
	/// <summary>
	/// Extension tables like this one are appended to a base table only in "full" zoom mode. Each
	/// one starts above the highest key of the base table it is paired with, so Add never meets a
	/// duplicate key. The gap between the two tables, for example 18 to 20 here, is bridged by
	/// plain linear interpolation.
	/// </summary>
	static private Dictionary<double, int> dict_2 = new Dictionary<double, int> {
		{ 20,24576 },
		{ 21,27264 },
		{ 22,28672 },
		{ 23,29440 },
		{ 24,30016 },
		{ 25,30400 },
		{ 26,30720 },
		{ 27,30976 },
		{ 28,31104 },
		{ 29,31296 }
	};

	static private Dictionary<double, int> dict_2a = new Dictionary<double, int> {
		{ 28,24576 },
		{ 29,27264 },
		{ 30,28672 },
		{ 31,29440 },
		{ 32,30016 },
		{ 33,30400 },
		{ 34,30720 },
		{ 35,30912 },
		{ 36,31104 },
		{ 37,31232 },
		{ 38,31424 }
	};

	static private Dictionary<double, int> dict_2b = new Dictionary<double, int> {
		{ 38,24576 },
		{ 39,27264 },
		{ 40,28672 },
		{ 41,29440 },
		{ 42,30016 },
		{ 43,30400 },
		{ 44,30720 },
		{ 45,30912 },
		{ 46,31104 },
		{ 47,31232 },
		{ 48,31424 }
	};

	static private Dictionary<double, int> dict_2c = new Dictionary<double, int> {
		{ 20,24576 },
		{ 21,27264 },
		{ 22,28672 },
		{ 23,29504 },
		{ 24,30016 },
		{ 25,30400 },
		{ 26,30720 },
		{ 27,30976 },
		{ 28,31104 },
		{ 29,31296 },
		{ 30,31424 }
	};

	static private Dictionary<double, int> dict_2e = new Dictionary<double, int> {
		{ 38,24576 },
		{ 39,27264 },
		{ 40,28672 },
		{ 41,29440 },
		{ 42,30016 },
		{ 43,30400 },
		{ 44,30720 },
		{ 45,30912 },
		{ 46,31104 },
		{ 47,31232 },
		{ 48,31424 }
	};

	static private Dictionary<double, int> dict_11_n = new Dictionary<double, int> {
		{ 27 , 24064 },
		{ 28 , 26624 },
		{ 29 , 27904 },
		{ 30 , 28672 },
		{ 31 , 29184 },
		{ 32 , 29568 },
		{ 33 , 29824 },
		{ 34 , 30080 },
		{ 35 , 30208 },
		{ 36 , 30400 },
		{ 37 , 30464 }
	};

	static private Dictionary<double, int> dict_11_p = new Dictionary<double, int> {
		{ 27 , 24192 },
		{ 28 , 26752 },
		{ 29 , 28096 },
		{ 30 , 28864 },
		{ 31 , 29376 },
		{ 32 , 29760 },
		{ 33 , 30016 },
		{ 34 , 30208 },
		{ 35 , 30400 },
		{ 36 , 30528 },
		{ 37 , 30656 }
	};

	static private Dictionary<double, int> dict_10_n = new Dictionary<double, int> {
		{ 28 , 16384 },
		{ 29 , 24064 },
		{ 30 , 26624 },
		{ 31 , 27904 },
		{ 32 , 28672 },
		{ 33 , 29184 },
		{ 34 , 29568 },
		{ 35 , 29824 },
		{ 36 , 30080 },
		{ 37 , 30400 },
		{ 38 , 30464 }
	};

	static private Dictionary<double, int> dict_10_p = new Dictionary<double, int> {
		{ 28 , 16384 },
		{ 29 , 24192 },
		{ 30 , 26752 },
		{ 31 , 28096 },
		{ 32 , 28864 },
		{ 33 , 29376 },
		{ 34 , 29760 },
		{ 35 , 30016 },
		{ 36 , 30208 },
		{ 37 , 30528 },
		{ 38 , 30656 }
	};

	static private Dictionary<double, int>
		dict_r = new Dictionary<double, int> {
			{ 1.0 , 0 },
			{ 2.0 , 5984 },
			{ 3.0 , 8524 },
			{ 4.0 , 10018 },
			{ 5.0 , 11042 },
			{ 6.0 , 11808 },
			{ 7.0 , 12416 },
			{ 8.0 , 12920 },
			{ 9.0 , 13350 },
			{ 10.0 , 13726 },
			{ 11.0 , 14062 },
			{ 12.0 , 14364 },
			{ 13.0 , 14638 },
			{ 14.0 , 14886 },
			{ 15.0 , 15112 },
			{ 16.0 , 15316 },
			{ 17.0 , 15500 },
			{ 18.0 , 15662 },
			{ 19.0 , 15804 },
			{ 20.0 , 15960 },
			{ 21.0 , 16034 },
			{ 22.0 , 16128 },
			{ 23.0 , 16206 },
			{ 24.0 , 16274 },
			{ 25.0 , 16332 },
			{ 26.0 , 16384 },
		};

	/// <summary>
	/// Only two points, so every factor between 1 and 3 is interpolated on a single straight line.
	/// </summary>
	static private Dictionary<double, int> dict_14_seq1 = new Dictionary<double, int> {
			{ 1.0 , 0 },
			{ 3, 1031 }
	};

	static private Dictionary<double, int> dict_14_set3 = new Dictionary<double, int> {
		{ 1.0 , 0 },
		{ 2, 6017 },
		{ 3, 8507 },
		{ 4, 10066 },
		{ 6, 12035 },
		{ 7, 12637 },
		{ 8, 13156 },
		{ 9, 13567 },
		{ 10, 13868 },
		{ 11, 14141 },
		{ 12, 14442 },
		{ 13, 14633 },
		{ 14, 14880 },
		{ 15, 15098 },
		{ 16, 15290 },
		{ 17, 15454 },
		{ 18, 15563 },
		{ 19, 15728 },
		{ 20, 15864 },
		{ 21, 15974 },
		{ 22, 16083 },
		{ 23, 16165 },
		{ 24, 16275 },
		{ 25, 16384 }
	};

	/// <summary>
	/// Unlike the other tables, the keys here are fractional and the values rise in equal steps of
	/// 2048.
	/// </summary>
	static private Dictionary<double, int> dict_rh = new Dictionary<double, int> {
		{ 1.0 , 0 },
		{ 1.2 , 2048 },
		{ 1.5 , 4096 },
		{ 1.9 , 6144 },
		{ 2.5 , 8192 },
		{ 3.4 , 10240 },
		{ 4.8 , 12288 },
		{ 6.8 , 14336 },
		{ 10.1 , 16384 }
	};

	static private Dictionary<double, int> dict_rh_full = new Dictionary<double, int> {
		{ 11.6 , 23488 },
		{ 12.1 , 27072 },
		{ 14.1 , 32384 },
		{ 18.1 , 35072 },
		{ 22.1 , 35904 }
	};


	/// <summary>
	/// Rebuilds all device state from inquiries. The camera inquiry comes first because the model
	/// branches below need zoomMode and videoStd to choose tables.
	/// </summary>
	override public void Reinitialization() {
		string response;
		Dictionary<string, string> parameters; 
		
		bool zoomSupports = false;		
		
		// Defaults stay in effect for any key the camera does not report.
		continiousPanTilt = false;
		
		_sonyCameraGeneration = MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.DEFAULT_GENERATION;

		moveSpeed = 24;
		zoomMoveSpeed = 8;
		softwareVersion = 100;
				
		string videoStd = "ntsc";
		string zoomMode = "full";

		// An empty array, so GetPresetsNames returns no names when the camera reports no presets.
		Presets = new string[0];

		parameters = CameraHttpClient3.GetKeyValues(this.Credentials, this.BaseUrl + "command/inquiry.cgi?inqjs=camera");
		if(parameters.ContainsKey("var VideoStd")) {
			response = parameters["var VideoStd"];
			// Inquiry values arrive with one delimiter character on each side, which Substring(1,
			// Length - 2) strips, so the value must be at least 2 characters long.
			videoStd = response.Substring(1, response.Length - 2);
		}
		if(parameters.ContainsKey("var ZoomMode")) {
			response = parameters["var ZoomMode"];
			zoomMode = response.Substring(1, response.Length - 2);
		}

		// An empty sysinfo answer falls back to the system inquiry.
		parameters = CameraHttpClient3.GetKeyValues(this.Credentials, this.BaseUrl + "command/inquiry.cgi?inqjs=sysinfo");
		if(parameters.Count == 0) {
			parameters = CameraHttpClient3.GetKeyValues(this.Credentials, this.BaseUrl + "command/inquiry.cgi?inqjs=system");
		}
		foreach(KeyValuePair<string, string> pair in parameters) {
			string key = pair.Key;
			response = pair.Value;
			// Values shorter than 3 characters are skipped, which guarantees at least one
			// character inside the delimiters for every Substring below.
			if(response.Length < 3)
				continue;

			// Keys are matched by substring. ContinuousPanTiltZoomFunc must be tested before
			// ZoomFunc because it contains that text, and testing it later would let it set
			// zoomSupports instead.
			if(key.IndexOf("ModelName") != -1) {//Название модели камеры
				_deviceName = response.Substring(1, response.Length - 2);

				// The first model substring that matches wins. Each zoom branch copies a base
				// table so that the Add calls never change the shared static dictionaries.
				if(_deviceName.IndexOf("RX530") != -1) {
					_dictVisca = new Dictionary<double, int>(dict_f);
					if(zoomMode == "full") {
						foreach(KeyValuePair<double, int> pair2 in dict_2) {
							_dictVisca.Add(pair2.Key, pair2.Value);
						}
					}
					_sonyCameraGeneration = MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.DEFAULT_GENERATION;
				}
				else if(_deviceName.IndexOf("RZ25") != -1) { // RZ25
					_dictVisca = new Dictionary<double, int>(dict_f);
					if(zoomMode == "full") {
						foreach(KeyValuePair<double, int> pair2 in dict_2c) {
							_dictVisca.Add(pair2.Key, pair2.Value);
						}
					}
					_sonyCameraGeneration = MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.SECOND_GENERATION;
				}
				else if(_deviceName.IndexOf("RS84") != -1 || _deviceName.IndexOf("RS44") != -1) {
					_dictVisca = new Dictionary<double, int>(dict_f);
					if(zoomMode == "full") {
						foreach(KeyValuePair<double, int> pair2 in dict_2c) {
							_dictVisca.Add(pair2.Key, pair2.Value);
						}
					}
					_sonyCameraGeneration = MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIFTH_GENERATION;
				}
				else if(_deviceName.IndexOf("RS46") != -1 || _deviceName.IndexOf("RS86") != -1) {
					_dictVisca = new Dictionary<double, int>(dict_f2);
					if(zoomMode == "full") {
						foreach(KeyValuePair<double, int> pair2 in dict_2e) {
							_dictVisca.Add(pair2.Key, pair2.Value);
						}
					}
					_sonyCameraGeneration = MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIFTH_GENERATION;
				}
				else if(_deviceName.IndexOf("RX570") != -1) { // RX570
					_dictVisca = new Dictionary<double, int>(dict_f2);
					if(zoomMode == "full") {						
						foreach(KeyValuePair<double, int> pair2 in dict_2b) {
							_dictVisca.Add(pair2.Key, pair2.Value);
						}
					}
					_sonyCameraGeneration = MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.SECOND_GENERATION;
				}
				else if(_deviceName.IndexOf("RX550") != -1) { // RX550
					_dictVisca = new Dictionary<double, int>(dict_r);
					if(zoomMode == "full") {
						foreach(KeyValuePair<double, int> pair2 in dict_2a) {
							_dictVisca.Add(pair2.Key, pair2.Value);
						}
					}
					_sonyCameraGeneration = MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.DEFAULT_GENERATION;
				} 
				else if(_deviceName.IndexOf("RZ50") != -1) { // RZ50
					_dictVisca = new Dictionary<double, int>(dict_r);
					// The NTSC or PAL extension is chosen from the VideoStd read earlier, and any
					// value other than "ntsc" takes the PAL table.
					Dictionary<double, int> dict = (videoStd == "ntsc") ? dict_10_n : dict_10_p;
					if(zoomMode == "full") {
						foreach(KeyValuePair<double, int> pair2 in dict) {
							_dictVisca.Add(pair2.Key, pair2.Value);
						}
					}
					_sonyCameraGeneration = MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.DEFAULT_GENERATION;
				}
				else if(_deviceName.IndexOf("RZ30") != -1) { // RZ30
					_dictVisca = new Dictionary<double, int>(dict_14_set3);
					Dictionary<double, int> dict = (videoStd == "ntsc") ? dict_11_n : dict_11_p;
					if(zoomMode == "full") {
						foreach(KeyValuePair<double, int> pair2 in dict) {
							_dictVisca.Add(pair2.Key, pair2.Value);
						}
					}
					_sonyCameraGeneration = MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIRST_GENERATION;
				}
				else if(_deviceName.IndexOf("RH124") != -1 || _deviceName.IndexOf("RH164") != -1 || _deviceName.IndexOf("ER58", StringComparison.InvariantCultureIgnoreCase) != -1) { // RH124, RH164
					_dictVisca = new Dictionary<double, int>(dict_rh);
					if(zoomMode == "full") {
						foreach(KeyValuePair<double, int> pair2 in dict_rh_full) {
							_dictVisca.Add(pair2.Key, pair2.Value);
						}
					}
					_sonyCameraGeneration = MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIFTH_GENERATION;
				}
				else if(_deviceName.IndexOf("EP550") != -1) {
					_sonyCameraGeneration = MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIFTH_GENERATION;
				}
				else if(_deviceName.IndexOf("P5") != -1) {
					// Assigned directly rather than copied, so this instance shares the static
					// dictionary, and nothing here adds to it.
					_dictVisca = dict_14_seq1;
					_sonyCameraGeneration = MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.SECOND_GENERATION;
					moveSpeed = 7;
				}
			}
			else if(key.IndexOf("ContinuousPanTiltZoomFunc") != -1) { // True, если поддерживается непрерывное движение в заданном направлении в заданном темпе, что равно true
				continiousPanTilt = response.IndexOf("1") != -1;
			}
			else if(key.IndexOf("ZoomFunc") != -1) { // Поддерживается ли вообще зумирование
				zoomSupports = (response.IndexOf("1") != -1);
			}
			else if(key.IndexOf("PanTiltMaxVelocity") != -1) { // Максимальная скорость движения
				// TryParse sets the out value to 0 on failure, so the default has to be restored
				// explicitly.
				if(!Int32.TryParse(response.Substring(1, response.Length - 2), out moveSpeed)) {
					moveSpeed = 24;
				}
			}
			else if(key.IndexOf("ZoomMaxVelocity") != -1) { // Максмимальная скорость зума
				if(!Int32.TryParse(response.Substring(1, response.Length - 2), out zoomMoveSpeed)) {
					zoomMoveSpeed = 8;
				}
			}
			else if(key.IndexOf("SoftVersion") != -1) { // Версия прошивки
				int index = response.IndexOf('.');
				if(index != -1) {
					// Parses only the text between the opening delimiter and the first dot. For
					// example, "3.05" gives 300.
					softwareVersion = (int)(100.0 * Double.Parse(response.Substring(1, index - 1)));
				}
			}
		}

		// The single ZoomFunc flag drives both zoom capabilities.
		Capabilities.ZoomSupports = zoomSupports;
		Capabilities.ContiniousZoomSupports = zoomSupports;

		// First-generation cameras get area zoom only from firmware 2.00 on, and they receive
		// three fixed VISCA setup commands.
		if( _sonyCameraGeneration == MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIRST_GENERATION) {
			Capabilities.AreaZoomSupports = softwareVersion >= 200;

			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?visca=8101062403FF");
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?visca=8101043600FF");
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?visca=8101043802FF");
		}
		else {
			Capabilities.AreaZoomSupports = true;
		}
		Capabilities.SupportedStepMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.All;
		Capabilities.MoveToSupports = Capabilities.AreaZoomSupports;
		// Absolute zoom, and with it max/min zoom, is advertised only when a zoom table was
		// chosen.
		Capabilities.AbsoluteZoomSupports = _dictVisca != null;
		Capabilities.MaxMinZoomSupports = Capabilities.AbsoluteZoomSupports;
		Capabilities.HomePositionSupports = true;

		parameters = CameraHttpClient3.GetKeyValues(this.Credentials, this.BaseUrl + "command/inquiry.cgi?inqjs=presetposition");
		if(parameters.ContainsKey("var PresetName")) {
			response = parameters["var PresetName"];
			string[] presetsNames = response.Substring(1, response.Length - 2).Split(',');
			// PresetName holds "ID,name" pairs after the delimiters are stripped, so an odd
			// trailing item is dropped. For example, "1,Door,3,Gate" gives ids [1,3] and names
			// [Door,Gate].
			int presetsCount = (presetsNames.Length) / 2;
			_presetsIdList = new int[presetsCount];
			Presets = new string[presetsCount];
			for(int i = 0, j = 0; i < presetsCount; i++, j += 2) {
				_presetsIdList[i] = Int32.Parse(presetsNames[j]);	//PresetName = "ID1,name1,ID2,name2..."
				Presets[i] = presetsNames[j + 1];
			}
		}
		// HomePosProperty is read from the presetposition inquiry and later passed to AbsolutePTZF
		// as is.
		if(parameters.ContainsKey("var HomePosProperty")) {
			homePositionVal = parameters["var HomePosProperty"];
			homePositionVal = homePositionVal.Substring(1, homePositionVal.Length - 2);
		} else {
			homePositionVal = "";
		}
	}

	/// <summary>
	/// Returns names index-aligned with _presetsIdList. That index is what SetPresetPosition
	/// expects.
	/// </summary>
	override public String[] GetPresetsNames() {
		return Presets;
	}

	/// <summary>
	/// presetId is an index into _presetsIdList, not the camera's own preset number.
	/// </summary>
	override public void SetPresetPosition(int presetId) {
		if(_sonyCameraGeneration != MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIRST_GENERATION) {
			// The named preset call sends the camera preset number together with moveSpeed as the
			// travel speed.
			CameraHttpClient3.SendRequest(
				this.Credentials,
				this.BaseUrl + "command/presetposition.cgi?presetcall=" + _presetsIdList[presetId] + "," + moveSpeed.ToString()
			);
		} else {
			// On first-generation cameras the preset number goes into the VISCA command as two hex
			// digits, so number 10 becomes "0A".
			CameraHttpClient3.SendRequest(
				this.Credentials,
				this.BaseUrl + "command/ptzf.cgi?visca=810106211814020" + _presetsIdList[presetId].ToString("X2") + "FF"
			);
		}
	}

	/// <summary>
	/// Uses the stored home pan/tilt/zoom/focus string when there is one, and otherwise asks the
	/// camera to recall its own home position.
	/// </summary>
	override public void MoveToHome() {
		if(!String.IsNullOrEmpty(homePositionVal)) {
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?AbsolutePTZF=" + homePositionVal);
		} else {
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/presetposition.cgi?HomePos=recall");
		}
	}

	/// <summary>
	/// Generations that none of these branches match send nothing.
	/// </summary>
	override public void Stop() {
		if(_sonyCameraGeneration == MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIRST_GENERATION) {
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?visca=8101040700FF");
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?visca=8101060118200303FF");
		} else if(_sonyCameraGeneration == MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIFTH_GENERATION) {
			// A stop is sent only for the last continuous action. A move followed by a zoom
			// therefore sends only the zoom stop.
			if(lastPtzAction == Basic.Device.Ptz.Enums.PtzAction.Move) {
				CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?Move=stop,motor");
			}
			if(lastPtzAction == Basic.Device.Ptz.Enums.PtzAction.ZoomIn || lastPtzAction == Basic.Device.Ptz.Enums.PtzAction.ZoomOut) {
				CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?Move=stop,zoom");
			}
		}
		else if(_sonyCameraGeneration >= MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.SECOND_GENERATION) {
			// Covers generations that compare at or above SECOND_GENERATION, except
			// FIFTH_GENERATION, which is handled above.
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?cancel=on");
		}
	}

	/// <summary>
	/// Relative VISCA steps are used only for first-generation cameras without area zoom. All other
	/// cameras step through an area-zoom recentre.
	/// </summary>
	override public void StepMove(int speedH, int speedV) {
		if(_sonyCameraGeneration == MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIRST_GENERATION && !Capabilities.AreaZoomSupports) {
			string direction = "";
			int visca_speed = 0;
			if(speedH != 0 && speedV != 0) {
				// A difference between the axis magnitudes under half of the larger one is treated
				// as a diagonal step. Otherwise the larger axis alone picks the direction.
				int mod = Math.Abs(Math.Abs(speedV) - Math.Abs(speedH));
				if(mod == 0 || mod < Math.Max(Math.Abs(speedH), Math.Abs(speedV)) / 2) {
					if(speedH > 0 && speedV > 0) {
						direction = "09";
					}
					else if(speedH > 0 && speedV < 0) {
						direction = "07";
					}
					else if(speedH < 0 && speedV > 0) {
						direction = "03";
					}
					else {
						direction = "01";
					}
					// Maps 1..100 to step speed 1..5, so a speed of 50 gives 4*49/99+1 = 2.
					visca_speed = 4 * (Math.Max(Math.Abs(speedH), Math.Abs(speedV)) - 1) / 99 + 1;
				}
				else if(Math.Abs(speedH) > Math.Abs(speedV)) {
					if(speedH > 0) {
						direction = "06";
					}
					else {
						direction = "04";
					}
					visca_speed = 4 * (Math.Abs(speedH) - 1) / 99 + 1;
				}
				else {
					if(speedV > 0) {
						direction = "08";
					}
					else {
						direction = "02";
					}
					visca_speed = 4 * (Math.Abs(speedV) - 1) / 99 + 1;
				}
			}
			else if(speedH != 0) {
				if(speedH > 0) {
					direction = "06";
				}
				else {
					direction = "04";
				}
				visca_speed = 4 * (Math.Abs(speedH) - 1) / 99 + 1;
			}
			else if(speedV != 0) {
				if(speedV > 0) {
					direction = "08";
				}
				else {
					direction = "02";
				}
				visca_speed = 4 * (Math.Abs(speedV) - 1) / 99 + 1;
			}
			// The two-digit direction code is followed by a two-digit step speed. When both speeds
			// are 0 the direction is empty and the speed is 00.
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?relative=" + direction + visca_speed.ToString("00"));
		}
		else {
			// The offset from frame centre is 0..75 for speeds 1..100. A speed of 0 also gives 0,
			// because -75/99 truncates to 0.
			int calc_x, calc_y;
			calc_x = (75 * (Math.Abs(speedH) - 1) / 99);
			calc_y = (75 * (Math.Abs(speedV) - 1) / 99);
			// Vertical is negated, so positive speedV moves to a negative y. For example,
			// speedH=100 and speedV=-50 send "75,37,0,0".
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?areazoom=" + (Math.Sign(speedH) * calc_x).ToString() + "," + (-Math.Sign(speedV) * calc_y).ToString() + ",0,0");
		}
	}

	/// <summary>
	/// The continuous flag takes priority over generation. In that case the caller's speeds are
	/// sent unscaled.
	/// </summary>
	override protected void MoveContinuous(int speedH, int speedV) {
		lastPtzAction = Basic.Device.Ptz.Enums.PtzAction.Move;
		if(continiousPanTilt) {
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?ContinuousPanTiltZoom=" + speedH.ToString() + "," + speedV.ToString() + ",0");
		} else if(_sonyCameraGeneration == MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIRST_GENERATION) {

			// Pan speed is scaled to 0..24 and tilt speed to 0..20, and both are then written as
			// two hex digits.
			int speedH2 = (speedH != 0) ? (24 * (Math.Abs(speedH) - 1) / 99) : 0;
			int speedV2 = (speedV != 0) ? (20 * (Math.Abs(speedV) - 1) / 99) : 0;
		
			//Visca command 01 06 01 VV WW HH VV - приставки команды , VV - скорость pan, WW - скорость tilt
			//HH - направление pan, VV - направление tilt
			string visca = "81010601";
			visca += speedH2.ToString("X2") + speedV2.ToString("X2");
		
			int abs_h = Math.Abs(speedH);
			int abs_v = Math.Abs(speedV);

			int modulo = Math.Abs(abs_h - abs_v);
			int middle = ((abs_h > abs_v) ? abs_h : abs_v) / 2;

			// The same diagonal test as StepMove: a magnitude gap under half the larger magnitude
			// counts as diagonal. A 0/0 request also lands here, in the last diagonal case, with
			// both speeds 0.
			if(modulo == 0 || modulo < middle) {
				if(speedH > 0 && speedV > 0) {
					visca += "0102FF";
				}
				else if(speedH > 0 && speedV < 0) {
					visca += "0101FF";
				}
				else if(speedH < 0 && speedV > 0) {
					visca += "0202FF";
				}
				else {
					visca += "0201FF";
				}
			}
			else if(abs_h > abs_v) {
				if(speedH > 0) {
					visca += "0103FF";
				}
				else {
					visca += "0203FF";
				}
			}
			else if(abs_v > abs_h) {
				if(speedV > 0) {
					visca += "0302FF";
				}
				else {
					visca += "0301FF";
				}
			}
			else
				return;
			
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?visca=" + visca);

		} else if(_sonyCameraGeneration >= MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.SECOND_GENERATION) {
			// Named directions map onto the same diagonal-or-axis decision as the VISCA branch
			// above.
			string direction;
			int speed = 0;
			int abs_h = Math.Abs(speedH);
			int abs_v = Math.Abs(speedV);

			int modulo = Math.Abs(abs_h - abs_v);
			int middle = ((abs_h > abs_v) ? abs_h : abs_v) / 2;

			if(modulo == 0 || modulo < middle) {
				if(speedH > 0 && speedV > 0) {
					direction = "up-right";
				}
				else if(speedH > 0 && speedV < 0) {
					direction = "down-right";
				}
				else if(speedH < 0 && speedV > 0) {
					direction = "up-left";
				}
				else {
					direction = "down-left";
				}
				// Scales 1..100 into 1..moveSpeed. With moveSpeed 24, an input of 50 gives
				// 23*49/99+1 = 12.
				speed = (moveSpeed - 1) * (Math.Max(abs_h, abs_v) - 1) / 99 + 1;
			}
			else if(abs_h > abs_v) {
				if(speedH > 0) {
					direction = "right";
				}
				else {
					direction = "left";
				}
				speed = (moveSpeed - 1) * (abs_h - 1) / 99 + 1;
			}
			else if(abs_v > abs_h) {
				if(speedV > 0) {
					direction = "up";
				}
				else {
					direction = "down";
				}
				speed = (moveSpeed - 1) * (abs_v - 1) / 99 + 1;
			}
			else
				return;

			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?move=" + direction + "," + speed.ToString());//speed - 1..24
		}
	}

	/// <summary>
	/// SECOND_GENERATION is assigned only inside the model-name branch of Reinitialization, so
	/// _deviceName is set whenever this branch runs.
	/// </summary>
	override public void StepZoomIn(int speed) {
		if(_sonyCameraGeneration == MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.SECOND_GENERATION) {
			// For example, speed 10 becomes 30, or 480 on a model whose name contains RZ25, and is
			// sent as 001E or 01E0.
			speed *= 3;

			if(_deviceName.IndexOf("RZ25") != -1) {
				speed *= 16;
			}

			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?relativezoom=" + speed.ToString("X4") + ",7");
		} else {
			// Other generations map speed 1..100 to step size 02..10.
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?relative=11" + (8 * (speed - 1) / 99 + 2).ToString("00"));
		}
	}

	override public void StepZoomOut(int speed) {
		if(_sonyCameraGeneration == MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.SECOND_GENERATION) {
			speed *= 3;

			if(_deviceName.IndexOf("RZ25") != -1) {
				speed *= 16;
			}

			// Zooming out sends 65535 minus the step, so a step of 30 is sent as FFE1.
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?relativezoom=" + (65535 - speed).ToString("X4") + ",7");
		} else {
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?relative=10" + (8 * (speed - 1) / 99 + 2).ToString("00"));
		}
	}


	/// <summary>
	/// The sign of the ContinuousPanTiltZoom third argument gives the direction: positive here,
	/// negated in ZoomOutContinuous.
	/// </summary>
	override protected void ZoomInContinuous(int speed) {
		lastPtzAction = Basic.Device.Ptz.Enums.PtzAction.ZoomIn;

		if(continiousPanTilt) {
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?ContinuousPanTiltZoom=0,0," + speed.ToString());
		} else if(_sonyCameraGeneration == MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIRST_GENERATION) {
			// Speed 0..7 becomes the single final digit of the VISCA command.
			int spd = 7 * (speed - 1) / 99;
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?visca=810104072" + spd.ToString() + "FF");
		} else if(_sonyCameraGeneration == MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.SECOND_GENERATION) {
			// The speed range is 1..7 for SECOND_GENERATION and 1..8 for the branch below.
			int spd = 6 * (speed - 1) / 99 + 1;
			CameraHttpClient3.SendRequest(this.Credentials,this.BaseUrl + "command/ptzf.cgi?move=tele," + spd.ToString());
		} else if(_sonyCameraGeneration >= MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIFTH_GENERATION) {
			int spd = 7 * (speed - 1) / 99 + 1;
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?move=tele," + spd.ToString());
		}
	}

	override protected void ZoomOutContinuous(int speed) {
		lastPtzAction = Basic.Device.Ptz.Enums.PtzAction.ZoomOut;

		if(continiousPanTilt) {
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?ContinuousPanTiltZoom=0,0," + (-speed).ToString());
		} else if(_sonyCameraGeneration == MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIRST_GENERATION) {
			int spd = 7 * (speed - 1) / 99;
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?visca=810104073" + spd.ToString() + "FF");
		} else if(_sonyCameraGeneration == MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.SECOND_GENERATION) {
			int spd = 6 * (speed - 1) / 99 + 1;
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?move=wide," + spd.ToString());
		}
		else if(_sonyCameraGeneration >= MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIFTH_GENERATION) {
			int spd = 7 * (speed - 1) / 99 + 1;
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?move=wide," + spd.ToString());
		}
	}

	/// <summary>
	/// Returns the key of the last entry enumerated. For these tables, built in ascending order
	/// with nothing removed, that is the highest factor. It returns -1 when there is no table.
	/// </summary>
	override public double GetMaxZoomFactor() {
		if(_dictVisca == null)
			return -1.0;
		double max = -1.0;
		foreach(KeyValuePair<double, int> pair in _dictVisca)
			max = pair.Key;
		return max;
	}

	/// <summary>
	/// Reads the camera's zoom counter and converts it back to a factor using _dictVisca. It
	/// returns -1 when there is no table, no AbsolutePTZF value, or a counter beyond the last
	/// entry.
	/// </summary>
	override public double GetCurrentZoomFactor() {
		if(_dictVisca == null)
			return -1.0;
		int dict_value = 0;
		if(_sonyCameraGeneration == MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIRST_GENERATION) {
			// An empty reply is reported as factor 1. Otherwise the reply must be at least 12
			// characters long.
			string response = CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?visca=81090447FF");
			if(response.Length == 0)
				return 1.0;
			// Characters 5, 7, 9 and 11 are joined into one four-digit hex counter.
			string hex = response[5].ToString() + response[7].ToString() + response[9].ToString() + response[11].ToString();
			dict_value = int.Parse(hex, NumberStyles.AllowHexSpecifier);
		}
		else {
			Dictionary<string, string> parameters = CameraHttpClient3.GetKeyValues(this.Credentials, this.BaseUrl + "command/inquiry.cgi?inqjs=ptzf");
			if(!parameters.ContainsKey("var AbsolutePTZF"))
				return -1.0;
			String response = parameters["var AbsolutePTZF"];
			// The third comma-separated field of AbsolutePTZF is parsed as the hex zoom counter.
			dict_value = int.Parse(response.Split(',')[2], NumberStyles.AllowHexSpecifier);
		}
		if(dict_value == 0)
			return 1.0;
		// Starts at (0,0) so the first table entry has a lower neighbour. With dict_f, a counter
		// of 7000 gives 2 + 1362*1/2891 ≈ 2.47.
		KeyValuePair<double, int> lastelement = new KeyValuePair<double, int>();
		foreach(KeyValuePair<double, int> pair in _dictVisca) {
			if(pair.Value >= dict_value)
				return lastelement.Key + (dict_value - lastelement.Value) * (pair.Key - lastelement.Key) / (pair.Value - lastelement.Value);
			lastelement = pair;
		}
		return -1.0;
	}

	/// <summary>
	/// Converts a factor into a counter by interpolating between the first key at or above k and
	/// the entry before it. A k beyond the table uses the last counter.
	/// </summary>
	override public void SetZoomFactor(double k) {
		if(_dictVisca == null)
			return;
		int value = -1;
		KeyValuePair<double, int> lastelement = new KeyValuePair<double, int>();
		foreach(KeyValuePair<double, int> pair in _dictVisca) {
			if(pair.Key >= k) {
				// For example, k=2.5 in dict_f gives 5638 + (int)(0.5*2891) = 7083. Any k at or
				// below the first key gives 0.
				value = lastelement.Value + (int)((k - lastelement.Key) * (pair.Value - lastelement.Value) / (pair.Key - lastelement.Key));
				break;
			}
			lastelement = pair;
		}
		if(value == -1)
			value = lastelement.Value;
		if(_sonyCameraGeneration == MideDor.DevCon.Sony.Ptz.SonyCameraGeneration.FIRST_GENERATION) {
			// Each hex digit of the counter becomes its own byte with a leading 0, so 7083 (1BAB)
			// is sent as 010B0A0B.
			String hex = value.ToString("X4");
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?visca=810104470" + hex[0].ToString() + "0" + hex[1].ToString() + "0" + hex[2].ToString() + "0" + hex[3].ToString() + "FF");
		}
		else {
			CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?absolutezoom=" + value.ToString("X4"));
		}
	}

	/// <summary>
	/// Sends the counter of the last table entry enumerated, which is the highest one. The named
	/// absolutezoom command is used for every generation.
	/// </summary>
	override public void ZoomTele() {
		if(_dictVisca == null)
			return;
		int value = 0;
		foreach(KeyValuePair<double, int> pair in _dictVisca)
			value = pair.Value;
		CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?absolutezoom=" + value.ToString("X4"));
	}
	/// <summary>
	/// Counter 0000 is factor 1 in every table built above.
	/// </summary>
	override public void ZoomWide() {
		CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?absolutezoom=0000");
	}

	/// <summary>
	/// Turns pt into an offset from the centre of a frame of the given size. For example, (400,300)
	/// in 640x480 becomes (80,60). Point is a value type, so the caller's point is not changed.
	/// </summary>
	override public void MoveTo(Point pt, Size size) {
		pt.Offset(new Point(-size.Width / 2, -size.Height / 2));
		CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?areazoom=" + pt.X.ToString() + "," + pt.Y.ToString() + ",0,0");
	}

	override public void ShowRect(Rectangle rect, Size size) {
		// Gives the rectangle's centre relative to the frame centre. For example, rect
		// (100,50,200,100) in 640x480 gives (-120,-140).
		int x = rect.Left + (rect.Width - size.Width) / 2;
		int y = rect.Top + (rect.Height - size.Height) / 2;

		CameraHttpClient3.SendRequest(this.Credentials, this.BaseUrl + "command/ptzf.cgi?areazoom=" + x.ToString() + "," + y.ToString() + "," + rect.Width.ToString() + "," + rect.Height.ToString());
	}

}
