using System;

namespace Gardalor.Analysis
{
	/// <summary>
	/// Vehicle category of a detected object (the categories the tracker's alert zones offer).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public enum VehicleCategories
	{
		Car,
		Bus,
		Truck,
		Bike
	}
}
