/*
 * Serializable holder of the car catalog; the parameterless constructor starts with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GyrfalconPlugin
{
	[Serializable]
	public class CatalogSettings : ICloneable
	{
		[OptionalField]
		private List<Car> _cars;

		public List<Car> Cars
		{
			get { return _cars; }
			set { _cars = value; }
		}

		public CatalogSettings()
		{
			_cars = new List<Car>();
		}

		public CatalogSettings(List<Car> cars)
		{
			_cars = cars;
		}

		public object Clone()
		{
			// The copy gets the same list instance, not copies of its items.
			return new CatalogSettings {Cars = _cars};
		}
	}
}
