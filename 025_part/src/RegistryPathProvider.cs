/// <summary>
/// Supplies one fixed registry key path, relative with no hive prefix, with backslashes escaped in
/// the literal.
/// </summary>
public class RegistryPathProvider : IRegistryPathProvider, Gardalor.IService
{
    #region Методы

        // Registry key
        [System.Runtime.CompilerServices.SpecialName]
        public string RegistryKeyPath()
        {
            return "SOFTWARE\\Brirarel\\BrirarelClientUpdate_Ultra";
        }
    #endregion
}
