/// <summary>
/// Serializes the object with JsonSerializer and passes the text through WrapToResponse, which
/// returns it unchanged here so subclasses can wrap it; reports application/json.
/// </summary>
class JsonResponseFormatter : ResponseFormatter
{
    public override string FormatResponse(object obj)
    {
        string json = JsonSerializer.SerializeJson(obj, true);
        return WrapToResponse(json);
    }

    protected virtual string WrapToResponse(string json)
    {
        return json;
    }

    public override string MimeType
    {
        get
        {
            return "application/json";
        }
    }
}
