/// <summary>
/// Accepts or rejects a double value together with its integer index.
/// </summary>
public interface IValueValidator
{
  bool Validate(int index, double value);
}
