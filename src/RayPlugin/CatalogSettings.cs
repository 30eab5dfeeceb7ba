/*
 * Serializable holder for the catalog's car list. Clone returns a new holder that shares the same
 * list instance and does not copy it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RayPlugin
{
    [Serializable]
    public class CatalogSettings : ICloneable
    {
        /// <summary>
        /// If older saved data lacks this field, it stays null after deserialization.
        /// </summary>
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
            return new CatalogSettings
            {
                Cars = _cars
            };
        }
    }
}
