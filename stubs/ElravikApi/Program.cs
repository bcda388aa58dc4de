// Stand-in for the Elravik balance API server: a token for the configured client (--ClientId, --ClientSecret),
// and a balance update endpoint that prints the rows it gets and answers with their count.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

var app = WebApplication.Create(args);
string clientId = app.Configuration["ClientId"] ?? string.Empty;
string clientSecret = app.Configuration["ClientSecret"] ?? string.Empty;
var tokens = new ConcurrentDictionary<string, bool>();

app.MapPost("/oauth/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["grant_type"] != "client_credentials" || form["client_id"] != clientId || form["client_secret"] != clientSecret)
    {
        return Results.Unauthorized();
    }

    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = true;
    return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
});

app.MapPost("/api/v1/p2/balance/update", async (HttpRequest request) =>
{
    string authorization = request.Headers.Authorization.ToString();
    if (!authorization.StartsWith("Bearer ") || !tokens.ContainsKey(authorization["Bearer ".Length..]))
    {
        return Results.Unauthorized();
    }

    var rows = await JsonSerializer.DeserializeAsync<List<JsonElement>>(request.Body) ?? [];
    Console.WriteLine(JsonSerializer.Serialize(rows));
    return Results.Json(new { received = rows.Count });
});

app.Run();
