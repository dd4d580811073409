/*
 * Builds signed HTTP requests and sends them as a Unity coroutine. SendRequest waits for a network
 * connection, then adds a key, a timestamp and a random nonce to the parameters. It sorts the
 * parameters into a query and signs a base string with HMAC-SHA1 using the app secret. The signed
 * query is sent with UnityEngine.WWW, and the outcome is passed to the callback as a
 * RequestResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using GalvaNor.Common;
using System.Linq;
using System.Text;
internal sealed partial class SignedRequestClient
{
    private string baseUrl;
    private string appKey;
    private string appSecret;
    public SignedRequestClient(string url, string key, string secret)
    {
        // Trailing slashes are trimmed before the fixed suffix is added, so each request URL is
        // this base plus path.
        baseUrl = url.TrimEnd(new char[]{'/'}) + TamperGuard.bc(1270815175);
        appKey = key;
        appSecret = secret;
    }
    private static readonly string PresetA = TamperGuard.bc(1270815103);
    private static readonly string PresetB = TamperGuard.bc(1270815083);
    private static readonly string PresetC = TamperGuard.bc(1270814983);
    internal IEnumerator SendRequest(string path, string method, Dictionary<string, string> parameters, Dictionary<string, string> headers, ResultCallback callback)
    {
        // Polls every two seconds with no limit until the platform reports a connection.
        while (!GalvaNor.PlatformManager.Instance.isNetworkConnected())
        {
            yield return new UnityEngine.WaitForSeconds(2.0f);
        }
        if (parameters == null)
        {
            parameters = new Dictionary<string, string>();
        }
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }
        method = method.ToUpper();
        // Dictionary.Add throws ArgumentException if the caller already supplied any of these
        // keys. The caller's dictionaries are also changed in place.
        headers.Add(TamperGuard.bc(1270814795), TamperGuard.bc(1270814822));
        parameters.Add(TamperGuard.bc(1270814734), appKey);
        parameters.Add(TamperGuard.bc(1270814771), (GalvaNor.Common.TimeHelp.ConvertDateTimeToInt(System.DateTime.Now) / 1000L).ToString());
        byte[] nonceBytes = new byte[4];
        using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(nonceBytes);
        }
        // Modulo 899900000 plus 100000 gives 100000..899999999. For example, a raw value of
        // 1000000000 gives 100100000 + 100000 = 100200000.
        int nonce = 100000 + (int)(BitConverter.ToUInt32(nonceBytes, 0) % 899900000u);
        parameters.Add(TamperGuard.bc(1270814755), nonce.ToString());
        List<string> keys = parameters.Keys.ToList();
        // Keys are sorted so the query, and therefore the signature, does not depend on dictionary
        // order.
        keys.Sort();
        string query = buildQuery(parameters, keys);
        // The base string uses the fixed suffix given to baseUrl, not path.
        string baseString = method+TamperGuard.bc(1270815199)+percentEncode(TamperGuard.bc(1270815175))+TamperGuard.bc(1270815199)+percentEncode(query);
        string signature = Convert.ToBase64String(GalvaNor.PlatformManager.Crypto.hmacSHA1(baseString, appSecret+TamperGuard.bc(1270815199)));
        GalvaNor.Common.MyDebug.Log(TamperGuard.bc(1270815183)+baseString);
        string url = baseUrl+path;
        byte[] body = null;
        query = query+TamperGuard.bc(1270815206)+percentEncode(signature);
        // Only this method value sends the signed query in the URL; every other method sends it as
        // a UTF-8 body.
        if (method.Equals(TamperGuard.bc(1270817702)))
        {
            url = url+TamperGuard.bc(1270815120)+query;
        }
        else
        {
            body = System.Text.Encoding.UTF8.GetBytes(query);
        }
        GalvaNor.Common.MyDebug.Log(TamperGuard.bc(1270815128)+url+TamperGuard.bc(1270815114)+query);
        WWW www = new UnityEngine.WWW(url, body, headers);
        yield return www;
        if (www.error != null)
        {
            GalvaNor.Common.MyDebug.LogError(TamperGuard.bc(1270815141)+path+TamperGuard.bc(1270815059)+www.error);
            RequestResult result = new RequestResult();
            // A transport error gives Code -1 with the WWW error text; other fields keep their
            // defaults.
            result.Code = -1;
            result.Error = www.error;
            callback(result);
        }
        else
        {
            GalvaNor.Common.MyDebug.Log(TamperGuard.bc(1270815141)+path+TamperGuard.bc(1270815052)+www.text);
            callback(parseResult(www.text));
        }
    }
    public sealed class RequestResult
    {
        public int Code = -1;
        public object Data;
        public int Status = -1;
        public string Error = string.Empty;
    }
    public delegate void ResultCallback(RequestResult result);
}
