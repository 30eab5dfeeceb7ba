#pragma warning disable 1591

/// <summary>
/// PosTerminalReceiptPanel
/// </summary>
internal partial class PosTerminalReceiptPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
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
        System.Uri resourceLocater = new System.Uri("/PosTerminalPlugin;component/visualization/posterminalreceiptpanel.xaml", System.UriKind.Relative);
        
#line 1 "..\..\..\Visualization\PosTerminalReceiptPanel.xaml"
        System.Windows.Application.LoadComponent(this, resourceLocater);
        
#line default
#line hidden
    }
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
        this._contentLoaded = true;
    }
}

#pragma warning restore 1591
