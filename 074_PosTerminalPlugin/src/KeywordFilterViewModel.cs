/*
 * Holds one filter keyword as a change-notifying property for binding.
 */
using GUISDK.Helpers;

internal class KeywordFilterViewModel : BaseViewModel
{
    public string FilterKeyword
    {
        get => NotifyPropertyGet(() => FilterKeyword);
        set => NotifyPropertySet(() => FilterKeyword, value);
    }
}
