/*
 * Searches the device archive through the base search class. It fixes the API version at 5.1, the
 * ISAPI root and the result-position element name, and always sends its own search description.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Basic.Exceptions;
using MideDor.DevCon.PSIA.Archive;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveSearchHelper : ArchiveSearchBase
{
    /// <summary>
    /// Search body that limits results to 100 and asks for the VideoMotion metadata descriptor.
    /// </summary>
    private readonly XElement _searchDescriptionXml = new XElement("CMSearchDescription",
        new XElement("maxResults", 100),
        new XElement("metadataList",
            new XElement("metadataDescriptor", "//metadata.psia.org/VideoMotion")
            )
        );

    public ArchiveSearchHelper(ConnectionParameters conParams)
        : base(conParams, null)
    {
    }

    /// <summary>
    /// для HIWatch говорит, что можно брать ниже версии 5.1
    /// VeldeDor ведёт себя по разному, поэтому лучше сразу указать 5.1
    /// </summary>
    protected override Version ApiVersion
    {
        get { return new Version("5.1"); }
    }

    #region Обязательно переопределить в наследнике
    /// <summary>
    /// /ISAPI
    /// </summary>
    protected override string IsapiRoot
    {
        get { return "/ISAPI"; }
    }
    #endregion

    protected override string SearchResultPosition
    {
        get { return "searchResultPostion"; }
    }

    public override List<PsiaArchiveFragment> SearchArchive(ChannelHeader connectionDescription, DateTime from, DateTime to, XElement searchDescriptionXml = null)
    {
        // The searchDescriptionXml argument is ignored; the fixed body above is passed whatever
        // the caller supplies, including null.
        return base.SearchArchive(connectionDescription, from, to, _searchDescriptionXml);
    }
}
