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

        /// <summary>The colour picked in the client's group editor, packed as GetColor unpacks it.</summary>
        public void SetColor(System.Windows.Media.Color color)
        {
            _argbColor = (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }

        public void SetColor(int argb)
        {
            _argbColor = argb;
        }

        /// <summary>The colour the client paints the group's rows and slots with (ARGB, alpha in the top byte).</summary>
        public System.Windows.Media.Color GetColor()
        {
            return System.Windows.Media.Color.FromArgb((byte)(_argbColor >> 24), (byte)(_argbColor >> 16), (byte)(_argbColor >> 8), (byte)_argbColor);
        }

        public int GetNativeColor()
        {
            return _argbColor;
        }
    }
}
