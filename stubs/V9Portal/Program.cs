// Stand-in for the V9 portal, its sign-in and the service-health endpoint, which can't be reached
// here. It doesn't rebuild the portal: it serves what the page checks look up.
//   https://127.0.0.1:8443  every portal host (Chromium's --host-resolver-rules send them here):
//                           sign-in at /, then any path is a page that loads two widgets with jQuery
//   http://127.0.0.1:5080   POST and GET /api/ServiceHealthCheckLog; PUT /api/stall/true (or
//                           /false) holds every widget request open, so no page settles
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, 8443, listen => listen.UseHttps(SelfSignedCertificate()));
    kestrel.Listen(IPAddress.Loopback, 5080);
});
var app = builder.Build();

var sessions = new ConcurrentDictionary<string, string>();
var healthChecks = new ConcurrentQueue<HealthCheck>();
const string SessionCookie = "V9SESSION";
string[] widgets = { "Summary", "Trend" };
bool stalled = false;

app.MapGet("/", (HttpContext context) => SignInPage(context.Request.Host.Host, ""));

app.MapPost("/login", (HttpContext context) =>
{
    string username = context.Request.Form["username"];
    string password = context.Request.Form["password"];
    if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
    {
        return SignInPage(context.Request.Host.Host, "Enter your username and password.");
    }
    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    sessions[token] = username;
    context.Response.Cookies.Append(SessionCookie, token, new CookieOptions { HttpOnly = true, Secure = true });
    return Results.Redirect("/v9/dashboard/Viewer");
});

app.MapGet("/jquery.js", () => Results.File("/usr/share/javascript/jquery/jquery.min.js", "text/javascript"));

app.MapGet("/v9/dashboard/DashboardItemGetAction", async (HttpContext context, string itemName, string page) =>
{
    if (!sessions.TryGetValue(context.Request.Cookies[SessionCookie] ?? "", out string user))
    {
        return Results.Unauthorized();
    }
    while (stalled && !context.RequestAborted.IsCancellationRequested)
    {
        await Task.Delay(200);
    }
    return Results.Json(new { itemName, page, user, host = context.Request.Host.Host, servedUtc = DateTime.UtcNow });
});

app.MapPost("/api/ServiceHealthCheckLog", (HealthCheck entry) =>
{
    if (entry.Id == Guid.Empty || string.IsNullOrEmpty(entry.HealthCheckType))
    {
        return Results.BadRequest("Id and HealthCheckType are required.");
    }
    healthChecks.Enqueue(entry);
    Console.WriteLine($"health {entry.Id} {entry.HealthCheckType}={entry.CurrentValue}");
    return Results.Ok();
});

app.MapGet("/api/ServiceHealthCheckLog", () => healthChecks.ToArray());

app.MapPut("/api/stall/{on}", (bool on) => stalled = on);

app.MapFallback((HttpContext context) =>
{
    if (!sessions.ContainsKey(context.Request.Cookies[SessionCookie] ?? ""))
    {
        return Results.Redirect("/");
    }
    string path = WebUtility.HtmlEncode(context.Request.Path.Value);
    string widgetDivs = string.Concat(widgets.Select(name => $"<pre id=\"{name}\"></pre>"));
    return Results.Content($@"<!DOCTYPE html>
<html><head><title>V9 {path}</title><script src=""/jquery.js""></script></head>
<body><h1>{path}</h1>{widgetDivs}
<script>
$(function () {{
    $.each(['{string.Join("', '", widgets)}'], function (i, name) {{
        $.getJSON('/v9/dashboard/DashboardItemGetAction', {{ itemName: name, page: location.pathname + location.search }})
            .done(function (data) {{ $('#' + name).text(JSON.stringify(data)); }});
    }});
}});
</script></body></html>", "text/html");
});

app.Run();

IResult SignInPage(string host, string message)
{
    string title = host.StartsWith("partner.") ? "Partner V9 Sign in" : "V9 Sign in";
    return Results.Content($@"<!DOCTYPE html>
<html><head><title>{title}</title></head>
<body><p>{message}</p>
<form method=""post"" action=""/login"">
<input id=""username"" name=""username""> <input id=""password"" name=""password"" type=""password"">
<input id=""kc-login"" name=""login"" type=""submit"" value=""Sign In"">
</form></body></html>", "text/html");
}

X509Certificate2 SelfSignedCertificate()
{
    using var key = RSA.Create(2048);
    var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
}

record HealthCheck(Guid Id, DateTime CreatedUtcDateTime, string HealthCheckType, string CurrentValue, string TotalValue);
