/// <summary>
/// Wraps the JSON text in a fixed jsonMethod( ... ); call spread over separate lines and reports
/// application/javascript.
/// </summary>
class JsonpResponseFormatter : JsonResponseFormatter
{
    protected override string WrapToResponse(string json)
    {
        return $"jsonMethod( \n {json} \n);";
    }

    public override string MimeType
    {
        get
        {
            return "application/javascript";
        }
    }
}
