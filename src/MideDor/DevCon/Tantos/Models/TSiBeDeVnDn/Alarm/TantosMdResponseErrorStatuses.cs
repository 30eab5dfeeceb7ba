/*
 * Response error statuses; zero, the default value, is ErrorInSessionId rather than NoError.
 */
using System.Security.Cryptography;

namespace MideDor.DevCon.Tantos.Models.TSiBeDeVnDn.Alarm
{
    public enum TantosMdResponseErrorStatuses
    {
        ErrorInSessionId = 0,
        UnknownDeviceError = 1,
        NoError = 2
    }
}
