/*
 * Tests SignedRequestClient end to end. Run builds a client with a fixed key and secret, starts
 * SendRequest for /user and steps its enumerator to the end, so the request completes before Run
 * returns. Serve answers exactly one request on a background task and then stops, so each test
 * waits on the server task before asserting on what the handler captured. FreePort gives each
 * server its own loopback port.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// An HttpListener on 127.0.0.1 stands in for the game's server; each test steps the coroutine as
// the engine does.
public class SignedRequestClientTests
{
    /// <summary>
    /// Hidden-table entries used to rebuild the signature: the separator between the parts of the
    /// base string, and the name after which the body carries the signature.
    /// </summary>
    private static readonly string Separator = TamperGuard.bc(1270815199);
    private static readonly string SignName = TamperGuard.bc(1270815206);

    private static int FreePort()
    {
        // Port 0 lets the OS pick a free port, which is read back and then released for the
        // listener.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // Answers one request with the reply that answer builds from the request's URL and body.
    private static Task Serve(int port, Func<HttpListenerRequest, string, string> answer)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        return Task.Run(() =>
        {
            // GetContext blocks until one request arrives; the listener then stops, so a second
            // request to this port is refused.
            HttpListenerContext context = listener.GetContext();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            byte[] reply = Encoding.UTF8.GetBytes(answer(context.Request, body));
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
            listener.Stop();
        });
    }

    private static SignedRequestClient.RequestResult Run(int port, string method, Dictionary<string, string> parameters)
    {
        SignedRequestClient client = new SignedRequestClient("http://127.0.0.1:" + port + "/api/", "app-key", "app-secret");
        SignedRequestClient.RequestResult result = null;
        // The callback stores the result; if the coroutine ends without calling it, null is
        // returned.
        IEnumerator coroutine = client.SendRequest("/user", method, parameters, null, r => result = r);
        // Each yielded value, such as a WaitForSeconds, is ignored, so waits take no time.
        while (coroutine.MoveNext())
        {
        }
        return result;
    }

    [Fact]
    public void SignedPostIsVerifiedByTheServer()
    {
        int port = FreePort();
        string verdict = null;
        Task server = Serve(port, (request, body) =>
        {
            // The signature is the text after the last SignName; everything before it is taken as
            // the query that was signed.
            int sign = body.LastIndexOf(SignName);
            string query = body.Substring(0, sign);
            string sent = Uri.UnescapeDataString(body.Substring(sign + SignName.Length));
            // Splitting on & and = works because the values are percent-encoded, so the & in "a
            // b&c" arrives as %26.
            Dictionary<string, string> values = query.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            // The base string joins the method, the encoded path from the hidden table and the
            // encoded query with Separator.
            string baseString = "POST" + Separator + Uri.EscapeDataString(TamperGuard.bc(1270815175)) + Separator + Uri.EscapeDataString(query);
            // The key is the secret followed by Separator; the Base64 HMAC-SHA1 of the base string
            // must equal the decoded signature that was sent.
            string expected = Convert.ToBase64String(new HMACSHA1(Encoding.UTF8.GetBytes("app-secret" + Separator)).ComputeHash(Encoding.UTF8.GetBytes(baseString)));
            // Besides the signature, the app key must match, two more hidden-table keys must be
            // present, and name must decode back to "a b&c".
            bool signed = values[TamperGuard.bc(1270814734)] == "app-key" && values.ContainsKey(TamperGuard.bc(1270814771))
                && values.ContainsKey(TamperGuard.bc(1270814755)) && values["name"] == "a b&c" && sent == expected;
            verdict = signed ? "signed" : "refused";
            // The code tells the client the verdict, and data carries level 7 back.
            return "{\"code\": " + (signed ? 0 : 1) + ", \"status\": 200, \"data\": {\"level\": 7}}";
        });

        // The method is passed in lower case while the server signs with "POST", so the client
        // must upper-case it before signing.
        SignedRequestClient.RequestResult result = Run(port, "post", new Dictionary<string, string> { { "name", "a b&c" }, { "level", "7" } });
        server.Wait();

        Assert.Equal("signed", verdict);
        Assert.Equal(0, result.Code);
        Assert.Equal(200, result.Status);
        Assert.Contains("7", result.Data.ToString());
    }

    [Fact]
    public void GetSendsTheQueryInTheUrl()
    {
        int port = FreePort();
        string url = null;
        bool hasBody = true;
        Task server = Serve(port, (request, body) =>
        {
            // RawUrl keeps both the path and the query string.
            url = request.RawUrl;
            hasBody = body.Length > 0;
            return "{\"code\": 0, \"status\": 1}";
        });

        // This method must put the query in the URL and send no body.
        SignedRequestClient.RequestResult result = Run(port, TamperGuard.bc(1270817702), new Dictionary<string, string> { { "level", "7" } });
        server.Wait();

        Assert.Contains("level=7", url);
        Assert.False(hasBody);
        Assert.Equal(1, result.Status);
    }

    [Fact]
    public void BadReplyAndNoServerGiveCodeMinusOne()
    {
        int port = FreePort();
        Task server = Serve(port, (request, body) => "not json");
        // Null parameters; a reply that is not JSON must give Code -1 and a message.
        SignedRequestClient.RequestResult notJson = Run(port, "post", null);
        server.Wait();
        // A fresh port with no listener makes the connection fail, which must also give Code -1.
        SignedRequestClient.RequestResult noServer = Run(FreePort(), "post", null);

        Assert.Equal(-1, notJson.Code);
        Assert.NotEmpty(notJson.Error);
        Assert.Equal(-1, noServer.Code);
        Assert.NotEmpty(noServer.Error);
    }

    [Fact]
    public void WaitsWhileThereIsNoNetwork()
    {
        // The flag is static and shared by every test, so finally restores it.
        NativePlatform.networkConnected = false;
        try
        {
            bool called = false;
            // Port 1 is never contacted, because the coroutine waits for the network before
            // sending.
            SignedRequestClient client = new SignedRequestClient("http://127.0.0.1:1/", "app-key", "app-secret");
            IEnumerator coroutine = client.SendRequest("/user", "post", null, null, r => called = true);

            // The first step yields a wait instead of sending, and the callback has not run.
            Assert.True(coroutine.MoveNext());
            Assert.IsType<UnityEngine.WaitForSeconds>(coroutine.Current);
            Assert.False(called);
        }
        finally
        {
            NativePlatform.networkConnected = true;
        }
    }
}
