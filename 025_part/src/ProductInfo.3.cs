/*
 * Supplies fixed product identity values through IProductInfo: edition, version, protocol version
 * and API level, each a literal returned unchanged on every call.
 */
using System;
using OnVif;
using Server;
using Macroscop;
using Gardalor;

public class ProductInfo :
    IService, IProductInfo
{
    // *******************************************************************************************************
    // PRODUCT MARKETING DATA
    // *******************************************************************************************************

    /// <summary>Edition of the product</summary>
    public string Edition()
    {
        return "Ultra";
    }

    /// <summary>Version of the product</summary>
    public string Version()
    {
        return "1.1.61";
    }

    /// <summary>
    /// The protocol version is kept apart from the product version and is returned as text, not as
    /// a number.
    /// </summary>
    public string ProtocolVersion()
    {
        return "2.1";
    }

    public int ApiLevel()
    {
        // Written in hexadecimal, 0x1 is decimal 1.
        return 0x1;
    }
}
