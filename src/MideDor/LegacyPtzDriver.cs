/*
 * Variant of CgiPtzDriver that reuses its movement, zoom and preset commands but replaces
 * initialization. Its Reinitialization reads the same sysinfo.cgi pairs, also records the
 * CameraName value, clears continuous zoom along with zoom when the zoom bit is missing, and ends
 * by requesting autofocus. It doesn't set HomePositionSupports or SupportedStepMoveDirections
 * itself. CleanUp stops and releases the inherited request loop in the same way as the base class.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.PTZ;


namespace MideDor
{
    class LegacyPtzDriver : CgiPtzDriver
    {
		/// <summary>
		/// Set from the CameraName key during Reinitialization; stays null if the camera reports no
		/// such key.
		/// </summary>
		private string _cameraName;


        public LegacyPtzDriver(String address, String login, String password)
            : base(address, login, password)
        {
            
        }

        public override void Reinitialization()
        {
            Dictionary<String, String> parameters = CameraHttpClient3.GetKeyValues(Credentials, BaseUrl + "cgi-bin/sysinfo.cgi");

            
            var presetNames = new List<string>();

            bool ptzChecked = false, just_preset_1_is_supported = false;
            int cur_preset_ind = -1;

            Capabilities.AbsoluteZoomSupports = Capabilities.AreaZoomSupports = Capabilities.MaxMinZoomSupports = Capabilities.MoveToSupports = false;
            //по умолчанию
            Capabilities.ZoomSupports = Capabilities.ContiniousZoomSupports = true;

            #region CAMERA CAPABILITIES

            foreach (var x in parameters)
            {
				// CameraName is tested first, so that key never reaches the PTZ or preset
				// branches.
				if (x.Key == "CameraName") {
					_cameraName = x.Value;
				}
				else if (!ptzChecked && x.Key.IndexOf("PTZEnabled") != -1)
                {
                    Int32 aa;

                    if (Int32.TryParse(x.Value, out aa))
                    {
                        var pre = "Камера не поддерживает функцию ";

                        if ((aa & 1) == 0)
                            throw new Exception(pre + " управления");

                        if ((aa & 4) == 0)
                            throw new Exception(pre + " поворота");

                        if ((aa & 8) == 0)
                            throw new Exception(pre + " наклона");

                        if (
                            ((aa & 16) == 0)
                            )
                        {
                            // Unlike the base class, a missing zoom bit (16) also clears
                            // ContiniousZoomSupports.
                            Capabilities.ZoomSupports = Capabilities.ContiniousZoomSupports = false;
                        }

                        if (
                            ((aa & 32) != 0))
                        {
                            CameraHttpClient3.SendRequest(Credentials, BaseUrl + "cgi-bin/camctrl.cgi?focus=near");
                        }
                    };

                    ptzChecked = true;
                }
                else if (!just_preset_1_is_supported)
                {
                    if (x.Key.IndexOf("Preset") != -1)
                    {
                        int __i = x.Key.LastIndexOf('-');

                        if (__i != -1)
                        {
                            int pr;

                            // Same preset rule as the base: names are collected until a key's
                            // numeric suffix differs from the first one seen.
                            if (Int32.TryParse(x.Key.Substring(__i + 1, x.Key.Length - __i - 1), out pr))
                            {
                                if (cur_preset_ind == -1)
                                    cur_preset_ind = pr;
                                else if (cur_preset_ind != pr)
                                {
                                    just_preset_1_is_supported = true;

                                    continue;
                                }

                            };
                        };

                        presetNames.Add(x.Value);
                    }
                }
            };

            // After the presets are stored, an autofocus request is sent every time, so it follows
            // any focus=near already sent for bit 32.
            PresetNames = presetNames.ToArray();

            //по умолчанию автофокус
            CameraHttpClient3.SendRequest(Credentials, BaseUrl + "cgi-bin/camctrl.cgi?focus=auto");
            #endregion
        }
		/// <summary>
		/// Same as the base CleanUp; nulling _requestLoop makes a later Stop do nothing.
		/// </summary>
		public override void CleanUp() {
			if (_requestLoop != null) {
			   _requestLoop.Stop();
                _requestLoop = null;
            }
		}
	}
}
