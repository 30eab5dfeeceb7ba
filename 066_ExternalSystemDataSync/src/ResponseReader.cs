using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Newtonsoft.Json;

internal static class ResponseReader
{
	internal static async Task<string> ReadErrorMessageAsync(HttpResponseMessage response)
	{
		// The body is read as bytes and decoded as UTF-8 here, whatever charset the response
		// declares.
		var contents = await response.Content.ReadAsByteArrayAsync();
		var responseString = Encoding.UTF8.GetString(contents);
		RestErrorDescription responseError;
		try
		{
			responseError = JsonConvert.DeserializeObject<RestErrorDescription>(responseString);
		}
		catch (JsonException)
		{
			responseError = null;
		}
		// A body that is not JSON, or deserializes to null such as the JSON literal null, comes
		// back as the raw text with an "ERROR: " prefix.
		return responseError != null ? responseError.ErrorMessage : $"ERROR: {responseString}";
	}
}
