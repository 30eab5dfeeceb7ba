/*
 * Plain data holders for one licence key and its features, filled by HaspKeyLoader.
 */
using System.Collections.Generic;

public class HaspFeature
{
    public string Id;
    public int Unusable;
}

public class HaspKey
{
    public string Vendor;
    public string Id;
    public string ProtectionType;
    public List<HaspFeature> Features;
}
