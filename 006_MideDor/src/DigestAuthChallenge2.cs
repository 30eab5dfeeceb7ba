using System;
using System.Linq;
using System.Security.Cryptography;

/// <summary>
/// Class that gets the user data from an authentication response.
/// Currently, used, when a 401-authentication message is send from the server.
/// </summary>
public class DigestAuthChallenge2
{
    public string                       Realm;
    public string                       Nonce;
    public string                       Method;
    public string                       Qop;
    public string                       Opaque;
    public string                       Algorithm;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="response">rtsp-response</param>
    /// <param name="method">rtsp-method</param>
    public DigestAuthChallenge2(string response, string method)
    {
        // Realm and nonce are read between double quotes; an unquoted value is not picked up.
        this.Realm = StringHandler.GetFieldValue(response, "realm=", new char[] { '"' }, new char[] { '"' });
        this.Nonce = StringHandler.GetFieldValue(response, "nonce=", new char[] { '"' }, new char[] { '"' });

        // Qop is read only when the reply mentions "qop", and runs from the first quote to the
        // next comma or closing quote.
        if (response.Contains("qop"))
            this.Qop = StringHandler.GetFieldValue(response, "qop=", new char[] { '"' }, new char[] { ',', '"' });

        this.Method = method;
    }
}
