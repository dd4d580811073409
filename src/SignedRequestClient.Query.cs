using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
internal sealed partial class SignedRequestClient
{
    /// <summary>
    /// The query in the given key order, keys and values percent-encoded.
    /// </summary>
    private static string buildQuery(Dictionary<string, string> parameters, List<string> keys)
    {
        return string.Join("&", keys.Select(key => percentEncode(key) + "=" + percentEncode(parameters[key])));
    }
    /// <summary>
    /// RFC 3986 percent-encoding.
    /// </summary>
    private static string percentEncode(string text)
    {
        return Uri.EscapeDataString(text);
    }
    /// <summary>
    /// Parses the JSON reply; a reply that is not JSON gives Code -1 with the parser's message.
    /// </summary>
    private static RequestResult parseResult(string text)
    {
        try
        {
            return JsonConvert.DeserializeObject<RequestResult>(text);
        }
        catch (JsonException e)
        {
            RequestResult result = new RequestResult();
            result.Code = -1;
            result.Error = e.Message;
            return result;
        }
    }
}
