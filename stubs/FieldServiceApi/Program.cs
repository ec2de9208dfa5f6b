// FieldServiceApi: the app's back-end replacement (stand-in) for the company's REST server, which can't be had
// here. Written from the app's calls: 001_FSMobileApp/src/Services (RequestProvider, UserService, SyncService,
// WorkTicketService, TicketService, EstimateService, WorkTicketAttachmentService, EquipmentService,
// JobSiteService, ServiceAgreementService, DocumentsService, EmailService) and the models they send and read.
//
//   dotnet run --project stubs/FieldServiceApi -- --urls http://127.0.0.1:5080 --data stubs/FieldServiceApi/data.json
//
// How the app talks to it (RequestProvider): JSON written by Newtonsoft with default settings (PascalCase names,
// as in its model classes), the sign-in token sent back bare as the whole Authorization header. A 200 answer's body
// is the result object itself; any other status is read as an Error {Message}. A 403 means "session expired" to
// the app (it shows that and goes back to sign-in), so every call without a valid token gets 403, and a wrong
// password gets 401 with a message the app shows as "Invalid Credentials".
// Paths: the app joins GlobalSetting.BaseEndpoint (the FSMOBILE_API_URL setting) with the paths below; sign-in is
// POST <base>/login. User-name suffixes ("@@", "@@@", "###", "#@#name#@#") put an environment folder in front
// (qa/, uat/, dev/, name/): such a first segment is dropped here, so every environment reaches this one server.
//
// Data: the --data file is loaded into memory at start (Store.Load); nothing is written back to it. Dates in it are
// written relative to the day the server starts ("today", "today+7", "today-30", "todayT08:00:00") and rewritten to
// real dates at load, so the sample appointments (work orders and estimates) are always today's, on any day.
using System.Text;
using System.Text.RegularExpressions;
using FieldServiceApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var url = (builder.Configuration["urls"] ?? "http://127.0.0.1:5080").Split(';')[0].TrimEnd('/');
var store = new Store { BaseUrl = Regex.Replace(url, @"//(\*|\+|0\.0\.0\.0|\[::\])", "//127.0.0.1") };
var dataFile = builder.Configuration["data"] ?? Path.Combine(SourceFolder(), "data.json");
store.Load(dataFile);
Console.WriteLine($"FieldServiceApi: data from {Path.GetFullPath(dataFile)}");

var app = builder.Build();

// The first path segments this server answers; anything else in front of them is an environment folder.
var routes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
{
    "login", "sync", "getwork", "workorder", "uploadfiles", "companies", "jobsiteworkorders", "jobsiteattachments",
    "jobsiteequipment", "jobsiteequipmenthistory", "invoice", "wodocument", "emailcontent", "sendemail", "PayByCreditCard",
    "estimate", "ServiceAgreementHistory", "serviceagreement", "files", "_store",
};

app.Use(async (ctx, next) =>
{
    // Some calls are built as BaseEndpoint + "/path", so a base ending in "/" gives "//path".
    var path = Regex.Replace(ctx.Request.Path.Value ?? "/", "/{2,}", "/");
    var first = path.Split('/', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
    if (first != null && !routes.Contains(first) && path.Length > first.Length + 1)
        path = path[(first.Length + 1)..];
    ctx.Request.Path = path;
    if (!path.StartsWith("/login", StringComparison.OrdinalIgnoreCase) && !path.StartsWith("/files/", StringComparison.OrdinalIgnoreCase))
    {
        JObject user;
        lock (store) user = store.UserByToken(ctx.Request.Headers.Authorization);
        if (user == null)
        {
            ctx.Response.StatusCode = 403;
            ctx.Response.ContentType = "application/json";
            await ctx.Response.WriteAsync("{\"Message\":\"Session expired or not signed in.\"}");
            Console.WriteLine($"{ctx.Request.Method} {path}{ctx.Request.QueryString} -> 403");
            return;
        }
        ctx.Items["user"] = user;
    }
    await next();
    Console.WriteLine($"{ctx.Request.Method} {path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});
app.UseRouting();

// ------------------------------------------------------------------ sign-in and sync
app.MapPost("/login", async (HttpContext c) =>
{
    var body = await Body(c) as JObject;
    return Run(() => store.Login(S(body, "UserName"), S(body, "Password")));
});

app.MapPost("/sync/{name}", async (HttpContext c, string name) =>
{
    var body = await Body(c) as JObject ?? new JObject();
    return Run(() => store.Sync(name, body) ?? throw new ApiError(404, $"Unknown sync entity '{name}'."));
});

// ------------------------------------------------------------------ work orders
app.MapGet("/getwork", (HttpContext c) => Run(() => store.GetWork(Q(c, "UserId") ?? S(User(c), "ID"))));

app.MapPut("/workorder", async (HttpContext c) =>
{
    var body = await Body(c) as JObject ?? new JObject();
    return Run(() => store.PutWorkOrder(Q(c, "Action"), Q(c, "SubEntity"), Q(c, "UserId") ?? S(User(c), "ID"), body));
});

app.MapPost("/workorder/create", async (HttpContext c) =>
{
    var body = await Body(c) as JObject ?? new JObject();
    return Run(() => store.CreateWorkOrder(body, User(c)));
});

app.MapPost("/uploadfiles", async (HttpContext c) =>
{
    var files = await Files(c);
    return Run(() => store.Upload(false, Q(c, "workTicketId"), Q(c, "description"), files));
});

app.MapPatch("/workorder/attachment", async (HttpContext c) =>
{
    var body = await Body(c) as JObject ?? new JObject();
    return Run(() => store.PatchAttachment(false, body));
});

app.MapMethods("/companies/{companyId}/customers/{customerId}/jobsites/{jobsiteId}/worktickets/{ticketId}", ["PATCH"],
    async (HttpContext c, string ticketId) =>
    {
        var body = await Body(c) as JObject ?? new JObject();
        return Run(() => store.SaveTicketAttachments(ticketId, body));
    });

app.MapGet("/companies/{companyId}/WarrantyTems/{workTicketId}", (string companyId, string workTicketId) =>
    Run(() => store.WarrantyTerms(companyId, workTicketId)));

app.MapGet("/companies/{companyId}/taxCodes/{pageSize}/{page}", (string companyId, string pageSize, string page) =>
    Run(() => store.Sync("taxgroups", new JObject { ["CompanyId"] = companyId, ["PageSize"] = pageSize, ["Page"] = page })));

app.MapGet("/companies/{companyId}/discounts/{pageSize}/{page}", (string companyId, string pageSize, string page) =>
    Run(() => store.Sync("discounts", new JObject { ["CompanyId"] = companyId, ["PageSize"] = pageSize, ["Page"] = page })));

app.MapGet("/jobsiteworkorders", (HttpContext c) => Run(() => store.JobSiteWorkOrders(Q(c, "jobsiteId"), Q(c, "pageNumber"), Q(c, "pageSize"))));

app.MapGet("/jobsiteattachments", (HttpContext c) => Run(() => store.JobSiteAttachments(Q(c, "jobsiteId"), Q(c, "pageNumber"), Q(c, "pageSize"))));

app.MapPost("/jobsiteequipment", async (HttpContext c) =>
{
    var body = await Body(c) as JObject ?? new JObject();
    return Run(() => store.SaveEquipment(body));
});

app.MapPost("/jobsiteequipmenthistory", (HttpContext c) => Run(() => store.EquipmentHistory(Q(c, "equipmentId"))));

app.MapGet("/invoice", (HttpContext c) => Document(() => store.WorkOrderDocument(Q(c, "workorderId"), true, User(c))));

app.MapGet("/wodocument", (HttpContext c) => Document(() => store.WorkOrderDocument(Q(c, "workorderId"), false, User(c))));

app.MapGet("/emailcontent", (HttpContext c) => Run(() =>
{
    var invoice = !string.Equals(Q(c, "documentType"), "wodocument", StringComparison.OrdinalIgnoreCase);
    var doc = store.WorkOrderDocument(Q(c, "workorderId"), invoice, User(c));
    return store.EmailContent(doc.Title, doc.Lines, store.CustomerOf("workorders", Q(c, "workorderId")), User(c),
        $"{(invoice ? "Invoice" : "WorkOrder")}-{doc.Number}.pdf");
}));

app.MapPost("/sendemail", async (HttpContext c) =>
{
    var body = await Body(c) as JObject ?? new JObject();
    return Run(() => store.SendEmail(body, "workorder"));
});

app.MapPost("/PayByCreditCard", async (HttpContext c) =>
{
    var body = await Body(c) as JObject ?? new JObject();
    return Run(() => store.PayByCard(body, User(c)));
});

// ------------------------------------------------------------------ estimates
app.MapGet("/estimate/get", (HttpContext c) => Run(() => store.GetEstimate(Q(c, "estimateId"), S(User(c), "ID"))));

app.MapPost("/estimate/save", async (HttpContext c) =>
{
    var body = await Body(c) as JObject ?? new JObject();
    return Run(() => store.SaveEstimate(body, S(User(c), "ID")));
});

app.MapGet("/estimate/pdf", (HttpContext c) => Document(() => store.EstimateDocument(Q(c, "estimateId"), User(c))));

app.MapPost("/estimate/working", (HttpContext c) => Run(() => store.SetAppointment(Q(c, "userAppointmentId"), true, null)));

app.MapPost("/estimate/release", (HttpContext c) => Run(() => store.SetAppointment(Q(c, "userAppointmentId"), false, Q(c, "note"))));

app.MapPost("/estimate/decline", (HttpContext c) => Run(() => store.DeclineEstimate(Q(c, "estimateId"))));

app.MapPost("/estimate/uploadfiles", async (HttpContext c) =>
{
    var files = await Files(c);
    return Run(() => store.Upload(true, Q(c, "estimateOptionId"), Q(c, "description"), files));
});

app.MapPatch("/estimate/attachment", async (HttpContext c) =>
{
    var body = await Body(c) as JObject ?? new JObject();
    return Run(() => store.PatchAttachment(true, body));
});

app.MapGet("/estimate/email-content", (HttpContext c) => Run(() =>
{
    var doc = store.EstimateDocument(Q(c, "estimateId"), User(c));
    return store.EmailContent(doc.Title, doc.Lines, store.CustomerOf("estimates", Q(c, "estimateId")), User(c), $"Estimate-{doc.Number}.pdf");
}));

app.MapPost("/estimate/send-email", async (HttpContext c) =>
{
    var body = await Body(c) as JObject ?? new JObject();
    return Run(() => store.SendEmail(body, "estimate " + Q(c, "estimateId")));
});

// ------------------------------------------------------------------ service agreements, files
app.MapGet("/ServiceAgreementHistory", (HttpContext c) => Run(() => store.AgreementHistory(Q(c, "jobsiteId"), Q(c, "pageNumber"), Q(c, "pageSize"))));

app.MapGet("/serviceagreement/print", (HttpContext c) =>
    Document(() => { var d = store.AgreementDocument(Q(c, "serviceAgreementId"), User(c)); return (d.Title, d.Lines, ""); }));

// Uploaded files, as the FilePath the attachments carry (the app downloads job-site PDFs without a token).
app.MapGet("/files/{id}/{name?}", (string id) =>
{
    (byte[] Bytes, string Name)? file;
    lock (store) file = store.GetFile(id);
    if (file == null) return Fail(404, "File not found.");
    var ext = Path.GetExtension(file.Value.Name ?? "").ToLowerInvariant();
    var type = ext switch { ".pdf" => "application/pdf", ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".gif" => "image/gif", _ => "application/octet-stream" };
    return Results.File(file.Value.Bytes, type);
});

// Not called by the app: reads a data set back (e.g. emails, payments) for whoever checks a run.
app.MapGet("/_store/{set}", (string set) => Run(() => new JArray(store.All(set).Select(r => r.Data.DeepClone()))));

app.Run();

// ------------------------------------------------------------------ helpers
static async Task<JToken> Body(HttpContext c)
{
    using var reader = new StreamReader(c.Request.Body, Encoding.UTF8);
    var text = await reader.ReadToEndAsync();
    if (string.IsNullOrWhiteSpace(text)) return null;
    using var json = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
    try { return JToken.ReadFrom(json); }
    catch (JsonException) { return null; }
}

static async Task<List<(string Name, byte[] Bytes)>> Files(HttpContext c)
{
    var list = new List<(string, byte[])>();
    if (!c.Request.HasFormContentType) return list;
    var form = await c.Request.ReadFormAsync();
    foreach (var f in form.Files)
    {
        using var ms = new MemoryStream();
        await f.CopyToAsync(ms);
        list.Add((Path.GetFileName(f.FileName ?? f.Name), ms.ToArray()));
    }
    return list;
}

static string SourceFolder([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetDirectoryName(file);

static string Q(HttpContext c, string name) => c.Request.Query.TryGetValue(name, out var v) && !string.IsNullOrEmpty(v) ? v.ToString() : null;

static string S(JToken o, string name) => (o as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase)?.ToString();

static JObject User(HttpContext c) => (JObject)c.Items["user"];

static IResult Json(JToken t, int status = 200) =>
    Results.Content(t.ToString(Formatting.None), "application/json", Encoding.UTF8, status);

static IResult Fail(int status, string message) => Json(new JObject { ["Message"] = message }, status);

IResult Run(Func<object> f)
{
    try
    {
        object result;
        lock (store) result = f();
        return Json(result as JToken ?? JToken.FromObject(result));
    }
    catch (ApiError e) { return Fail(e.Status, e.Message); }
}

IResult Document(Func<(string Title, List<string> Lines, string Number)> f)
{
    try
    {
        (string Title, List<string> Lines, string Number) doc;
        lock (store) doc = f();
        return Results.File(Pdf.Make(doc.Title, doc.Lines), "application/pdf");
    }
    catch (ApiError e) { return Fail(e.Status, e.Message); }
}
