/// <summary>
/// Two arrays of numbers the server keeps (its noise sample tables), read without copying.
/// </summary>
public interface IIntArrayPair
{
    int[] K2Arr1 { get; }

    int[] K2Arr2 { get; }
}
