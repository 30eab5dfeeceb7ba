using System;

namespace GUISDK
{
	/// <summary>
	/// Zone drawn over a frame as a coarse map: Map[row, column] is 0 outside the zone and non-zero
	/// inside; the map is stretched over the frame. A new zone covers the whole frame.
	/// </summary>
	[Serializable]
	public class ZoneBase
	{
		private const int DefaultMapWidth = 40;
		private const int DefaultMapHeight = 30;

		public ZoneBase() : this(DefaultMapWidth, DefaultMapHeight)
		{
		}

		public ZoneBase(int mapWidth, int mapHeight)
		{
			var map = new byte[mapHeight, mapWidth];
			for (var row = 0; row < mapHeight; row++)
				for (var column = 0; column < mapWidth; column++)
					map[row, column] = 1;
			Map = map;
		}

		/// <summary>
		/// Takes a copy of the given map.
		/// </summary>
		public ZoneBase(byte[,] map)
		{
			Map = (byte[,])map.Clone();
		}

		public byte[,] Map { get; set; }

		public int MapWidth => Map.GetLength(1);

		public int MapHeight => Map.GetLength(0);
	}
}
