// Stand-in for the Unity engine members this code calls; the engine is not on this machine.
// WWW performs its request at once when constructed; a caller steps a coroutine with MoveNext.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            // Errors go to standard output just like Log, unlike Unity, which records them as
            // errors.
            Console.WriteLine(message);
        }
    }

    public class WaitForSeconds
    {
        /// <summary>
        /// The seconds are ignored here; Unity would suspend the coroutine for that long.
        /// </summary>
        public WaitForSeconds(float seconds)
        {
        }
    }

    public class WWW
    {
        private static readonly HttpClient client = new HttpClient();

        public string text;
        public string error;

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                }
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                    {
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                HttpResponseMessage response = client.Send(request);
                text = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }
}
