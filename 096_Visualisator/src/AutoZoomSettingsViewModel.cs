/*
 * View model for the auto-zoom settings editor. The constructor builds a new AutoZoomSettings from
 * the one passed in, and every edit goes to that instance, which Settings exposes. The four size
 * properties are kept in two-way sync with two interactive size-setter view models, one for the
 * maximal and one for the minimal object size. Each setter writes the settings and pushes the
 * value into its size view model. Changes made in a size view model come back through
 * OnSizeViewModelPropertyChanged, which writes only when the value differs by more than 0.01.
 */
using Gardalor;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor.Analysis;
using AutoZoom;
using GUISDK;
using GUISDK.HotKeys;
using Localization;

public class AutoZoomSettingsViewModel : INotifyPropertyChanged
{
    private readonly AutoZoomSettings _settings;
    private bool _showZoomCoeff;
    private readonly GUISDK.Plugins.InteractiveSizeSetter.InteractiveSizeSetterViewModel _maximalSizeVM;
    private readonly GUISDK.Plugins.InteractiveSizeSetter.InteractiveSizeSetterViewModel _minimalSizeVM;

    public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };

    public AutoZoomSettingsViewModel(Visual visual, Guid channelId, AutoZoomSettings settings)
    {
        _settings = new AutoZoomSettings(settings);
        // Assigning through the property leaves the value as it is, but it also sets ShowZoomCoeff
        // to match and raises both change events.
        MergeAllObjects = _settings.MergeAllObjects;

        var maximalSize = new System.Windows.Size(_settings.MaxObjectWidth, _settings.MaxObjectHeight);
        var minimalSize = new System.Windows.Size(_settings.MinObjectWidth, _settings.MinObjectHeight);

        this._maximalSizeVM = new GUISDK.Plugins.InteractiveSizeSetter.InteractiveSizeSetterViewModel(visual, maximalSize) { Limitation = GUISDK.Plugins.InteractiveSizeSetter.Limitation.Minsize, ChannelId = channelId };
        this._minimalSizeVM = new GUISDK.Plugins.InteractiveSizeSetter.InteractiveSizeSetterViewModel(visual, minimalSize) { Limitation = GUISDK.Plugins.InteractiveSizeSetter.Limitation.Maxsize, ChannelId = channelId };

        // Both size view models share one handler, which tells them apart by reference.
        this._maximalSizeVM.PropertyChanged += this.OnSizeViewModelPropertyChanged;
        this._minimalSizeVM.PropertyChanged += this.OnSizeViewModelPropertyChanged;
    }

    private void OnSizeViewModelPropertyChanged(object _, PropertyChangedEventArgs args)
    {
        // A sender that is not a size view model, or is null, is ignored.
        var vm = _ as GUISDK.Plugins.InteractiveSizeSetter.InteractiveSizeSetterViewModel;
        if (vm == null)
            return;

        var propertyName = args.PropertyName;

        if (vm == this._maximalSizeVM)
        {
            switch (propertyName)
            {
                case "ObjWidth":
                    {
                        var width = vm.ObjWidth;
                        // The 0.01 tolerance ends the feedback loop. If MaxObjectWidth is 100 and
                        // the view model reports 100.005, the difference is 0.005 and nothing is
                        // written back. A real change of 120 goes through the property setter,
                        // which puts 120 back into vm.ObjWidth; by then both sides are equal.
                        if (Math.Abs(this.MaxObjectWidth - width) > 0.01)
                        {
                            this.MaxObjectWidth = vm.ObjWidth;
                        }
                        break;
                    }
                case "ObjHeight":
                    {
                        var height = vm.ObjHeight;
                        if (Math.Abs(this.MaxObjectHeight - height) > 0.01)
                        {
                            this.MaxObjectHeight = vm.ObjHeight;
                        }
                        break;
                    }
                default: break;
            }
        }
        else if (vm == this._minimalSizeVM)
        {
            switch (propertyName)
            {
                case "ObjWidth":
                    {
                        var width = vm.ObjWidth;
                        if (Math.Abs(this.MinObjectWidth - width) > 0.01)
                        {
                            this.MinObjectWidth = vm.ObjWidth;
                        }
                        break;
                    }
                case "ObjHeight":
                    {
                        var height = vm.ObjHeight;
                        if (Math.Abs(this.MinObjectHeight - height) > 0.01)
                        {
                            this.MinObjectHeight = vm.ObjHeight;
                        }
                        break;
                    }
                default: break;
            }
        }
    }

    /// <summary>
    /// The edited AutoZoomSettings instance built in the constructor; read it after editing to
    /// collect the result.
    /// </summary>
    public AutoZoomSettings Settings
    {
        get { return _settings; }
    }

    public double ZoomCoefficient
    {
        get { return _settings.ZoomCoefficient; }
        set
        {
            _settings.ZoomCoefficient = value;
            OnPropertyChanged("ZoomCoefficient");
        }
    }

    /// <summary>
    /// Always Collapsed, so the merge option stays hidden whatever MergeAllObjects holds.
    /// </summary>
    public Visibility ShowMergeAllObjectsOption
    {
        get { return Visibility.Collapsed; }
    }

    public bool MergeAllObjects
    {
        get { return _settings.MergeAllObjects; }
        set
        {
            _settings.MergeAllObjects = value;
            // ShowZoomCoeff follows MergeAllObjects, so switching merging on also shows the
            // coefficient and switching it off hides it.
            ShowZoomCoeff = value;
            OnPropertyChanged("MergeAllObjects");
        }
    }

    public bool ShowZoomCoeff
    {
        get { return _showZoomCoeff; }
        set
        {
            _showZoomCoeff = value;
            OnPropertyChanged("ShowZoomCoeff");
        }
    }

    public double MaxObjectWidth
    {
        get { return _settings.MaxObjectWidth; }
        set
        {
            _settings.MaxObjectWidth = value;
            // The value is written to the settings first and then read back through the getter
            // into the size view model. A change event that comes back from there finds equal
            // values and stops at the tolerance check.
            _maximalSizeVM.ObjWidth = MaxObjectWidth;
            OnPropertyChanged("MaxObjectWidth");
        }
    }

    public double MinObjectWidth
    {
        get { return _settings.MinObjectWidth; }
        set
        {
            _settings.MinObjectWidth = value;
            _minimalSizeVM.ObjWidth = MinObjectWidth;
            OnPropertyChanged("MinObjectWidth");
        }
    }

    public double MaxObjectHeight
    {
        get { return _settings.MaxObjectHeight; }
        set
        {
            _settings.MaxObjectHeight = value;
            _maximalSizeVM.ObjHeight = MaxObjectHeight;
            OnPropertyChanged("MaxObjectHeight");
        }
    }

    public double MinObjectHeight
    {
        get { return _settings.MinObjectHeight; }
        set
        {
            _settings.MinObjectHeight = value;
            _minimalSizeVM.ObjHeight = MinObjectHeight;
            OnPropertyChanged("MinObjectHeight");
        }
    }

    public GUISDK.Plugins.InteractiveSizeSetter.InteractiveSizeSetterViewModel MaximalSizeViewModel
    {
        get { return _maximalSizeVM; }
    }

    public GUISDK.Plugins.InteractiveSizeSetter.InteractiveSizeSetterViewModel MinimalSizeViewModel
    {
        get { return _minimalSizeVM; }
    }

    /// <summary>
    /// PropertyChanged starts with an empty handler, so it is never null and needs no check before
    /// it is raised.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
}
