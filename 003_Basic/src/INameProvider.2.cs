/// <summary>
/// Single method returning a name string.
/// </summary>
public interface INameProvider {
	string GetName();
}
