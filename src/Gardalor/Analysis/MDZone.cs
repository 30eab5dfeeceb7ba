using System;

namespace Gardalor.Analysis
{
	/// <summary>
	/// A motion-detection zone: a coarse map (Map[row, column], non-zero inside the zone) stretched over the frame,
	/// the noise level a pixel's change must pass, and the smallest object kept, as shares of the frame's width and
	/// height. InitPixelMap spreads the coarse map over a frame of the given size.
	/// </summary>
	public class MDZone
	{
		public byte[,] Map;

		public float NoiseLevel;

		public float MinObjWidth;

		public float MinObjHeight;

		public Guid ZoneId;

		/// <summary>The zone over the frame, pixelMap[row, column], set by InitPixelMap.</summary>
		public byte[,] pixelMap;

		public MDZone(byte[,] map, float noiseLevel, float minObjWidth, float minObjHeight, Guid zoneId)
		{
			Map = map;
			NoiseLevel = noiseLevel;
			MinObjWidth = minObjWidth;
			MinObjHeight = minObjHeight;
			ZoneId = zoneId;
		}

		public int MapWidth => Map.GetLength(1);

		public int MapHeight => Map.GetLength(0);

		public void InitPixelMap(int width, int height)
		{
			if (pixelMap != null && pixelMap.GetLength(0) == height && pixelMap.GetLength(1) == width)
				return;
			var map = new byte[height, width];
			for (var row = 0; row < height; row++)
				for (var column = 0; column < width; column++)
					map[row, column] = Map[row * MapHeight / height, column * MapWidth / width];
			pixelMap = map;
		}
	}
}
