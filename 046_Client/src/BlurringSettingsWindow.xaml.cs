/*
 * Sets up the blur settings window around a channel blur view model taken from the data context.
 * Each time the context changes to such a model, the window keeps it, wires the zone editor
 * control to that model's zone editor and channel, and binds two editor properties to it.
 * GetChannelSettings reads from the kept model, and Dispose releases the editor's viewers.
 */
using System.CodeDom.Compiler;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using MotionBlur.Common;
using System.Windows.Markup;
using System;
using System.Windows.Media.Media3D;
using GUISDK;

internal partial class BlurringSettingsWindow : Window, IDisposable
{
  private ChannelBlurViewModel _blurViewModel;

  public BlurringSettingsWindow()
  {
    this.InitializeComponent();
    this.DataContextChanged += (DependencyPropertyChangedEventHandler) ((src, e) =>
    {
      // A context of any other type leaves this field null and skips the binding step, while
      // bindings made for an earlier model stay in place.
      this._blurViewModel = e.NewValue as ChannelBlurViewModel;
      if (this._blurViewModel == null)
        return;
      this.SetBindings();
    });
  }

  public void Dispose()
  {
    this.zoneControl.ReleaseViewers();
  }

  /// <summary>
  /// A channel blur view model must already be the data context, because this reads from the kept
  /// field.
  /// </summary>
  public ChannelSpecificSettings GetChannelSettings()
  {
    return this._blurViewModel.GetChannelSpecificSettings();
  }

  private void SetBindings()
  {
    this.zoneControl.BindViewModel(this._blurViewModel.BlurZoneEditorVm, this._blurViewModel.ChannelId);
    this.SetMaskSelectionBindings();
  }

  /// <summary>
  /// Two-way mode makes changes to the selected zone or blur list in the editor write back to the
  /// view model.
  /// </summary>
  private void SetMaskSelectionBindings()
  {
    Binding binding1 = new Binding();
    binding1.Path = new PropertyPath("SelectedZoneIndex", new object[0]);
    binding1.Mode = BindingMode.TwoWay;
    binding1.Source = (object) this._blurViewModel;
    this.zoneControl.SetBinding(BlurZoneEditorView.SelectedZoneIndexProperty, (BindingBase) binding1);
    Binding binding2 = new Binding();
    binding2.Path = new PropertyPath("Blurs", new object[0]);
    binding2.Mode = BindingMode.TwoWay;
    binding2.Source = (object) this._blurViewModel;
    this.zoneControl.SetBinding(BlurZoneEditorView.BlurObjectsProperty, (BindingBase) binding2);
  }
}
