/*
 * Contract for a check that accepts or rejects a single LogMessage.
 */
using CalraTec;

namespace MiteNo
{
    [McObfuscation(Obfuscation.Exclude)]
    interface ICheckMessage
    {
        bool VerifyMessage(LogMessage message);
    }
}
