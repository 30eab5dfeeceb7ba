/// <summary>
/// Serializes a value with JsonHelper and returns it through WrapOutput, which subclasses can
/// override to wrap the text.
/// </summary>
internal class JsonFormatter : ResponseFormatter {
    public override string Format(object value) {
        string output = JsonHelper.Serialize(value, true);
        return WrapOutput(output);
    }

    protected virtual string WrapOutput(string output) => output;

    public override string ContentType => "application/json";
}
