using AutoZoom.Client;
using GUISDK;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;


/// <summary>
/// AutoZoomSettingsEditor
/// </summary>
public partial class AutoZoomSettingsEditor : System.Windows.Window, System.Windows.Markup.IComponentConnector {
    
    internal GUISDK.InteractiveSizeSetter MinimalSizeSetter;
    
    internal GUISDK.InteractiveSizeSetter MaximalSizeSetter;
    
    internal System.Windows.Controls.CheckBox MergeAllObjectsCheckBox;
    
    internal System.Windows.Controls.Button SaveButton;
    
    internal System.Windows.Controls.Button CancelButton;
    
    private bool _contentLoaded;
    
    /// <summary>
    /// InitializeComponent
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
        if (_contentLoaded) {
            return;
        }
        _contentLoaded = true;
        System.Uri resourceLocater = new System.Uri("/AutoZoom.Client;component/gui/autozoomsettingseditor.xaml", System.UriKind.Relative);
        
        System.Windows.Application.LoadComponent(this, resourceLocater);
    }
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
        switch (connectionId)
        {
        case 1:
        this.MinimalSizeSetter = ((GUISDK.InteractiveSizeSetter)(target));
        return;
        case 2:
        this.MaximalSizeSetter = ((GUISDK.InteractiveSizeSetter)(target));
        return;
        case 3:
        this.MergeAllObjectsCheckBox = ((System.Windows.Controls.CheckBox)(target));
        return;
        case 4:
        this.SaveButton = ((System.Windows.Controls.Button)(target));
        return;
        case 5:
        this.CancelButton = ((System.Windows.Controls.Button)(target));
        return;
        }
        this._contentLoaded = true;
    }
}
