/*
 * Holds the car list shown in the catalog settings view and raises PropertyChanged on each
 * assignment of Cars so bindings reload; changes inside the list raise nothing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GyrfalconPlugin;

internal class CatalogModel : INotifyPropertyChanged
{
	private List<Car> _cars;

	public List<Car> Cars
	{
		get { return _cars; }
		set
		{
			_cars = value;
			RaisePropertyChanged();
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;

	protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
