/// <summary>
/// GET with digest authentication for CameraPageClient: the query parameters its callers pass
/// ("ipcamera=test", MideDor.3's parameters) are appended to the page's query.
/// </summary>
internal class DigestHttpClient
{
    private readonly System.Net.NetworkCredential _credential;

    public DigestHttpClient(string login, string password)
    {
        _credential = new System.Net.NetworkCredential(login, password);
    }

    public System.Net.HttpWebResponse GetResponse(System.Uri uri, string parameters)
    {
        var builder = new System.UriBuilder(uri);
        if (!string.IsNullOrEmpty(parameters))
            builder.Query = string.IsNullOrEmpty(builder.Query) ? parameters : builder.Query.Substring(1) + "&" + parameters;
        var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(builder.Uri);
        var cache = new System.Net.CredentialCache();
        cache.Add(builder.Uri, "Digest", _credential);
        request.Credentials = cache;
        return (System.Net.HttpWebResponse)request.GetResponse();
    }
}
