/*
 * Answers an authenticated request with an XML list of the archive fragments recorded for one
 * channel between two times. ProcessRequest closes the request body, then checks login, channel
 * and user access and parses the fromtime and totime query values into an
 * ArchiveFragmentsParameters instance; a failed step ends the request. GetFragmentsList asks a
 * receiver built from the current user's auth info for the fragments, and the result is serialized
 * as XmlFragmentsList and written with an explicit content length.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.ServerLib;
using SymeZo.Utils;
using IArchiveFramesReceiverFabric = SymeZo.Hls.HlsArchiveFramesReceiverFabric;

namespace SymeZo.RequestProcessors
{
    /// <summary>
    /// Adds the requested time range to the shared channel parameters handled by the base class.
    /// </summary>
    internal class ArchiveFragmentsParameters : Parameters
    {
        public DateTime FromTime;
        public DateTime ToTime;

        public ArchiveFragmentsParameters(IChannelsConfigReader channelsConfigReader) : base(channelsConfigReader)
        {
        }

        /// <summary>
        /// Parses fromtime before totime, so a bad fromtime leaves totime unparsed, while a bad
        /// totime leaves FromTime already updated; the parse error text goes to the browser and
        /// false is returned.
        /// </summary>
        public bool ParseTime(Dictionary<string, string> parsedQueryParams, Action<string> writeTextToBrowser)
        {
            try
            {
                ParseTimestamp(parsedQueryParams, "fromtime", ref FromTime);
                ParseTimestamp(parsedQueryParams, "totime", ref ToTime);
            }
            catch (ParameterParseException parameterParseException)
            {
                writeTextToBrowser(parameterParseException.Message);
                return false;
            }

            return true;
        }
    }

    [RawRequestProcessorRegInfo(RequestName = "archivefragments", NeedAuth = true,
        RequestProcessorType = typeof (ArchiveFragmentsChannelRequestProcessor))]
    public class ArchiveFragmentsChannelRequestProcessor : HttpRequestProcessorBase
    {
        private readonly ArchiveFragmentsParameters _archiveFragmentsParameters;
        private readonly IArchiveFramesReceiverFabric _frameReceiverFabric;

        public ArchiveFragmentsChannelRequestProcessor(RequestValidator requestValidator, IAuthorizator authorizator,
            IChannelsConfigReader channelsConfigReader, IArchiveFramesReceiverFabric archiveFramesReceiverFabric) :
                base(requestValidator, authorizator, channelsConfigReader)
        {
            _frameReceiverFabric = archiveFramesReceiverFabric;
            _archiveFragmentsParameters = new ArchiveFragmentsParameters(channelsConfigReader);
        }

        protected override void AfterConstruct()
        {
            CurrentResponse.ContentType = "text/xml";
            CurrentResponse.AddHeader("Cache-Control", "no-cache,no-store,max-age=0,must-revalidate");
            CurrentResponse.AddHeader("Pragma", "no-cache");
            CurrentResponse.AddHeader("Expires", "Sat, 26 Jul 1997 05:00:00 GMT");
        }

        /// <summary>
        /// Stops at the first step that returns false, so the time range is parsed only once login,
        /// channel and access have passed.
        /// </summary>
        private bool ParseInputParameters()
        {
            if (!ParseLoginParametersFromCommandQuery())
            {
                return false;
            }

            if (!LoadChannelFromCommandOrSendError())
            {
                return false;
            }

            if (!LoadUserAndCheckAccessOrSendError())
            {
                return false;
            }

            return _archiveFragmentsParameters.ParseTime(ParsedQueryParams, WriteTextToBrowser);
        }

        public override void ProcessRequest()
        {
            CurrentRequest.InputStream.Close();

            // The catch also covers ParameterParseException thrown by the login, channel and
            // access steps; its message becomes the response text.
            try
            {
                if (!ParseInputParameters())
                {
                    return;
                }
            }
            catch (ParameterParseException parameterParseException)
            {
                WriteTextToBrowser(parameterParseException.Message);
                return;
            }

            // The list is serialized into one byte array first, so its length is known before the
            // body is written.
            var response = GetBytesFromObject(GetFragmentsList(_archiveFragmentsParameters.FromTime, _archiveFragmentsParameters.ToTime), false);
            CurrentResponse.ContentLength64 = response.Length;
            CurrentResponse.OutputStream.Write(response, 0, response.Length);
        }

        /// <summary>
        /// Virtual so a subclass can supply the list. A null result from the receiver yields an
        /// empty list, not an error, and each fragment gets a new random Id, so the same fragment
        /// has a different Id on every request.
        /// </summary>
        protected virtual XmlFragmentsList GetFragmentsList(DateTime fromTime, DateTime toTime)
        {
            var authInfo = CurrentUser.GetAuthInfo();

            var framesReceiver = _frameReceiverFabric.CreateFragmentsReceiver(authInfo);
            var fragmentsList = framesReceiver.GetOriginalFragments(GetChannelId(), fromTime, toTime, 50000, authInfo);

            var outputFragmentsList = new XmlFragmentsList();
            if (fragmentsList != null)
            {
                foreach (var fragment in fragmentsList)
                {
                    outputFragmentsList.Fragments.Add(new XmlFragment()
                    {
                        Id =  Guid.NewGuid(),
                        FromTime = fragment.begLink.timestmp,
                        ToTime = fragment.endLink.timestmp
                    });
                }
            }

            return outputFragmentsList;
        }
    }

    /// <summary>
    /// Serialized as ArchiveFragmentsList with a Fragments array; the list starts empty, so
    /// serialization never meets a null list.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "ArchiveFragmentsList")]
    public class XmlFragmentsList
    {
        [XmlArray]
        public List<XmlFragment> Fragments = new List<XmlFragment>();
    }

    [Serializable]
    [XmlType(TypeName = "ArchiveFragment")]
    public class XmlFragment
    {
        public Guid Id;
        public DateTime FromTime;
        public DateTime ToTime;
    }
}
