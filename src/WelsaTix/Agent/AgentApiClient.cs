/*
 * Talks to the WelsaTix server for the tray agent. Two POST calls open a portal session, and one
 * GET fetches the TikTak Client download link. Every request builds its endpoint from
 * settings.ServerUrl and sends the agent key in an X-Agent-Key header. It reads the body as text
 * and turns a non-success status into an HttpRequestException carrying the status and that text.
 * It then parses the JSON case-insensitively and accepts only an absolute http or https URL. One
 * HttpClient serves every call and is released by Dispose.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace WelsaTix.Agent;

internal sealed class AgentApiClient : IDisposable
{
    /// <summary>
    /// Shared by all calls; the 25-second Timeout bounds each SendAsync on top of the caller's
    /// cancellation token.
    /// </summary>
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(25) };

    /// <summary>
    /// Sends the machine name, system info and the saved contact fields, plus the UI language as
    /// ClientLocale. The language is normalized first, so an unknown or null value is sent as "ru".
    /// </summary>
    public Task<AgentSession> CreateSessionAsync(
        AppSettings settings,
        string computerName,
        string systemInfo,
        CancellationToken cancellationToken)
        => PostSessionAsync(
            settings,
            "api/agent/session",
            new SessionRequest(
                computerName,
                systemInfo,
                settings.ClientName,
                settings.ClientPhone,
                settings.ClientEmail,
                AgentUiLanguage.Normalize(settings.UiLanguage)),
            cancellationToken);

    /// <summary>
    /// Sends only the phone, but goes through the same response validation, so it also yields a
    /// session with a checked portal URL.
    /// </summary>
    public Task<AgentSession> CreateClientTicketsSessionAsync(
        AppSettings settings,
        string phone,
        CancellationToken cancellationToken)
        => PostSessionAsync(
            settings,
            "api/agent/client-tickets",
            new ClientTicketsRequest(phone),
            cancellationToken);

    public async Task<Uri> GetRemoteClientDownloadUrlAsync(
        AppSettings settings,
        CancellationToken cancellationToken)
    {
        var endpoint = new Uri(
            new Uri(settings.ServerUrl.TrimEnd('/') + '/'),
            "api/agent/remote-client");
        using var request = new HttpRequestMessage(HttpMethod.Get, endpoint);
        request.Headers.Add("X-Agent-Key", settings.AgentKey);

        using var response = await _httpClient.SendAsync(request, cancellationToken);
        // The body is read before the status check so that an error response's text can be put
        // into the exception message.
        var responseBody = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            // Prefers the server's body. If that is blank it uses the reason phrase, and if that
            // is null it uses a fixed sentence.
            var detail = string.IsNullOrWhiteSpace(responseBody)
                ? response.ReasonPhrase ?? "No response details were provided."
                : responseBody;
            throw new HttpRequestException(
                $"Server returned {(int)response.StatusCode} ({response.StatusCode}). {detail}");
        }

        RemoteClientResponse? payload;
        try
        {
            payload = JsonSerializer.Deserialize<RemoteClientResponse>(
                responseBody,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException exception)
        {
            throw new InvalidOperationException("The server returned invalid JSON.", exception);
        }

        // Rejects a null payload (the JSON literal null), a missing, relative or malformed URL,
        // and any scheme other than http or https, such as file.
        if (payload is null ||
            !Uri.TryCreate(payload.DownloadUrl, UriKind.Absolute, out var downloadUrl) ||
            (downloadUrl.Scheme != Uri.UriSchemeHttps && downloadUrl.Scheme != Uri.UriSchemeHttp))
        {
            throw new InvalidOperationException(
                "The server response did not contain a valid TikTak Client download URL.");
        }

        return downloadUrl;
    }

    public void Dispose() => _httpClient.Dispose();

    private async Task<AgentSession> PostSessionAsync(
        AppSettings settings,
        string path,
        object body,
        CancellationToken cancellationToken)
    {
        var endpoint = new Uri(new Uri(settings.ServerUrl.TrimEnd('/') + '/'), path);

        using var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
        request.Headers.Add("X-Agent-Key", settings.AgentKey);
        // The request object is serialized as JSON into the POST body; the response handling below
        // is shared by both session calls.
        request.Content = JsonContent.Create(body);

        using var response = await _httpClient.SendAsync(request, cancellationToken);
        var responseBody = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            var detail = string.IsNullOrWhiteSpace(responseBody)
                ? response.ReasonPhrase ?? "No response details were provided."
                : responseBody;
            throw new HttpRequestException(
                $"Server returned {(int)response.StatusCode} ({response.StatusCode}). {detail}");
        }

        SessionResponse? payload;
        try
        {
            payload = JsonSerializer.Deserialize<SessionResponse>(
                responseBody,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException exception)
        {
            throw new InvalidOperationException("The server returned invalid JSON.", exception);
        }

        // A PortalUrl missing from the JSON arrives as null, makes TryCreate fail and lands here,
        // even though the record declares it non-nullable.
        if (payload is null ||
            !Uri.TryCreate(payload.PortalUrl, UriKind.Absolute, out var portalUrl) ||
            (portalUrl.Scheme != Uri.UriSchemeHttps && portalUrl.Scheme != Uri.UriSchemeHttp))
        {
            throw new InvalidOperationException("The server response did not contain a valid HTTP or HTTPS portalUrl.");
        }

        // The display name falls back from branch to organization to the literal "WelsaTix" when
        // the server sends neither.
        return new AgentSession(portalUrl, payload.BranchName ?? payload.OrganizationName ?? "WelsaTix");
    }

    private sealed record SessionRequest(
        string ComputerName,
        string SystemInfo,
        string ClientName,
        string ClientPhone,
        string ClientEmail,
        string ClientLocale);

    private sealed record ClientTicketsRequest(string Phone);

    private sealed record SessionResponse(string PortalUrl, string? BranchName, string? OrganizationName);

    private sealed record RemoteClientResponse(string DownloadUrl);
}

/// <summary>
/// Result of a session call: an already validated absolute http/https portal address and the name
/// to show for it.
/// </summary>
internal sealed record AgentSession(Uri PortalUrl, string BranchName);
