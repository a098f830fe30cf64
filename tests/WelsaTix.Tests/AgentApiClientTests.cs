/*
 * Tests AgentApiClient against a real HTTP listener on loopback. Each test starts one client call
 * through Serve, which captures the request path, X-Agent-Key header and body, answers with a
 * chosen status and text, and hands back the call's result; the test then checks both sides. The
 * server address reaches the client through the WELSATIX_SERVER_URL environment variable, set
 * before the client is created.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using WelsaTix.Agent;

public class AgentApiClientTests
{
    private static readonly AppSettings Settings = new()
    {
        AgentKey = "key-1", ClientName = "Ann", ClientPhone = "555123", ClientEmail = "a@b.c", UiLanguage = "fr"
    };

    // Answers one request of the client on a loopback listener.
    private static async Task<(string Path, string Key, string Body, T Result)> Serve<T>(
        int status, string reply, Func<AgentApiClient, Task<T>> call)
    {
        // Binding port 0 lets the OS pick a free port; the probe is stopped so the HttpListener
        // can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var listener = new HttpListener { Prefixes = { url } };
        listener.Start();
        Environment.SetEnvironmentVariable("WELSATIX_SERVER_URL", url);
        using var client = new AgentApiClient();
        // The call is started but not awaited yet: its request must be in flight while
        // GetContextAsync waits. Awaiting it first would hang, since no response would ever come.
        var result = call(client);
        var context = await listener.GetContextAsync();
        var path = context.Request.Url.AbsolutePath;
        var key = context.Request.Headers["X-Agent-Key"];
        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
        context.Response.StatusCode = status;
        var bytes = Encoding.UTF8.GetBytes(reply);
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        // Closing the response completes the reply, letting the pending client call finish before
        // it is awaited below.
        context.Response.Close();
        return (path, key, body, await result);
    }

    /// <summary>
    /// The rows trace the expected branch fallback: branchName if present, else organizationName,
    /// else a fixed default name.
    /// </summary>
    [Theory]
    [InlineData("{\"portalUrl\":\"https://p/s/1\",\"branchName\":\"Haifa\",\"organizationName\":\"Org\"}", "Haifa")]
    [InlineData("{\"portalUrl\":\"https://p/s/1\",\"organizationName\":\"Org\"}", "Org")]
    [InlineData("{\"portalUrl\":\"https://p/s/1\"}", "WelsaTix")]
    public async Task OpenTicketCreatesSession(string reply, string branch)
    {
        var (path, key, body, session) = await Serve(200, reply,
            client => client.CreateSessionAsync(Settings, "PC-1", "Windows, 64-bit, ann", CancellationToken.None));
        Assert.Equal(("/api/agent/session", "key-1"), (path, key));
        // Pins the exact JSON the client sends, including property names, their order and the
        // fields taken from Settings.
        Assert.Equal("{\"computerName\":\"PC-1\",\"systemInfo\":\"Windows, 64-bit, ann\",\"clientName\":\"Ann\","
            + "\"clientPhone\":\"555123\",\"clientEmail\":\"a@b.c\",\"clientLocale\":\"ru\"}", body);
        Assert.Equal(("https://p/s/1", branch), (session.PortalUrl.AbsoluteUri, session.BranchName));
    }

    [Fact]
    public async Task MyTicketsCreatesClientTicketsSession()
    {
        var (path, key, body, session) = await Serve(200, "{\"portalUrl\":\"http://p/t\"}",
            client => client.CreateClientTicketsSessionAsync(Settings, "555999", CancellationToken.None));
        Assert.Equal(("/api/agent/client-tickets", "key-1", "{\"phone\":\"555999\"}"), (path, key, body));
        Assert.Equal("http://p/t", session.PortalUrl.AbsoluteUri);
    }

    [Fact]
    public async Task RemoteGetsDownloadUrl()
    {
        var (path, key, _, url) = await Serve(200, "{\"downloadUrl\":\"http://p/TikTak.exe\"}",
            client => client.GetRemoteClientDownloadUrlAsync(Settings, CancellationToken.None));
        Assert.Equal(("/api/agent/remote-client", "key-1", "http://p/TikTak.exe"), (path, key, url.AbsoluteUri));
    }

    [Theory]
    [InlineData(false, 401, "Invalid agent key.", "Server returned 401 (Unauthorized). Invalid agent key.")]
    [InlineData(false, 200, "not json", "The server returned invalid JSON.")]
    [InlineData(false, 200, "{\"portalUrl\":\"ftp://p/s\"}", "valid HTTP or HTTPS portalUrl")]
    [InlineData(true, 200, "{\"downloadUrl\":\"file:///c/TikTak.exe\"}", "valid TikTak Client download URL")]
    public async Task ServerErrorsBecomeMessages(bool remote, int status, string reply, string message)
    {
        // Record.ExceptionAsync turns the thrown exception into a value, or null if none.
        // Assert.Contains then matches only part of the message; for example, an ftp portalUrl
        // must yield a message mentioning a valid HTTP or HTTPS portalUrl.
        var (_, _, _, error) = await Serve(status, reply, client => Record.ExceptionAsync(() => remote
            ? client.GetRemoteClientDownloadUrlAsync(Settings, CancellationToken.None)
            : client.CreateSessionAsync(Settings, "PC-1", "info", CancellationToken.None)));
        Assert.Contains(message, error?.Message);
    }
}
