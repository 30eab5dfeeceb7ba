/*
 * Serializable holder for the gate controller's address and port and two flags: one chooses the
 * split encoding and one keeps the plate's region. GateIndex is an integer view of the first flag.
 */
using System;

namespace GatePlugin.Settings
{
    [Serializable]
    [GardalorSerializable]
    public class GateSettings
    {
        private string _controllerAddress = "192.168.1.1";

        private int _controllerPort = 1000;

        private bool _isGateIpWebUsed = false;

        private bool _isPlateRegionEnabled = true;


        public string ControllerAddress
        {
            get
            {
                return _controllerAddress;
            }

            set
            {
                _controllerAddress = value;
            }
        }

        public int ControllerPort
        {
            get
            {
                return _controllerPort;
            }

            set
            {
                _controllerPort = value;
            }
        }

        public bool IsGateIpWebUsed
        {
            get
            {
                return _isGateIpWebUsed;
            }

            set
            {
                _isGateIpWebUsed = value;
            }
        }

        public bool IsPlateRegionEnabled
        {
            get
            {
                return _isPlateRegionEnabled;
            }

            set
            {
                _isPlateRegionEnabled = value;
            }
        }

        /// <summary>
        /// Reads 1 when IsGateIpWebUsed is true, else 0. Setting 1 turns it on and any other value,
        /// such as 2 or -1, turns it off, so GateIndex always reads back as 0 or 1.
        /// </summary>
        public int GateIndex
        {
            get
            {
                return _isGateIpWebUsed ? 1 : 0;
            }

            set
            {
                _isGateIpWebUsed = (value == 1);
            }
        }
    }
}
