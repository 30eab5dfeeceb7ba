/*
 * Supplies the WPF settings view for AndromedaExternalAction, linked to it by the
 * RegisterSettingsControl attribute. The constructor calls InitializeComponent, which loads the
 * compiled XAML resource through Application.LoadComponent, and Connect only sets the load flag.
 */
using Gardalor;
using System;
using System.Windows;
using System.Windows.Controls;
using Gardalor.GUI.Action_;
using Andromeda;

[RegisterSettingsControl(typeof(AndromedaExternalAction))]
public class AndromedaExternalActionSettingsControl : UserControl, System.Windows.Markup.IComponentConnector
{
	public AndromedaExternalActionSettingsControl()
	{
		InitializeComponent();
	}

	[System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public void InitializeComponent()
	{
		if (this._contentLoaded)
		{
			return;
		}
		this._contentLoaded = true;
		Uri resourceLocator = new Uri("/Andromeda;component/andromedaexternalactionsettings.xaml", UriKind.Relative);
		Application.LoadComponent(this, resourceLocator);
	}

	[System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0"), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
	{
		this._contentLoaded = true;
	}

	/// <summary>
	/// Set before loading, so any later InitializeComponent call returns without loading the XAML a
	/// second time.
	/// </summary>
	private bool _contentLoaded;
}
