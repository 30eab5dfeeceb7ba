/*
 * Holds the car list shown in the catalog settings view; only assigning a new list to Cars raises
 * PropertyChanged, and adding or removing items in the current list raises nothing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RayPlugin;

internal class RayCatalogModel : INotifyPropertyChanged
{
    private List<Car> _cars;

    public List<Car> Cars
    {
        get { return _cars; }
        set
        {
            _cars = value;
            OnPropertyChanged();
        }
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
