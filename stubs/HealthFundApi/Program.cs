// Stand-in for the fund's member API: an in-memory ASP.NET Core minimal API serving, under /api/v1,
// the routes of IHealthFundApi (signed-out calls: token, registration, reset password, MFA, fund
// data) and IAuthenticatedHealthFundApi (member calls, bearer token required). State is seeded from
// seed.json; codes, receipts and letters it would send by SMS, email or post are printed here.
//
// Seeded logins (username = membership number):
//   10000001 / Family#2024   family membership: partner, a child and a full-time student (age 22)
//   10000002 / Secure#2024   single membership, MFA on (the SMS/email code is printed on this console)
//   10000003 (no password)   couple membership, not registered yet: register with surname Nguyen,
//                            date of birth 1991-11-30
// Test cards: any Luhn-valid number with a future expiry is accepted, e.g. 4111 1111 1111 1111;
// 4000 0000 0000 0002 is declined.
//
// Start: FUND_API_PORT=5099 dotnet run --project stubs/HealthFundApi   (BaseApiUrl http://127.0.0.1:5099/api/v1)
using System.Globalization;
using Fusion.MobileHealthFund.Core.Models;
using HealthFundApi;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => Store.ApiJson(o.SerializerOptions));
var app = builder.Build();
var port = Environment.GetEnvironmentVariable("FUND_API_PORT") ?? "5099";
app.Urls.Clear();
app.Urls.Add($"http://127.0.0.1:{port}");

var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));

// One request at a time: the state is plain collections.
var gate = new SemaphoreSlim(1, 1);
app.Use(async (context, next) =>
{
    await gate.WaitAsync();
    try
    {
        await next();
    }
    finally
    {
        gate.Release();
    }
});
app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
});

var api = app.MapGroup("/api/v1");
var member = api.MapGroup("").AddEndpointFilter(async (context, next) =>
{
    var m = store.FromBearer(context.HttpContext.Request.Headers.Authorization.ToString());
    if (m == null)
    {
        context.HttpContext.Response.Headers.WWWAuthenticate = "Bearer";
        return Api.Error(401, "invalid_token", "Your session has expired. Please sign in again.");
    }
    context.HttpContext.Items["member"] = m;
    return await next(context);
});

PublicRoutes.Map(api, store);
MemberRoutes.Map(member, store);
PaymentRoutes.Map(api, member, store);

Console.WriteLine($"Fund API stand-in listening on http://127.0.0.1:{port}/api/v1 with {store.Members.Count} memberships");
app.Run();

/// <summary>Small helpers shared by the route files.</summary>
public static class Api
{
    public static IResult Error(int status, string error, string message, string mfaToken = null) =>
        Results.Json(new ApiError { Error = error, Message = message, MfaToken = mfaToken }, statusCode: status);

    public static IResult BadRequest(string message) => Error(400, "invalid_request", message);

    public static IResult NotFound(string message) => Error(404, "not_found", message);

    public static Member Me(HttpContext c) => (Member)c.Items["member"];

    public static string Q(HttpContext c, string name) => c.Request.Query.TryGetValue(name, out var v) && !string.IsNullOrWhiteSpace(v) ? v.ToString() : null;

    public static int? QInt(HttpContext c, string name) => int.TryParse(Q(c, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;

    public static bool? QBool(HttpContext c, string name) => bool.TryParse(Q(c, name), out var b) ? b : null;

    public static DateTimeOffset? QDate(HttpContext c, string name) =>
        DateTimeOffset.TryParse(Q(c, name), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d) ? d : null;

    public static bool TryEnum<T>(string value, out T result) where T : struct, Enum =>
        Enum.TryParse(value, true, out result) && Enum.IsDefined(result);

    /// <summary>Pages a list by skip/take when given, else by 1-based pageNumber/pageSize, and sets x-total-count.</summary>
    public static List<T> Page<T>(HttpContext c, IEnumerable<T> items, int? pageNumber = null, int? pageSize = null)
    {
        var list = items.ToList();
        c.Response.Headers["x-total-count"] = list.Count.ToString(CultureInfo.InvariantCulture);
        var skip = QInt(c, "skip");
        var take = QInt(c, "take");
        pageNumber ??= QInt(c, "pageNumber");
        pageSize ??= QInt(c, "pageSize");
        if (skip == null && take == null && pageSize > 0)
        {
            skip = (Math.Max(pageNumber ?? 1, 1) - 1) * pageSize;
            take = pageSize;
        }
        IEnumerable<T> page = list.Skip(Math.Max(skip ?? 0, 0));
        if (take > 0)
        {
            page = page.Take(take.Value);
        }
        return page.ToList();
    }

    /// <summary>Fund password rule: minimum length from the settings, at least one letter and one digit.</summary>
    public static string PasswordProblem(Store s, string password)
    {
        var min = s.Fund.Settings.PasswordMinLength ?? 8;
        if (string.IsNullOrEmpty(password) || password.Length < min)
        {
            return $"Your password must be at least {min} characters long.";
        }
        if (!password.Any(char.IsLetter) || !password.Any(char.IsDigit))
        {
            return "Your password must contain letters and numbers.";
        }
        return null;
    }
}
