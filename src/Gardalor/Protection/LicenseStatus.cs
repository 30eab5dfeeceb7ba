namespace Gardalor.Protection
{
    /// <summary>
    /// The state of the installed licence as the licence environment reports it; its description names the
    /// edition the licence is for, which the server's edition must match.
    /// </summary>
    public class LicenseStatus
    {
        private readonly string _description;

        public LicenseStatus(string description)
        {
            _description = description;
        }

        public string GetDescription()
        {
            return _description;
        }
    }
}
