/*
 * Parameters for a paged remote query over a time range. Unless they are set, the client id list
 * is empty, the page size is 100 and the page index is 0.
 */
using System;
using System.Collections.Generic;
using Gardalor.ClientServer;

public class RemoteQueryOptions
{
    public ServerUrls ServerUrls { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public List<Guid> ClientIds
    {
        get { return _clientIds; }
        set { _clientIds = value; }
    }
    public int PageSize { get { return _pageSize; } set { _pageSize = value; } }
    public int PageIndex { get { return _pageIndex; } set { _pageIndex = value; } }

    private List<Guid> _clientIds = new List<Guid>();
    private int _pageSize = 100;
    private int _pageIndex;
}
