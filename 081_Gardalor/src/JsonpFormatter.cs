/*
 * Wraps the JSON text from its base class in a call to a JavaScript function named by the callback
 * query value, and serves it as application/javascript.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;


internal class JsonpFormatter : JsonFormatter {
    private static readonly Regex CallbackNameRegex = new Regex(@"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$", RegexOptions.CultureInvariant);

    private readonly string _callbackName;

    public JsonpFormatter(Dictionary<string, string> queryDict) {
        // A missing callback, or one that is not dot-separated identifiers of letters, digits, _
        // and $ that do not start with a digit, falls back to jsonMethod; for example a.b_1
        // passes, while 1a or a-b do not.
        if (!queryDict.TryGetValue("callback", out _callbackName) || !IsValidCallbackName(_callbackName)) {
            _callbackName = "jsonMethod";
        }
    }

    private static bool IsValidCallbackName(string name) {
        return !string.IsNullOrEmpty(name) && CallbackNameRegex.IsMatch(name);
    }

    protected override string WrapOutput(string output) {
        return $"{_callbackName}( \n {output} \n);";
    }

    public override string ContentType => "application/javascript";
}
