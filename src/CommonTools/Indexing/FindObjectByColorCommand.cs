/*
 * This find-objects command carries colors instead of an image block. The base receives zero sizes
 * and a null byte array, the colors are kept as ARGB integers, and Colors rebuilds Color values
 * from them on each read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Gardalor.Analysis;
using Gardalor.Commands.CommandAttributes;

namespace CommonTools.Indexing
{
	[Serializable]
	[NeedVideoAnalyticsServer]
	[GardalorSerializable]
	public class FindObjectByColorCommand : FindObjectsCommand
	{
		private readonly int[] _colors;

		public FindObjectByColorCommand(PossibleClasses objectType, ICollection<Color> colors) : base(objectType, 0, 0, null, 0)
		{
			_colors = new int[colors.Count];
			var i = 0;
			foreach (var color in colors)
			{
				_colors[i] = color.ToArgb();
				i++;
			}			
		}

		public ICollection<Color> Colors => GetColors();

		private List<Color> GetColors()
		{
			var tempColors = new List<Color>(_colors.Length);
			foreach (var colorARGB in _colors)
			{
				// A rebuilt color loses its known-color name, so it does not Equals a named color
				// such as Color.Red even when the ARGB matches.
				var color = Color.FromArgb(colorARGB);
				tempColors.Add(color);
			}

			return tempColors;
		}
	}	
}
