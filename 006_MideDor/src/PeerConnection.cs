/*
 * Holds session data for one remote peer. Address and port are fixed at construction, while
 * sequence number, session id, state and credentials stay settable. Setting PhoneNumber also
 * caches its last two characters, so ResetCredentials clears that cache along with the phone
 * number. The step counter changes only through ResetStep and AdvanceStep.
 */
using System;
using System.Net;

internal class PeerConnection
{

    public const string ProductCode = "330103018000010254";
    
    private const uint InitialState = 1;
    
    private const int ProductSuffixLength = 2;
    
    private IPAddress remoteAddress;
    public IPAddress RemoteAddress
    {
        get { return remoteAddress; }
        private set { this.remoteAddress = value; }
    }

    private int port;
    public int Port
    {
        get { return port; }
        private set { this.port = value; }
    }

    private uint sequenceNumber;
    public uint SequenceNumber
    {
        get { return sequenceNumber; }
        set { this.sequenceNumber = value; }
    }

    private uint sessionId;
    public uint SessionId
    {
        get { return this.sessionId; }
        set { this.sessionId = value; }
    }

    private uint state;
    public uint State
    {
        get { return this.state; }
        set { this.state = value; }
    }
    
    private uint step;
    public uint Step
    {
        get { return this.step; }
        private set { this.step = value; }
    }
    
    private string userName;
    public string UserName
    {
        get { return this.userName; }
        set { this.userName = value; }
    }
    
    private string password;
    public string Password
    {
        get { return this.password; }
        set { this.password = value; }
    }
    
    private string displayName;
    public string DisplayName
    {
        get { return this.displayName; }
        set { this.displayName = value; }
    }
    
    private string phoneNumber;
    public string PhoneNumber
    {
        get { return this.phoneNumber; }
        set
        {
            this.phoneNumber = value;
            // The phone number needs at least two characters here: "5551234" caches "34", and null
            // or empty caches null.
            this.lastTwoDigits =
                String.IsNullOrEmpty(this.phoneNumber)
                    ? null
                    : this.phoneNumber.Substring(
                        this.phoneNumber.Length - 2, 2);
        }
    }
    
    private readonly String productSuffix; 
    public string ProductSuffix
    {
        get { return this.productSuffix; }
    }
    
    private const uint FirstStep = 1;
    
    private string lastTwoDigits;
    public string LastTwoDigits
    {
        get { return this.lastTwoDigits; }
    }

    /// <summary>
    /// UserName is kept; because PhoneNumber goes through its setter, LastTwoDigits becomes null as
    /// well.
    /// </summary>
    public void ResetCredentials()
    {
        this.PhoneNumber = null;
        this.Password = null;
        this.DisplayName = null;
    }

    public PeerConnection(IPAddress address, int remotePort)
    {
        // State starts at 1, but Step stays 0 until ResetStep is called.
        this.State = InitialState;
        this.RemoteAddress = address;
        this.Port = remotePort;
        // Takes the last two characters of the constant ProductCode, so every instance holds the
        // same suffix.
        this.productSuffix = ProductCode.Substring(
            ProductCode.Length - ProductSuffixLength, ProductSuffixLength);
    }

    public void ResetStep()
    {
        this.Step = 1u;
    }

    /// <summary>
    /// Adding 2 after a reset to 1 gives the sequence 1, 3, 5, so the step stays odd.
    /// </summary>
    public void AdvanceStep()
    {
        this.Step += 2u;
    }
}
