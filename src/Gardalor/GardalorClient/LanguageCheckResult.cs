/*
 * Holds the outcome of a language check: whether it failed, and the recorded message, which may be
 * null.
 */
namespace Gardalor.GardalorClient
{
    internal class LanguageCheckResult
    {
        public bool CheckFail { get; private set; }
        public string ErrorMessage { get; private set; }

        public LanguageCheckResult(bool checkFail, string errorMessage)
        {
            CheckFail = checkFail;
            ErrorMessage = errorMessage;
        }
    }
}
