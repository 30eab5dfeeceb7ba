/*
 * Hosts the report's chart, exposed as LineChart, and returns itself as its view.
 */
using System.Windows.Controls;

public partial class ReportPresentationControl : UserControl
{
	public ReportPresentationControl()
	{
		InitializeComponent();
	}

	public UserControl View
	{
		get
		{
			return this;
		}
	}
}
