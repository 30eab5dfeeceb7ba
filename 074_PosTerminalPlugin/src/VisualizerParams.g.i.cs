#pragma warning disable 1591

/// <summary>
/// PosTerminalVisualizerParamsEditor
/// </summary>
internal partial class PosTerminalVisualizerParamsEditor : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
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
        System.Uri resourceLocater = new System.Uri("/PosTerminalPlugin;component/visualization/visualizerparams/posterminalvisualizerp" +
                "aramseditor.xaml", System.UriKind.Relative);
        
#line 1 "..\..\..\..\Visualization\VisualizerParams\PosTerminalVisualizerParamsEditor.xaml"
        System.Windows.Application.LoadComponent(this, resourceLocater);
        
#line default
#line hidden
    }
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
        if (connectionId == 1) {
            
            #line 43 "..\..\..\..\Visualization\VisualizerParams\PosTerminalVisualizerParamsEditor.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ShowPopupColorPicker_OnClick);
            
            #line default
            #line hidden
            return;
        }
        this._contentLoaded = true;
    }
}

#pragma warning restore 1591
