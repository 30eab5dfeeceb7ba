namespace GUISDK
{
    /// <summary>The reports' collection with AddRange (111's and 091's report lists): the served MvvmHelpers one, under GUISDK's name.</summary>
    public class ObservableRangeCollection<T> : MvvmHelpers.ObservableRangeCollection<T>
    {
    }
}
