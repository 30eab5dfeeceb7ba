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

		/// <summary>The zone's id (the events' zone id); a new zone gets a new one.</summary>
		public Guid Id { get; set; } = Guid.NewGuid();

		public string Name { get; set; }

		/// <summary>The map stretched over a frame of the given size (InitPixelMap): pixelMap[row, column].</summary>
		[NonSerialized]
		public byte[,] pixelMap;

		/// <summary>Fills pixelMap with the map stretched over a frame of the given size.</summary>
		public void InitPixelMap(int width, int height)
		{
			var pixels = new byte[height, width];
			for (var row = 0; row < height; row++)
				for (var column = 0; column < width; column++)
					pixels[row, column] = Map[row * MapHeight / height, column * MapWidth / width];
			pixelMap = pixels;
		}

		public int MapWidth => Map.GetLength(1);

		public int MapHeight => Map.GetLength(0);
	}
}
