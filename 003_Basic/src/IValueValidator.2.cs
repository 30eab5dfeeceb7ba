/// <summary>
/// Checks whether a value is in range for a given index.
/// </summary>
public interface IValueValidator {
	bool IsInRange(int index, double value);
}
