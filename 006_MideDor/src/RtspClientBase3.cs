using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using MideDor.DevCon.IPc.Basic.RTP.Core;
using RtspCommandType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType;
using AuthenticationType = MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType;

public abstract class RtspClientBase3
{
    #region private fields
    /// <summary>
    /// IP address of the camera.
    /// </summary>
    protected string Host;

    /// <summary>
    /// RTSP port of the camera.
    /// </summary>
    protected int Port;

    /// <summary>
    /// Path to address the transmitter source of the RTSP stream.
    /// </summary>
    protected string Path;

    /// <summary>
    /// Whether to do the internal broadcast of data to the RTP protocol receivers?
    /// </summary>
    protected bool UseTcpTransport;

    /// <summary>
    /// Whether to give uninformative messages on system errors via the log.
    /// </summary>
    protected bool _RaiseCommonExceptions;

    /// <summary>
    /// Login to access the camera.
    /// </summary>
    /// <remarks>If the login is not required, specify an empty string.</remarks>
    protected string Username;

    /// <summary>
    /// Password to access the camera.
    /// </summary>
    /// <remarks>If the password is not required, specify an empty string.</remarks>
    protected string Password;

    /// <summary>
    /// Authentication protocol during RTSP session
    /// </summary>
    protected AuthenticationType AuthMethod;

    /// <summary>
    /// The description of the video stream that is requested.
    /// </summary>
    protected RtspSession3 Session;
    #endregion

    public abstract void _ReceiveData(Action<byte[], bool> videoHandler, Action<byte[], bool> audioHandler, Action<byte[], bool> metadataHandler, Action<byte[]> rawHandler, CancellationToken cancellationToken);

    /// <summary>
    /// Sending to a network stream an RTSP request.
    /// </summary>
    /// <param name="query">Request text.</param>
    /// <param name="commandType">Query Type.</param>
    /// <returns>Success?</returns>
    protected abstract bool _RtspSend(string query, RtspCommandType commandType);

    /// <summary>
    /// Reception and parsing the response to the RTSP request.
    /// </summary>
    /// <param name="timeout">Timeout.</param>
    /// <param name="commandType">Query Type.</param>
    /// <returns>Success?</returns>
    protected abstract string _RtspRecieve(int timeout, RtspCommandType commandType);

    /// <summary>
    /// Establish a TCP connection to the camera.
    /// </summary>
    /// <returns>Success?</returns>
    protected abstract bool _OpenTcpConnection();

    /// <summary>
    /// OPTIONS A request.
    /// </summary>
    /// <returns>Formed RTSP OPTIONS request.</returns>
    protected abstract string _RequestOptions();

    /// <summary>
    /// Analyze the answer to the request OPTIONS
    /// </summary>
    /// <param name="answer">Answer camera</param>
    /// <returns>Success?</returns>
    protected abstract bool _AnalyzeOptionsResponse(string answer);

    /// <summary>
    /// DESCRIBE A request.
    /// </summary>
    /// <returns>Formed RTSP DESCRIBE request.</returns>
    protected abstract string _RequestDescribe();

    /// <summary>
    /// Analyze the answer to the request DESCRIBE
    /// </summary>
    /// <param name="answer">Answer camera</param>
    /// <returns>Success?</returns>
    protected abstract bool _AnalyzeDescribeResponse(string answer);

    /// <summary>
    /// Establish a request video stream.
    /// </summary>
    /// <returns>Form the request video stream.</returns>
    protected abstract string _Establish();

    /// <summary>
    /// Analysis response to request ESTABLISH Video
    /// </summary>
    /// <param name="answer">Answer camera.</param>
    /// <returns>Success?</returns>
    protected abstract bool _ProcessingAnswerSetupVideo(string answer);

    /// <summary>
    /// Establishment of the audio request stream.
    /// </summary>
    /// <returns>Formation of a request audio stream.</returns>
    protected abstract string _EstablishAudio();

    /// <summary>
    /// Analysis response to request ESTABLISH AUDIO
    /// </summary>
    /// <param name="answer">Answer camera.</param>
    /// <returns>Success?</returns>
    protected abstract bool _ProcessingAnswerSetupAudio(string answer);

    /// <summary>
    /// Establishing metadata request stream.
    /// </summary>
    /// <returns>Formation of a request metadata stream.</returns>
    protected abstract string _EstablishMetadata();

    /// <summary>
    /// Analysis to the camera by means of METADATA respond to a request
    /// </summary>
    /// <param name="answer">Answer camera.</param>
    /// <returns>Success?</returns>
    protected abstract bool _ProcessingAnswerSetupMetadata(string answer);

    /// <summary>
    /// Request broadcast to the camera.
    /// </summary>
    /// <returns>Formation of a request to start broadcasting.</returns>
    protected abstract string _Play();

    /// <summary>
    /// Analysis response to PLAY request
    /// </summary>
    /// <param name="answer">Answer camera.</param>
    /// <returns>Success?</returns>
    protected abstract bool _ProcessingAnswerPlay(string answer);

    /// <summary>
    /// Request to stop broadcasting to the camera.
    /// </summary>
    /// <returns>Formation of a request to stop broadcasting.</returns>
    protected abstract string _Teardown();

    /// <summary>
    /// Analysis response to TEARDOWN request
    /// </summary>
    /// <param name="answer">Camera response.</param>
    /// <returns>The transfer of data successfully stopped?</returns>
    protected abstract bool _ProcessingAnswerTeardown(string answer);

    /// <summary>
    /// Sending a request via the RTSP protocol.
    /// </summary>
    /// <param name="networkStream">Network stream cameras.</param>
    /// <param name="response">Request to the camera via the RTSP protocol.</param>
    /// <param name="commandType">RTSP set type of command.</param>
    /// <returns>Success?</returns>
    public static bool RtspSending(NetworkStream networkStream, string response, RtspCommandType commandType)
    {
        // Write errors are logged with the Authorization value masked and reported as false, never
        // rethrown.
        try
        {
            // A null stream or an empty request writes nothing and reports failure.
            if (networkStream == null || string.IsNullOrEmpty(response))
            {
                return false;
            }

            // The request is sent as UTF-8 in a single Write, so it must already carry its own
            // line endings and blank line.
            byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes(response);
            networkStream.Write(sendBytes, 0, sendBytes.Length);

            return true;
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error When sending data to the RTSP: \n protocol" + _HideCredentials(response));
            return false;
        }
    }

    /// <summary>
    /// Receiving response from the RTSP protocol.
    /// </summary>
    /// <param name="networkStream">Network stream cameras.</param>
    /// <param name="searchBytes">Byte sequence represents the end of the RTSP command.</param>
    /// <param name="timeout">Timeout.</param>
    /// <param name="commandType">RTSP set type of command.</param>
    /// <returns></returns>
    public static string RtspRecieving(NetworkStream networkStream, byte[] searchBytes, int timeout, RtspCommandType commandType)
    {
        try
        {
            // Teardown is never read: the method returns null, just as on a missing stream or an
            // error.
            if (networkStream == null || commandType == RtspCommandType.Teardown)
            {
                return null;
            }

            // Initialize a buffer 100 kbytes.
            byte[] receiveResult = new byte[1024 * 100];
            int searchLength = 1;
            if (commandType != RtspCommandType.Play)
            {
                searchLength = 1024 * 5;
            }

            int findIndex = -1;
            int packagesSize = 0;
            int sizeBuf = 0;
            // Play reads one byte at a time so the loop can stop right after the blank line that
            // ends the headers, and the bytes that follow stay unread in the stream. Other
            // commands read up to 5 KB per call and end only on silence or a closed stream.
            while ((sizeBuf = networkStream.Read(receiveResult, packagesSize, searchLength)) > 0)
            {
                packagesSize += sizeBuf;

                // Check the buffer size.
                while (packagesSize + searchLength > receiveResult.Length)
                {
                    // Zoom Buffer factor of 2.
                    Array.Resize<byte>(ref receiveResult, receiveResult.Length * 2);
                }

                if (commandType == RtspCommandType.Play)
                {
                    findIndex = RtspResponseParser.Search(receiveResult, searchBytes, 0, packagesSize);
                    if (findIndex > 0)
                    {
                        break;
                    }
                }

                // If the data ends from the camera - we leave the loop.
                if (!networkStream.DataAvailable)
                {
                    # region timeout
                    // Waiting for a response from the camera.
                    ThreadHelper.Sleep(timeout);
                    #endregion

                    if (!networkStream.DataAvailable)
                    {
                        break;
                    }
                }
            }

            // Everything read so far is decoded as UTF-8. An empty string means the stream closed
            // before any byte came, which differs from null.
            return System.Text.Encoding.UTF8.GetString(receiveResult, 0, packagesSize);
        }
        catch (Exception ea)
        {
            Logger.Error(ea, "Error reading data from the Camera via the RTSP protocol when establishing a connection.");
            return null;
        }
    }

    /// <summary>
    /// The description of the video stream that is requested.
    /// </summary>
    public RtspSession3 Session2
    {
        get { return this.Session; }
    }

    /// <summary>
    /// Type of requested video streams.
    /// </summary>
    public RtspStreamType StreamType
    {
        // Session is never assigned in this class. A derived class must set it before StreamType,
        // Session2 users or _MethodStart run, or these throw NullReferenceException.
        get { return this.Session.StreamType; }
        set { this.Session.StreamType = value; }
    }

    static RtspClientBase3()
    {
    }

    /// <summary>
    /// Meaningful use of the operation timeout on each of the communication channels.
    /// </summary>
    protected int Timeout = 200;

    /// <summary>
    /// Data array to search for a sign of the end of the RTSP command to UDP protocol.
    /// </summary>
    protected byte[] HeaderTerminator = new byte[] { 13, 10, 13, 10 };

    /// <summary>
    /// RTSP client class.
    /// </summary>
    /// <param name="login">Login to access the camera.</param>
    /// <param name="password">Password to access the camera.</param>
    /// <param name="type">Type of requested video stream.</param>
    /// <param name="ip">IP address of the camera.</param>
    /// <param name="port">RTSP port of the camera.</param>
    /// <param name="path">Path to address the transmitter source of the RTSP stream.</param>
    /// <param name="internalRedirect">Whether to do the internal broadcast of data to the RTP protocol receivers?</param>
    /// <param name="raiseCommonExceptions">Whether to give uninformative messages on system errors via the log?</param>
    public RtspClientBase3(string login, string password, RtspStreamType type, string ip, int port, string path, bool internalRedirect, bool raiseCommonExceptions)
    {
        this.Username = login;
        this.Password = password;
        this.Host = ip;
        this.Port = port;
        this.Path = path;
        // UseTcpTransport takes the internalRedirect argument. AuthMethod, Session and the timeout
        // are not set by this constructor.
        this.UseTcpTransport = internalRedirect;
        this._RaiseCommonExceptions = raiseCommonExceptions;
    }

    /// <summary>
    /// Whether the authentication parameters of the camera are set?
    /// </summary>
    public bool HasCredentials
    {
        get
        {
            // True as soon as either the login or the password is non-empty.
            if (string.IsNullOrEmpty(this.Username) && string.IsNullOrEmpty(this.Password))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Starting a session of RTP data acquisition from the RTSP protocol data source.
    /// </summary>
    /// <returns>
    /// In case of successful connection to the data source.
    /// </returns>
    public virtual bool _MethodStart()
    {
        // The TCP connection must be open before any request. OPTIONS is not sent in this
        // sequence.
        if (!this._OpenTcpConnection())
        {
            return false;
        }

        if (!this._SendRequestDescribe())
        {
            return false;
        }

        // StreamType is read after DESCRIBE, so a value set while the answer was analyzed is the
        // one used. Unknown stops the start here.
        if (this.StreamType == RtspStreamType.Unknown)
        {
            return false;
        }

        // SETUP runs in a fixed order: video, then audio, then metadata, and PLAY only after all
        // requested tracks are set up. Any failure returns false at once and sends no TEARDOWN for
        // tracks already set up.
        if (this.StreamType == RtspStreamType.VideoAndAudio
            || this.StreamType == RtspStreamType.VideoOnly
            || this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata
            || this.StreamType == RtspStreamType.VideoAndMetadata)
        {
            if (!this._SendRequestSetupVideo())
            {
                return false;
            }
        }

        if (this.StreamType == RtspStreamType.VideoAndAudio
            || this.StreamType == RtspStreamType.AudioOnly
            || this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            if (!this._SendRequestSetupAudio())
            {
                return false;
            }
        }

        if (this.StreamType == RtspStreamType.VideoAndMetadata
            || this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            if (!this._SendRequestSetupMetadata())
            {
                return false;
            }
        }

        if (!this._SendRequestPlay())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Completion of the session of data acquisition work.
    /// </summary>
    /// <returns>
    /// In case of successful completion of the RTP session.
    /// </returns>
    public virtual bool _MethodStop()
    {
        try
        {
            // Any exception during TEARDOWN is logged and reported as false, so stopping never
            // throws.
            if (this._SendRequestTeardown())
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ea)
        {
            Logger.Error(ea, "");
            return false;
        }
    }

    /// <summary>
    /// Holding OPTIONS request to the RTSP camera.
    /// </summary>
    /// <returns>Success or not?</returns>
    protected bool _SendRequestOptions()
    {
        // OPTIONS goes through the same send-and-receive dialogue. The answer is analyzed only if
        // the dialogue itself succeeded.
        string answer = this._RequestOptions();
        string answerOptionsFromRtp = string.Empty;

        if (!this._DialogueRtsp(answer, out answerOptionsFromRtp, this.Timeout, RtspCommandType.Options))
        {
            return false;
        }

        return this._AnalyzeOptionsResponse(answerOptionsFromRtp);
    }

    /// <summary>
    /// Holding DESCRIBE request to the RTSP camera.
    /// </summary>
    /// <returns>Success or not?</returns>
    protected bool _SendRequestDescribe()
    {
        bool success = false;
        string answer = string.Empty;
        string query = string.Empty;
        // The query string is everything from the first '?'. Example: "/live?ch=1" gives "?ch=1".
        // It is taken only if '?' is past index 0, so a path starting with '?' gives "".
        int findQuestion = this.Path.IndexOf("?");
        this.Session.QueryString = findQuestion > 0 ? this.Path.Substring(findQuestion) : "";

        #region Conduct DESCRIBE
        query = this._RequestDescribe();
        Logger.Info("It begins the dispatch of Describe." + Environment.NewLine + "Request: " + _HideCredentials(query));

        if (!this._DialogueRtsp(query, out answer, this.Timeout, RtspCommandType.Describe))
        {
            return false;
        }
        Logger.Info("Accepted the answer to the Describe request." + Environment.NewLine + "Answer: " + answer);
        #endregion

        #region Processing Answer
        success = this._AnalyzeDescribeResponse(answer);
        #endregion

        // DESCRIBE is sent once more, and only once, when the first answer was rejected and
        // AuthMethod is not None. No code in this class sets AuthMethod, so the retry depends on a
        // derived class setting it before this point.
        if (!success && this.AuthMethod != AuthenticationType.None)
        {
            query = this._RequestDescribe();
            Logger.Info("It begins the dispatch of Describe." + Environment.NewLine + "Request: " + _HideCredentials(query));

            if (!this._DialogueRtsp(query, out answer, this.Timeout, RtspCommandType.Describe))
            {
                return false;
            }
            Logger.Info("Accepted the answer to the Describe request." + Environment.NewLine + "Answer: " + answer);

            success = this._AnalyzeDescribeResponse(answer);
        }

        return success;
    }

    /// <summary>
    /// Holding the phase of the SETUP query.
    /// </summary>
    /// <returns>Success?</returns>
    protected bool _SendRequestSetupVideo()
    {
        bool success = false;
        string answer = string.Empty;
        string query = string.Empty;
        if (!this.Session.HasContentBase)
        {
            int findQuestion = this.Path.IndexOf("?");
            this.Session.ContentBase = string.Format("rtsp://{0}{1}", this.Host, findQuestion > 0 ? this.Path.Substring(0, findQuestion) : this.Path);
        }

        #region Conduct SETUP
        query = this._Establish();
        Logger.Info("The send of Setup Video begins." + Environment.NewLine + "Request: " + _HideCredentials(query));

        answer = string.Empty;
        if (!this._DialogueRtsp(query, out answer, this.Timeout, RtspCommandType.SetupVideo))
        {
            return false;
        }
        Logger.Info("Accepted the answer to the SETUP Video request." + Environment.NewLine + "Answer: " + answer);
        #endregion

        #region Processing Answer
        success = this._ProcessingAnswerSetupVideo(answer);
        #endregion

        return success;
    }

    /// <summary>
    /// Holding the phase of the SETUP query to the audio.
    /// </summary>
    /// <returns>Success?</returns>
    protected bool _SendRequestSetupAudio()
    {
        bool success = false;
        string answer = string.Empty;
        string query = string.Empty;

        #region Conduct SETUP
        query = this._EstablishAudio();
        Logger.Info("The send of Setup Audio begins." + Environment.NewLine + "Request: " + _HideCredentials(query));

        answer = string.Empty;
        if (!this._DialogueRtsp(query, out answer, this.Timeout, RtspCommandType.SetupAudio))
        {
            return false;
        }
        Logger.Info("Accepted the answer to the SETUP AUDIO request." + Environment.NewLine + "Answer: " + answer);
        #endregion

        #region Processing Answer
        success = this._ProcessingAnswerSetupAudio(answer);
        #endregion

        return success;
    }

    /// <summary>
    /// Holding the phase of the query SETUP to metadata
    /// </summary>
    /// <returns>Success?</returns>
    protected bool _SendRequestSetupMetadata()
    {
        bool success = false;
        string answer = string.Empty;
        string query = string.Empty;

        #region Conduct SETUP
        query = this._EstablishMetadata();
        Logger.Info("It begins the administration of Setup Metadata." + Environment.NewLine + "Request: " + _HideCredentials(query));

        answer = string.Empty;
        if (!this._DialogueRtsp(query, out answer, this.Timeout, RtspCommandType.SetupMetadata))
        {
            return false;
        }
        Logger.Info("Accepted the answer to the request of Setup Metadata." + Environment.NewLine + "Answer: " + answer);
        #endregion

        #region Processing Answer
        success = this._ProcessingAnswerSetupMetadata(answer);
        #endregion

        return success;
    }

    /// <summary>
    /// Holding a sequence of requests to become PLAY.
    /// </summary>
    /// <returns>Successful execution of the PLAY stage?</returns>
    protected bool _SendRequestPlay()
    {
        bool success = false;
        string answer = string.Empty;
        string query = string.Empty;

        #region Conduct Setup Option
        query = this._Play();
        Logger.Info("Becoming PLAY starts." + Environment.NewLine + "Request: " + _HideCredentials(query));

        answer = string.Empty;
        if (!this._DialogueRtsp(query, out answer, this.Timeout, RtspCommandType.Play))
        {
            return false;
        }
        Logger.Info("Accepted the answer to the Play request." + Environment.NewLine + "Answer: " + answer);
        #endregion

        #region Processing Answer
        success = this._ProcessingAnswerPlay(answer);
        #endregion

        return success;
    }

    /// <summary>
    /// Holding a sequence of requests to stop broadcasting to the camera.
    /// </summary>
    /// <returns>In case of successful completion of the RTP session</returns>
    protected bool _SendRequestTeardown()
    {
        bool success = false;
        string answer = string.Empty;
        string query = string.Empty;

        #region Conduct Teardown Option
        query = this._Teardown();
        Logger.Info("Tearing Teardown begins." + Environment.NewLine + "Request: " + _HideCredentials(query));

        answer = string.Empty;
        // A failed dialogue returns false without analyzing the answer. The analysis decides
        // success only after a non-null answer.
        if (!this._DialogueRtsp(query, out answer, this.Timeout, RtspCommandType.Teardown))
        {
            return false;
        }
        Logger.Info("Accepted the answer to the Teardown request." + Environment.NewLine + "Answer: " + answer);
        #endregion

        #region Processing Answer
        success = this._ProcessingAnswerTeardown(answer);
        #endregion

        return success;
    }

    /// <summary>
    /// Do hold out requests RTSP session start.
    /// </summary>
    /// <param name="url">Query Address</param>
    /// <param name="answer">Camera response</param>
    /// <param name="timeout">Communication timeout</param>
    /// <returns>True - if the request succeeds.</returns>
    protected bool _DialogueRtsp(string url, out string answer, int timeout, RtspCommandType commandType)
    {
        // answer is set first so the out value is defined on every return path.
        answer = string.Empty;
        try
        {
            if (!this._RtspSend(url, commandType))
            {
                Logger.Info("Failure when sending a message " + commandType.ToString() + " Cameras according to the RTSP protocol.");
                return false;
            }

            answer = this._RtspRecieve(timeout, commandType);
            // Only null counts as a failed receive. An empty answer passes on to the analysis
            // step.
            if (answer == null)
            {
                Logger.Info("Failure when receiving a message " + commandType.ToString() + " From the camera via the RTSP protocol.");
                return false;
            }
        }
        catch (Exception ea)
        {
            Logger.Error(ea, "Error with network interaction with the camera via the RTSP protocol.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Hides the value of the Authorization header of a request before logging.
    /// </summary>
    private static string _HideCredentials(string query)
    {
        // Multiline and case-insensitive: each line starting with "Authorization:" keeps its
        // header name and loses the rest up to the line break. A null query gives "" so logging
        // never throws here.
        return Regex.Replace(query ?? string.Empty, @"(?im)^(Authorization:)[^\r\n]*", "$1 ***");
    }
}
