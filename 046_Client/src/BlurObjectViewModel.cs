/*
 * Holds one blur entry's display name and raises change notifications when it is set.
 */
using GUISDK.Helpers;

internal class BlurObjectViewModel: BaseViewModel
{
	public BlurObjectViewModel(string name)
	{
		Name = name;
	}

	public string Name
	{
		get { return NotifyPropertyGet(() => Name); }
		set { NotifyPropertySet(() => Name, value); }
	}
}
