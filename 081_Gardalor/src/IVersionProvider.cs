using Gardalor;

public interface IVersionProvider : IService
{
    string GetVersion();
}
