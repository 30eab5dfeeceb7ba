using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GUISDK.Controls
{
    /// <summary>The sizes of a PercentageInfoPanel (028's visualiser picks one by the picture's width).</summary>
    public enum PercentageInfoPanelSize
    {
        Tiny,
        Medium,
        Big
    }

    /// <summary>
    /// GUISDK's label of a zone's percentage (used by 028's caller, ShelfFullnessVisualiser: a shelf's name and fullness,
    /// marked when above its threshold, or a loading state until the zone's first reading).
    /// </summary>
    public class PercentageInfoPanel : Border
    {
        private readonly TextBlock _text = new TextBlock { Foreground = Brushes.White, Margin = new Thickness(4, 2, 4, 2) };
        private string _panelName;
        private int _percentageValue;
        private bool _isAboveThreshold;
        private bool _isLoading;
        private PercentageInfoPanelSize _panelSize;

        public PercentageInfoPanel()
        {
            Child = _text;
            Update();
        }

        public string PanelName { get { return _panelName; } set { _panelName = value; Update(); } }

        public int PercentageValue { get { return _percentageValue; } set { _percentageValue = value; Update(); } }

        public bool IsAboveThreshold { get { return _isAboveThreshold; } set { _isAboveThreshold = value; Update(); } }

        public bool IsLoading { get { return _isLoading; } set { _isLoading = value; Update(); } }

        public PercentageInfoPanelSize PanelSize { get { return _panelSize; } set { _panelSize = value; Update(); } }

        private void Update()
        {
            _text.Text = _isLoading ? _panelName + ": ..." : _panelName + ": " + _percentageValue + " %";
            _text.FontSize = _panelSize == PercentageInfoPanelSize.Tiny ? 10 : _panelSize == PercentageInfoPanelSize.Medium ? 13 : 16;
            Background = _isAboveThreshold ? Brushes.Firebrick : Brushes.SeaGreen;
        }
    }
}
