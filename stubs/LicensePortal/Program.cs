// Stand-in for the licence portal's REST API that OnPremLicenseApiRequestHandler calls: it keeps the
// uploaded licence files and their delivery dates in memory, bound to 127.0.0.1 on the port given
// as the first argument (default 5080). Base path: /api/licensemanager/.
using System.Collections.Concurrent;

// An upload by POST stores a licence under its LicenseNumber, replacing any earlier one; GET by
// number then answers with a download URL to the files route, PUT records a delivery date, and the
// status route gives that date or null.
var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
var app = builder.Build();
app.Urls.Add($"http://127.0.0.1:{port}");

var licenses = new ConcurrentDictionary<string, StoredLicense>();
const string basePath = "/api/licensemanager";

app.MapPost(basePath, async (HttpRequest request) =>
{
    if (!request.HasFormContentType)
    {
        return Results.BadRequest();
    }
    var form = await request.ReadFormAsync();
    var file = form.Files["file"];
    string licenseNumber = form["LicenseNumber"].ToString();
    if (file == null || string.IsNullOrEmpty(licenseNumber))
    {
        return Results.BadRequest();
    }
    using var buffer = new MemoryStream();
    await file.CopyToAsync(buffer);
    licenses[licenseNumber] = new StoredLicense(Path.GetFileName(file.FileName), buffer.ToArray(),
        form["LicenseId"].ToString(), form["DebitorNumber"].ToString(), null);
    return Results.Ok(new { data = licenseNumber });
});

app.MapGet(basePath + "/status/{licenseNumber}", (string licenseNumber) =>
    Results.Json(new { data = licenses.TryGetValue(licenseNumber, out var license) ? license.Delivered : null }));

app.MapGet(basePath + "/files/{licenseNumber}", (string licenseNumber) =>
    licenses.TryGetValue(licenseNumber, out var license)
        ? Results.File(license.Content, "application/octet-stream", license.FileName)
        : Results.NotFound());

app.MapGet(basePath + "/{licenseNumber}", (string licenseNumber, HttpRequest request) =>
{
    if (!licenses.TryGetValue(licenseNumber, out var license))
    {
        return Results.BadRequest(new { data = (object?)null });
    }
    string downloadUrl = $"{request.Scheme}://{request.Host}{basePath}/files/{Uri.EscapeDataString(licenseNumber)}";
    return Results.Json(new { data = new { downloadUrl, filename = license.FileName } });
});

app.MapPut(basePath + "/{licenseNumber}", async (string licenseNumber, HttpRequest request) =>
{
    DateTime delivered = await request.ReadFromJsonAsync<DateTime>();
    if (!licenses.TryGetValue(licenseNumber, out var license))
    {
        return Results.NotFound();
    }
    licenses[licenseNumber] = license with { Delivered = delivered };
    return Results.Ok(new { data = delivered });
});

app.Run();

record StoredLicense(string FileName, byte[] Content, string LicenseId, string DebitorNumber, DateTime? Delivered);
