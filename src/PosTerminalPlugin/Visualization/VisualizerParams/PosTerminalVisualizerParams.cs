/*
 * Serializable settings for the receipt visualizer. They hold a text size, a packed ARGB text
 * color, a position, a line count, a line delay, a panel opacity and an enabled flag. A bare
 * instance holds zero or false values except for its Bisque text color. GetDefaultParams supplies
 * the working defaults. UpdateParams copies another instance's values into this one in place.
 */
using System;
using System.Windows.Media;

namespace PosTerminalPlugin.Visualization.VisualizerParams
{
	[Serializable]
	[GardalorSerializable]
	internal class PosTerminalVisualizerParams
	{
		/// <summary>
		/// This initializer gives even a bare new instance a Bisque text color, while every other
		/// field starts at zero or false.
		/// </summary>
		private int _textColorCode = ColorConverter.ToArgb(Colors.Bisque);
		private int _textSize;
		private Position _position;
		private int _linesCount;
		private int _showLineDelay;
		private double _panelOpacity;
		private bool _isVisualizerEnabled;

		public PosTerminalVisualizerParams()
		{
		}

		public int TextSize 
		{ 
			get => _textSize; 
			set => _textSize = value; 
		}

		public int TextColorCode 
		{ 
			get => _textColorCode; 
			set => _textColorCode = value; 
		}

		public Position Position 
		{
			get => _position;
			set => _position = value;
		}	
		public int LinesCount 
		{
			get => _linesCount;
			set => _linesCount = value;
		}
		public int ShowLineDelay 
		{ 
			get => _showLineDelay; 
			set => _showLineDelay = value; 
		}
		public double PanelOpacity
		{
			get => _panelOpacity;
			set => _panelOpacity = value;
		}

		public bool IsVisualizerEnabled
		{
			get => _isVisualizerEnabled;
			set => _isVisualizerEnabled = value;
		}

		public static PosTerminalVisualizerParams GetDefaultParams()
		{
			// Defaults start disabled. The visualizer stays off until the editor saves, which sets
			// the flag to true.
			return new PosTerminalVisualizerParams
			{
				_textSize = 12,
				_textColorCode = ColorConverter.ToArgb(Colors.Bisque),
				_position = Position.TopRight,
				_linesCount = 20,
				_showLineDelay = 10,
				_panelOpacity = 0.7,
				_isVisualizerEnabled = false
			};
		}

		internal void UpdateParams(PosTerminalVisualizerParams newParams)
		{
			// Copies every property into the existing object in place, so code that holds a
			// reference to this instance sees the new values.
			TextSize = newParams.TextSize;
			TextColorCode = newParams.TextColorCode;
			Position = newParams.Position;
			LinesCount = newParams.LinesCount;
			ShowLineDelay = newParams.ShowLineDelay;
			PanelOpacity = newParams.PanelOpacity;
			IsVisualizerEnabled = newParams.IsVisualizerEnabled;
		}
	}
}
