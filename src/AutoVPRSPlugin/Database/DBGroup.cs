using System;

namespace AutoVPRSPlugin.Database
{
    /// <summary>
    /// A group of cars in the plate database (a row of GROUPS); the colour is kept as one ARGB int.
    /// </summary>
    [Serializable]
    public class DBGroup
    {
        private int _argbColor;

        public Guid Id;
        public string Name = string.Empty;
        public bool IsAlarm;
        public bool IsBarrierAccess;

        public void SetColor(int argb)
        {
            _argbColor = argb;
        }

        public int GetNativeColor()
        {
            return _argbColor;
        }
    }
}
