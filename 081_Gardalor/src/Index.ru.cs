/// <summary>
/// Declares a service whose IsEnabled property reports whether it is switched on.
/// </summary>
public interface IServiceToggle : Gardalor.IService
{
  bool IsEnabled { get; }
}
