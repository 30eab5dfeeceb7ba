internal class ChannelSettingsView : System.Windows.Controls.UserControl, System.IDisposable, System.Windows.Markup.IComponentConnector
{
	internal GUISDK.ExtendedTree DeviceTree;

	public ChannelSettingsView()
	{
		this.InitializeComponent();
		this.DataContextChanged += this.OnDataContextChanged;
	}

	public void Dispose()
	{
		this.DataContextChanged -= this.OnDataContextChanged;
	}

	private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
	{
		(e.NewValue as ChannelSettingsViewModel)?.SetDeviceTree(this.DeviceTree);
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public void InitializeComponent()
	{
		if (this._contentLoaded)
		{
			return;
		}
		this._contentLoaded = true;
		System.Uri resourceLocator = new System.Uri("/OrionModulePlugin;component/gui/channelsettingsview.xaml", System.UriKind.Relative);
		System.Windows.Application.LoadComponent(this, resourceLocator);
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
	{
		if (connectionId == 1)
		{
			this.DeviceTree = (GUISDK.ExtendedTree)target;
			return;
		}
		this._contentLoaded = true;
	}

	private bool _contentLoaded;
}
