// Stand-in for the WelsaTix server: only the calls the agent makes, sessions kept in memory.
using System.Collections.Concurrent;
using System.Net;

var app = WebApplication.Create(args);
var config = app.Configuration;
var sessions = new ConcurrentDictionary<string, Session>();
string Site(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}";

app.Use(async (context, next) =>
{
    if (context.Request.Path.StartsWithSegments("/api/agent") && context.Request.Headers["X-Agent-Key"].ToString() != config["AgentKey"])
    {
        await Results.Text("Invalid agent key.", statusCode: 401).ExecuteAsync(context);
        return;
    }

    await next();
});
app.MapPost("/api/agent/session", (Session session, HttpContext context) =>
{
    var id = Guid.NewGuid().ToString("N");
    sessions[id] = session;
    return new { portalUrl = $"{Site(context)}/portal/{id}", branchName = config["BranchName"] };
});
app.MapPost("/api/agent/client-tickets", (PhoneRequest request, HttpContext context) =>
    string.IsNullOrWhiteSpace(request.Phone)
        ? Results.Text("Phone is required.", statusCode: 400)
        : Results.Ok(new { portalUrl = $"{Site(context)}/tickets?phone={Uri.EscapeDataString(request.Phone)}" }));
app.MapGet("/api/agent/remote-client", (HttpContext context) => config["TikTakClientPath"] is { Length: > 0 } file
    ? Results.Ok(new { downloadUrl = $"{Site(context)}/download/{Uri.EscapeDataString(Path.GetFileName(file))}" })
    : Results.Text("No TikTak Client is set by the owner.", statusCode: 404));
app.MapGet("/download/{name}", () => config["TikTakClientPath"] is { Length: > 0 } file
    ? Results.File(Path.GetFullPath(file), fileDownloadName: Path.GetFileName(file))
    : Results.NotFound());
app.MapGet("/portal/{id}", (string id) => sessions.TryGetValue(id, out var session)
    ? Page("New ticket", [session])
    : Results.NotFound());
app.MapGet("/tickets", (string phone) => Page($"Tickets for {phone}", sessions.Values.Where(s => s.ClientPhone == phone)));
app.Run();

static IResult Page(string title, IEnumerable<Session> sessions) => Results.Content(
    $"<h1>{WebUtility.HtmlEncode(title)}</h1><ul>" + string.Concat(sessions.Select(s => "<li>" + WebUtility.HtmlEncode(
        $"Name: {s.ClientName}, phone: {s.ClientPhone}, email: {s.ClientEmail}, computer: {s.ComputerName} ({s.SystemInfo})") + "</li>"))
    + "</ul>", "text/html");

record Session(string ComputerName, string SystemInfo, string ClientName, string ClientPhone, string ClientEmail, string ClientLocale);

record PhoneRequest(string Phone);
