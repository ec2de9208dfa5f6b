// FieldServiceApi: the app's back-end replacement (stand-in), written from the app's calls (see Program.cs).
// Store: the in-memory data, loaded from the JSON data file at start, and every read and save the endpoints
// make. Records are kept as the JSON the app reads (its model classes' PascalCase names), each with the
// time it last changed: most of the app's models have no modified date, so the store keeps one for every
// record and the sync endpoints filter on it.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FieldServiceApi;

public sealed class Rec
{
    public JObject Data;
    public DateTime Modified;
}

/// <summary>An answer that is not 200: the app reads the body as an Error and shows its Message.</summary>
public sealed class ApiError(int status, string message) : Exception(message)
{
    public int Status { get; } = status;
}

public sealed class Store
{
    readonly Dictionary<string, List<Rec>> sets = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, string> tokens = new();                        // token -> user ID
    readonly Dictionary<string, (byte[] Bytes, string Name)> files = new(StringComparer.OrdinalIgnoreCase);
    int nextNumber = 5000;

    /// <summary>Where this server is reached; uploaded files are handed out as BaseUrl/files/ID/name.</summary>
    public string BaseUrl = "http://127.0.0.1:5080";

    /// <summary>The sync/NAME entities answered straight from the data set of the same name.</summary>
    static readonly HashSet<string> PlainSyncSets = new(StringComparer.OrdinalIgnoreCase)
    {
        "taxcodes", "discounts", "prioritylookups", "servicetype", "promisedtimetype", "items", "itemattachments",
        "serviceitemattachments", "itemalias", "laboritems", "materialitems", "pricebookitems", "pricebookitemprices",
        "pricebuckets", "servicelaboritems", "servicematerialitems", "serviceitems", "serviceagreementitem",
        "serviceagreementitemcategory", "serviceagreementitemattachments", "categories", "warranties",
        "estimatetnctracker", "workorderattachments", "warrantytypes", "departments", "equipmentcategories",
        "equipmentmanufacturers",
    };

    // ---------------------------------------------------------------- JSON helpers
    static JToken P(JToken o, string name) => (o as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);

    static string S(JToken o, string name) => P(o, name) switch
    {
        null => null,
        JValue { Type: JTokenType.Null } => null,
        JValue v => Convert.ToString(v.Value, CultureInfo.InvariantCulture),
        var t => t.ToString(Formatting.None),
    };

    static decimal D(JToken o, string name) =>
        decimal.TryParse(S(o, name), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0m;

    static bool B(JToken o, string name) => string.Equals(S(o, name), "true", StringComparison.OrdinalIgnoreCase);

    static bool Same(string a, string b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    static bool NoId(string id) => string.IsNullOrWhiteSpace(id) || Guid.TryParse(id, out var g) && g == Guid.Empty;

    static JArray Arr(JToken o, string name) => P(o, name) as JArray ?? new JArray();

    static void Set(JObject o, string name, JToken value)
    {
        var p = o.Property(name, StringComparison.OrdinalIgnoreCase);
        if (p != null) p.Value = value ?? JValue.CreateNull();
        else o[name] = value ?? JValue.CreateNull();
    }

    /// <summary>A new object from name/value pairs; null values are left out.</summary>
    static JObject O(params (string Name, object Value)[] pairs)
    {
        var o = new JObject();
        foreach (var (name, value) in pairs)
            if (value != null) o[name] = value as JToken ?? JToken.FromObject(value);
        return o;
    }

    static string Iso(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

    static DateTime? Date(string s) =>
        DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? d : null;

    static string Money(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);

    public List<Rec> All(string set) => sets.TryGetValue(set, out var l) ? l : sets[set] = new List<Rec>();

    Rec Find(string set, string id, string key = "ID") => id == null ? null : All(set).FirstOrDefault(r => Same(S(r.Data, key), id));

    Rec Put(string set, JObject data, string key = "ID")
    {
        var r = Find(set, S(data, key), key);
        if (r == null) All(set).Add(r = new Rec());
        r.Data = data;
        r.Modified = DateTime.UtcNow;
        return r;
    }

    static void Touch(Rec r) => r.Modified = DateTime.UtcNow;

    static JObject Clone(Rec r) => (JObject)r?.Data.DeepClone();

    string NextNumber(string prefix) => $"{prefix}-{++nextNumber}";

    // ---------------------------------------------------------------- loading
    /// <summary>
    /// Every array at the top of the data file is a data set (its name is the key). Dates in the file may be
    /// written relative to the day the server starts ("today", "today+7", "today-30", with an optional time
    /// "todayT08:00:00"); they are rewritten to real dates here, so the sample appointments are always today's.
    /// Attachments in the file may carry their bytes as base64 "Content", and items, categories, service and
    /// agreement items their picture as base64 "ImageContent"; those go to the file store (FilePath, ImagePath).
    /// </summary>
    public void Load(string path)
    {
        JObject root;
        using (var reader = new JsonTextReader(File.OpenText(path)) { DateParseHandling = DateParseHandling.None })
            root = JObject.Load(reader);
        ShiftDates(root, DateTime.Today);
        var now = DateTime.UtcNow;
        foreach (var p in root.Properties())
            if (p.Value is JArray a)
                All(p.Name).AddRange(a.OfType<JObject>().Select(o => new Rec { Data = o, Modified = now }));
        foreach (var a in All("workorderattachments").Concat(All("estimateattachments")).Select(r => r.Data)
                     .Concat(Agreements().SelectMany(x => Arr(x.Agreement, "Attachments").OfType<JObject>())))
            if (S(a, "Content") is string content)
            {
                a.Remove("Content");
                var url = AddFile(S(a, "ID"), S(a, "FileName"), Convert.FromBase64String(content));
                Set(a, "FilePath", url);
                Set(a, "StorageLocation", url);
            }
        foreach (var r in new[] { "items", "categories", "serviceitems", "serviceagreementitem" }.SelectMany(All))
            if (S(r.Data, "ImageContent") is string image)
            {
                r.Data.Remove("ImageContent");
                Set(r.Data, "ImagePath", AddFile(S(r.Data, "ID"), S(r.Data, "ID") + ".png", Convert.FromBase64String(image)));
            }
        foreach (var r in All("workorders").Concat(All("estimates")))
            if (Regex.Match(S(r.Data, "TicketNumber") ?? S(r.Data, "EstimateNo") ?? "", @"(\d+)$") is { Success: true } m)
                nextNumber = Math.Max(nextNumber, int.Parse(m.Groups[1].Value));
    }

    static readonly Regex RelativeDate = new(@"^today([+-]\d+)?(T\d{2}:\d{2}(:\d{2})?)?$");

    static void ShiftDates(JContainer token, DateTime today)
    {
        foreach (var v in token.DescendantsAndSelf().OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
            if (RelativeDate.Match((string)v.Value) is { Success: true } m)
                v.Value = today.AddDays(m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 0).ToString("yyyy-MM-dd")
                          + (m.Groups[2].Success ? m.Groups[2].Value : "T00:00:00");
    }

    // ---------------------------------------------------------------- sign-in
    /// <summary>User name (any case) and password checked against the data; answers the app's User with a new token.</summary>
    public JObject Login(string userName, string password)
    {
        var user = All("users").FirstOrDefault(r => Same(S(r.Data, "UserName"), userName?.Trim()) && S(r.Data, "Password") == password)
                   ?? throw new ApiError(401, "Login failed: invalid credentials.");
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        tokens[token] = S(user.Data, "ID");
        var id = S(user.Data, "ID");
        var company = Clone(Find("companies", S(user.Data, "CompanyID"))) ?? new JObject();
        Set(company, "UserID", id);
        Set(company, "IsCrediCardPaymentEnabled", CardPayments(user.Data));
        var locations = new JArray(Arr(user.Data, "LocationIds").Select(l => Clone(Find("stocklocations", (string)l, "LocationId")))
            .Where(l => l != null).Select(l => { Set(l, "UserID", id); return l; }));
        var roles = new JArray(Arr(user.Data, "SecurityRoles").OfType<JObject>().Select(r => { var c = (JObject)r.DeepClone(); Set(c, "UserID", id); return c; }));
        var first = locations.FirstOrDefault();
        return O(("ID", id), ("UserName", S(user.Data, "UserName")), ("FirstName", S(user.Data, "FirstName")),
            ("LastName", S(user.Data, "LastName")), ("Phone", S(user.Data, "Phone")), ("Email", S(user.Data, "Email")),
            ("Token", token), ("GetPrivileges", true), ("LocationId", S(first, "LocationId")), ("mnemonic", S(first, "Mnemonic")),
            ("Company", company), ("SecurityRoles", roles), ("Locations", locations));
    }

    /// <summary>The user whose token is the Authorization header (sent bare, as the app does; "Bearer " is allowed).</summary>
    public JObject UserByToken(string header)
    {
        var token = header?.Trim();
        if (token?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == true) token = token[7..].Trim();
        return token != null && tokens.TryGetValue(token, out var id) ? Find("users", id)?.Data : null;
    }

    /// <summary>The company's card-payment flag, unless the user's own entry in the data overrides it.</summary>
    bool CardPayments(JObject user) =>
        P(user, "IsCrediCardPaymentEnabled") != null ? B(user, "IsCrediCardPaymentEnabled")
            : B(Find("companies", S(user, "CompanyID"))?.Data, "IsCrediCardPaymentEnabled");

    // ---------------------------------------------------------------- sync
    /// <summary>
    /// POST sync/NAME: the records of that type changed after LastSyncDateTime (and of the company asked,
    /// where the record names one), in pages: Page (from 1) of PageSize records; past the end an empty list,
    /// which is where the app stops asking. Null for an entity this server does not know.
    /// </summary>
    public JArray Sync(string name, JObject request)
    {
        var since = Date(S(request, "LastSyncDateTime")) ?? DateTime.MinValue;
        var company = S(request, "CompanyId");
        var locations = (S(request, "invLocIds") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        IEnumerable<(JObject Data, DateTime Modified)> rows;
        switch (name.ToLowerInvariant())
        {
            case "codetypes":
                // Asked by CodeType.Code (typeCodes, comma-separated); each with its CodeTypeSystems.
                var codes = (S(request, "typeCodes") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                rows = All("codetypes").Where(r => codes.Length == 0 || codes.Any(c => Same(S(r.Data, "Code"), c)))
                    .Select(r => Nest(r, "CodeTypeSystems", "codetypesystems", "CodeTypeID"));
                break;
            case "taxgroups":
                rows = All("taxgroups").Select(r => Nest(r, "TaxCodes", "taxcodes", "TaxGroupID"));
                break;
            case "inventories":
                rows = All("inventories").Where(r => locations.Length == 0 || locations.Any(l => Same(S(r.Data, "InventoryLocationID"), l)))
                    .Select(r => (r.Data, r.Modified));
                break;
            case "fsitems":
                // Items with their inventories at the locations asked.
                rows = All("items").Select(r =>
                {
                    var invs = All("inventories").Where(i => Same(S(i.Data, "ItemID"), S(r.Data, "ID"))
                        && (locations.Length == 0 || locations.Any(l => Same(S(i.Data, "InventoryLocationID"), l)))).ToList();
                    var item = Clone(r);
                    Set(item, "Inventories", new JArray(invs.Select(i => i.Data.DeepClone())));
                    return (item, invs.Select(i => i.Modified).Append(r.Modified).Max());
                });
                break;
            case "users":
                // The company's users, without their passwords.
                rows = All("users").Select(r => (O(("ID", S(r.Data, "ID")), ("CompanyID", S(r.Data, "CompanyID")),
                    ("DepartmentID", S(r.Data, "DepartmentID")), ("FirstName", S(r.Data, "FirstName")), ("LastName", S(r.Data, "LastName")),
                    ("Phone", S(r.Data, "Phone")), ("Email", S(r.Data, "Email")), ("UserName", S(r.Data, "UserName")),
                    ("IsDeleted", B(r.Data, "IsDeleted"))), r.Modified));
                break;
            case "consolidatedpricebookitems":
                // The price book as one list: each price book item with the number of the labour, service,
                // material or agreement item it sells.
                rows = All("pricebookitems").Select(r => (PricebookView(r.Data), r.Modified));
                break;
            default:
                if (!PlainSyncSets.Contains(name)) return null;
                rows = All(name).Select(r => (r.Data, r.Modified));
                break;
        }
        long page = Math.Max(1, (long)D(request, "Page"));
        long size = D(request, "PageSize") <= 0 ? int.MaxValue : (long)D(request, "PageSize");
        return new JArray(rows
            .Where(r => r.Modified > since)
            .Where(r => company == null || S(r.Data, "CompanyID") is not string c || c.Length == 0 || Same(c, company))
            .Skip((int)Math.Min((page - 1) * size, int.MaxValue)).Take((int)Math.Min(size, int.MaxValue))
            .Select(r => r.Data.DeepClone()));
    }

    (JObject, DateTime) Nest(Rec parent, string property, string childSet, string foreignKey)
    {
        var children = All(childSet).Where(c => Same(S(c.Data, foreignKey), S(parent.Data, "ID"))).ToList();
        var o = Clone(parent);
        Set(o, property, new JArray(children.Select(c => c.Data.DeepClone())));
        return (o, children.Select(c => c.Modified).Append(parent.Modified).Max());
    }

    JObject PricebookView(JObject pbi)
    {
        var id = S(pbi, "ID");
        JObject sold = new[] { "laboritems", "serviceitems", "serviceagreementitem" }
            .Select(s => All(s).FirstOrDefault(r => Same(S(r.Data, "PriceBookItemID"), id))?.Data).FirstOrDefault(d => d != null);
        var material = All("materialitems").FirstOrDefault(r => Same(S(r.Data, "PriceBookItemID"), id))?.Data;
        if (sold == null && material != null) sold = Find("items", S(material, "ItemID"))?.Data;
        return O(("ID", id), ("IsPriceEditAllowed", B(pbi, "IsPriceEditAllowed")), ("IsDescriptionEditAllowed", B(pbi, "IsDescriptionEditAllowed")),
            ("IsDiscountExcluded", B(pbi, "IsDiscountExcluded")), ("IsTaxable", B(pbi, "IsTaxable")), ("IsFrequentlyUsed", B(pbi, "IsFrequentlyUsed")),
            ("DeleteDate", B(pbi, "IsDeleted") ? Iso(DateTime.Now) : null), ("CategoryID", S(pbi, "CategoryID")),
            ("CategoryPath", S(pbi, "CategoryPath")), ("ItemID", S(sold, "ID")), ("ItemNumber", S(sold, "ItemNumber")),
            ("IsAgreementExcluded", B(pbi, "IsAgreementExcluded")));
    }

    string ItemNumber(string pricebookItemId) => S(PricebookView(Find("pricebookitems", pricebookItemId)?.Data ?? O(("ID", pricebookItemId))), "ItemNumber");

    // ---------------------------------------------------------------- code types
    string CodeId(string type, string code)
    {
        var typeId = S(All("codetypes").FirstOrDefault(r => Same(S(r.Data, "Code"), type))?.Data, "ID");
        return S(All("codetypesystems").FirstOrDefault(r => Same(S(r.Data, "CodeTypeID"), typeId) && Same(S(r.Data, "Code"), code))?.Data, "ID");
    }

    void SetCode(JObject o, string property, string type, string code)
    {
        if (CodeId(type, code) is string id) Set(o, property, id);
    }

    // ---------------------------------------------------------------- work orders and estimates as the app reads them
    static IEnumerable<JObject> Appointments(JObject owner) => Arr(owner, "UserAppointments").OfType<JObject>();

    static JObject Appointment(JObject owner, string userId, string appointmentId = null) =>
        Appointments(owner).FirstOrDefault(a => !NoId(appointmentId) && Same(S(a, "ID"), appointmentId))
        ?? Appointments(owner).FirstOrDefault(a => Same(S(P(a, "User"), "ID"), userId));

    JObject JobSite(string id, string ownerKey, string ownerId)
    {
        var site = Clone(Find("jobsites", id));
        if (site == null) return null;
        Set(site, ownerKey, ownerId);
        // IsPreviouslyLinked: a work-order line is linked to the equipment (the app offers its linking history then).
        Set(site, "Equipments", new JArray(All("equipment").Where(r => Same(S(r.Data, "JobSiteID"), id) && !B(r.Data, "IsDeleted"))
            .Select(r => { var e = Clone(r); Set(e, "IsPreviouslyLinked", EquipmentHistory(S(e, "ID")).Count > 0); return e; })));
        Set(site, "Estimates", new JArray(All("estimates").Where(r => Same(S(r.Data, "JobSiteID"), id)).Select(r => EstimateLite(r.Data))));
        Set(site, "IsServiceAgreementExist", Arr(site, "ServiceAgreements").Count > 0);
        return site;
    }

    JObject Customer(string id, string ownerKey, string ownerId)
    {
        var customer = Clone(Find("customers", id));
        if (customer != null) Set(customer, ownerKey, ownerId);
        return customer;
    }

    static JObject EstimateLite(JObject e)
    {
        var appointment = Appointments(e).FirstOrDefault();
        return O(("EstimateID", S(e, "ID")), ("EstimateNo", S(e, "EstimateNo")), ("Description", S(e, "Description")),
            ("CreateDate", S(e, "CreatedDate")), ("Total", Arr(e, "Options").Sum(o => D(o, "Total"))), ("StatusCode", S(e, "Status")),
            ("JobSiteID", S(e, "JobSiteID")), ("CreatedByUserID", S(e, "OwnerUserID") ?? Guid.Empty.ToString()),
            ("AssignedUserID", S(P(appointment, "User"), "ID")), ("OriginatingWorkTicketId", S(e, "OriginWorkTicketID")),
            ("UserAppointmentStatusCode", S(appointment, "Status")), ("UserAppointmentSubStatusCode", S(appointment, "SubStatus")));
    }

    JObject WorkOrderOut(JObject stored, string userId)
    {
        var wo = (JObject)stored.DeepClone();
        var id = S(wo, "ID");
        Set(wo, "JobSite", JobSite(S(wo, "JobSiteID"), "TicketID", id));
        Set(wo, "Customer", Customer(S(wo, "CustomerID"), "TicketID", id));
        Set(wo, "Attachments", new JArray(All("workorderattachments").Where(r => Same(S(r.Data, "WorkTicketID"), id) && !B(r.Data, "IsDeleted")).Select(r => r.Data.DeepClone())));
        if (Appointment(stored, userId) is JObject appointment)
        {
            Set(wo, "UserAppointmentId", S(appointment, "ID"));
            Set(wo, "UserAppointmentType", S(appointment, "AppointmentType"));
        }
        return wo;
    }

    JObject EstimateOut(JObject stored, string userId)
    {
        var e = (JObject)stored.DeepClone();
        var id = S(e, "ID");
        Set(e, "JobSite", JobSite(S(e, "JobSiteID"), "EstimateID", id));
        Set(e, "Customer", Customer(S(e, "CustomerID"), "EstimateID", id));
        foreach (var option in Arr(e, "Options").OfType<JObject>())
            Set(option, "Attachments", new JArray(All("estimateattachments").Where(r => Same(S(r.Data, "EstimateOptionID"), S(option, "ID")) && !B(r.Data, "IsDeleted")).Select(r => r.Data.DeepClone())));
        if (Appointment(stored, userId) is JObject appointment) Set(e, "UserAppointmentId", S(appointment, "ID"));
        return e;
    }

    /// <summary>A job site or customer the app sends inside a work order or estimate is kept in its own set.</summary>
    void Detach(JObject owner, string property, string set, string idProperty)
    {
        if (P(owner, property) is JObject part && !NoId(S(part, "ID")))
        {
            if (Find(set, S(part, "ID")) == null)
            {
                var copy = (JObject)part.DeepClone();
                foreach (var transient in new[] { "TicketID", "EstimateID", "EntityID", "Equipments", "Estimates" }) copy.Remove(transient);
                Put(set, copy);
            }
            Set(owner, idProperty, S(part, "ID"));
        }
        owner.Property(property, StringComparison.OrdinalIgnoreCase)?.Remove();
    }

    // ---------------------------------------------------------------- getwork
    /// <summary>GET getwork: the work orders and estimates on which the user has an open appointment.</summary>
    public JObject GetWork(string userId) => O(
        ("WorkOrders", new JArray(All("workorders").Where(r => Appointments(r.Data).Any(a => Same(S(P(a, "User"), "ID"), userId) && S(a, "Status") == "open"))
            .Select(r => WorkOrderOut(r.Data, userId)))),
        ("Estimates", new JArray(All("estimates").Where(r => Appointments(r.Data).Any(a => Same(S(P(a, "User"), "ID"), userId)
                && (S(a, "Status") == "open" || S(a, "Status") == "completed" && S(a, "SubStatus") == "readyForReview" && Date(S(a, "AppointmentDate"))?.Date == DateTime.Today)))
            .Select(r => EstimateOut(r.Data, userId)))));

    // ---------------------------------------------------------------- work orders
    /// <summary>The parts of the work order each SubEntity saves; the others (Task, WorkOrder, Master, ...) save every part the app edits.</summary>
    static readonly Dictionary<string, string[]> SubEntityParts = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Default"] = ["Items", "Issue", "DispatchComment", "MaterialItems"],
        ["WorkOrderDetails"] = ["Items", "Issue", "DispatchComment"],
        ["WorkItem"] = ["Items", "Issue", "DispatchComment"],
        ["AddItem"] = ["Items", "Issue", "DispatchComment", "MaterialItems"],
        ["Approval"] = ["Items"],
        ["Parts"] = ["MaterialItems"],
        ["MaterialReqired"] = ["MaterialItems"],
        ["MaterialsRequired_ALL"] = ["MaterialItems"],
        ["Payment"] = ["Payment", "Discount", "Items"],
        ["Total"] = ["Payment", "Discount", "Items"],
        ["PayAndComplete"] = ["Payment", "Discount", "Items"],
    };

    /// <summary>Kept by the server: statuses and appointments change through Action, job site and customer through their own calls.</summary>
    static readonly string[] ServerOwned = ["ID", "TicketNumber", "UserAppointments", "StatusID", "SubStatusID", "JobSite", "JobSiteID",
        "Customer", "CustomerID", "Attachments", "CreateDate", "UserAppointmentId", "UserAppointmentType", "CompletedDate"];

    /// <summary>PUT workorder?Action=Save|Working|Release|Complete&amp;SubEntity=...: the ticket as stored afterwards.</summary>
    public JObject PutWorkOrder(string action, string subEntity, string userId, JObject body)
    {
        var rec = Find("workorders", S(body, "ID")) ?? throw new ApiError(404, "Work order not found.");
        var wo = rec.Data;
        var appointment = Appointment(wo, userId, S(body, "UserAppointmentId"));
        switch (action?.ToLowerInvariant())
        {
            case "save":
                Merge(wo, body, subEntity);
                break;
            case "working":
                if (appointment != null) { Set(appointment, "Status", "open"); Set(appointment, "SubStatus", "working"); }
                SetCode(wo, "SubStatusID", "WorkTicketSubStatus", "working");
                break;
            case "release":
                if (appointment != null) { Set(appointment, "Status", "cancelled"); Set(appointment, "SubStatus", "unassigned"); }
                SetCode(wo, "SubStatusID", "WorkTicketSubStatus", "unassigned");
                break;
            case "complete":
                Merge(wo, body, subEntity);
                IssueMaterials(wo);
                if (appointment != null) { Set(appointment, "Status", "completed"); Set(appointment, "SubStatus", "readyForReview"); }
                SetCode(wo, "StatusID", "WorkTicketStatus", "completed");
                SetCode(wo, "SubStatusID", "WorkTicketSubStatus", "readyForReview");
                Set(wo, "CompletedDate", Iso(DateTime.Now));
                break;
            default:
                throw new ApiError(400, $"Unknown work order action '{action}'.");
        }
        Touch(rec);
        return WorkOrderOut(wo, userId);
    }

    static void Merge(JObject stored, JObject body, string subEntity)
    {
        var parts = subEntity != null && SubEntityParts.TryGetValue(subEntity, out var p) ? p : null;
        foreach (var property in body.Properties().ToList())
            if (parts != null ? parts.Contains(property.Name, StringComparer.OrdinalIgnoreCase) : !ServerOwned.Contains(property.Name, StringComparer.OrdinalIgnoreCase))
                Set(stored, property.Name, property.Value.DeepClone());
    }

    /// <summary>On completion the quantities being issued (Issue) leave the stock of their location and count as issued.</summary>
    void IssueMaterials(JObject wo)
    {
        foreach (var line in Arr(wo, "MaterialItems").OfType<JObject>())
        {
            var quantity = D(line, "Issue");
            if (quantity == 0) continue;
            var inventory = All("inventories").FirstOrDefault(r => Same(S(r.Data, "ItemID"), S(line, "ItemId")) && Same(S(r.Data, "InventoryLocationID"), S(line, "LocationID")));
            if (inventory != null)
            {
                var factor = D(inventory.Data, "IssueConversionFactor") is var f && f > 0 ? f : 1;
                Set(inventory.Data, "Quantity", D(inventory.Data, "Quantity") - quantity * factor);
                Touch(inventory);
            }
            Set(line, "IssuedQty", D(line, "IssuedQty") + quantity);
            Set(line, "Issue", 0);
        }
    }

    /// <summary>POST workorder/create: a new work order (from an estimate, or replayed from offline), with an appointment for its creator.</summary>
    public JObject CreateWorkOrder(JObject body, JObject user)
    {
        var userId = S(user, "ID");
        if (Find("workorders", S(body, "ID")) is Rec existing) return WorkOrderOut(existing.Data, userId);
        var wo = (JObject)body.DeepClone();
        if (NoId(S(wo, "ID"))) Set(wo, "ID", Guid.NewGuid().ToString());
        var id = S(wo, "ID");
        Detach(wo, "JobSite", "jobsites", "JobSiteID");
        Detach(wo, "Customer", "customers", "CustomerID");
        if (string.IsNullOrWhiteSpace(S(wo, "TicketNumber"))) Set(wo, "TicketNumber", NextNumber("WO"));
        if (Date(S(wo, "CreateDate")) is not DateTime created || created.Year < 1901) Set(wo, "CreateDate", Iso(DateTime.Now));
        SetCode(wo, "StatusID", "WorkTicketStatus", "open");
        SetCode(wo, "SubStatusID", "WorkTicketSubStatus", "working");
        foreach (var a in Appointments(wo)) Set(a, "WorkTicketID", id);
        if (Appointment(wo, userId) == null)
        {
            var now = DateTime.Now;
            var appointments = Arr(wo, "UserAppointments");
            appointments.Add(O(("ID", Guid.NewGuid().ToString()), ("AppointmentType", "PrimaryTech"), ("AppointmentDate", Iso(now.Date)),
                ("StartTime", now.ToString("HH:mm:ss")), ("EndTime", now.AddHours(2).ToString("HH:mm:ss")), ("Status", "open"),
                ("SubStatus", "working"), ("WorkTicketID", id),
                ("User", O(("ID", userId), ("FirstName", S(user, "FirstName")), ("LastName", S(user, "LastName")), ("Phone", S(user, "Phone"))))));
            Set(wo, "UserAppointments", appointments);
        }
        foreach (var a in Arr(wo, "Attachments").OfType<JObject>())
        {
            var copy = (JObject)a.DeepClone();
            if (NoId(S(copy, "ID"))) Set(copy, "ID", Guid.NewGuid().ToString());
            Set(copy, "WorkTicketID", id);
            Put("workorderattachments", copy);
        }
        wo.Remove("Attachments");
        foreach (var transient in new[] { "UserAppointmentId", "UserAppointmentType" }) wo.Remove(transient);
        Put("workorders", wo);
        return WorkOrderOut(wo, userId);
    }

    // ---------------------------------------------------------------- estimates
    public JObject GetEstimate(string id, string userId) =>
        EstimateOut(Find("estimates", id)?.Data ?? throw new ApiError(404, "Estimate not found."), userId);

    /// <summary>POST estimate/save: the estimate as the app sends it (statuses and appointments included) is stored and read back.</summary>
    public JObject SaveEstimate(JObject body, string userId)
    {
        var e = (JObject)body.DeepClone();
        if (NoId(S(e, "ID"))) Set(e, "ID", Guid.NewGuid().ToString());
        Detach(e, "JobSite", "jobsites", "JobSiteID");
        Detach(e, "Customer", "customers", "CustomerID");
        var previous = Find("estimates", S(e, "ID"))?.Data;
        if (string.IsNullOrWhiteSpace(S(e, "EstimateNo"))) Set(e, "EstimateNo", S(previous, "EstimateNo") ?? NextNumber("EST"));
        if (Date(S(e, "CreatedDate")) is not DateTime created || created.Year < 1901) Set(e, "CreatedDate", S(previous, "CreatedDate") ?? Iso(DateTime.Now));
        if (NoId(S(e, "OwnerUserID"))) Set(e, "OwnerUserID", S(previous, "OwnerUserID") ?? userId);
        Set(e, "ModifyDate", Iso(DateTime.Now));
        foreach (var option in Arr(e, "Options").OfType<JObject>())
        {
            foreach (var a in Arr(option, "Attachments").OfType<JObject>())
            {
                var copy = (JObject)a.DeepClone();
                if (NoId(S(copy, "ID"))) Set(copy, "ID", Guid.NewGuid().ToString());
                Set(copy, "EstimateOptionID", S(option, "ID"));
                copy.Remove("FileStream");
                Put("estimateattachments", copy);
            }
            option.Remove("Attachments");
        }
        e.Remove("UserAppointmentId");
        Put("estimates", e);
        return EstimateOut(e, userId);
    }

    public bool DeclineEstimate(string id)
    {
        var rec = Find("estimates", id) ?? throw new ApiError(404, "Estimate not found.");
        Set(rec.Data, "Status", "Declined");
        SetCode(rec.Data, "StatusID", "EstimateStatus", "Declined");
        Touch(rec);
        return true;
    }

    /// <summary>estimate/working and estimate/release: the appointment (of an estimate or a work order) by its ID.</summary>
    public bool SetAppointment(string appointmentId, bool working, string note)
    {
        foreach (var rec in All("estimates").Concat(All("workorders")))
            if (Appointments(rec.Data).FirstOrDefault(a => Same(S(a, "ID"), appointmentId)) is JObject a)
            {
                Set(a, "Status", working ? "open" : "cancelled");
                Set(a, "SubStatus", working ? "working" : "unassigned");
                if (!string.IsNullOrEmpty(note)) Set(a, "Note", note);
                Touch(rec);
                return true;
            }
        throw new ApiError(404, "Appointment not found.");
    }

    // ---------------------------------------------------------------- attachments
    string AddFile(string id, string name, byte[] bytes)
    {
        files[id] = (bytes, name);
        return $"{BaseUrl}/files/{id}/{Uri.EscapeDataString(name ?? "file")}";
    }

    public (byte[] Bytes, string Name)? GetFile(string id) => files.TryGetValue(id, out var f) ? f : null;

    static JObject FileData(JObject a, string ownerKey) => O(("ID", S(a, "ID")), ("FileName", S(a, "FileName")), ("FilePath", S(a, "FilePath")),
        ("StorageLocation", S(a, "StorageLocation") ?? S(a, "FilePath")), ("Description", S(a, "Description") ?? ""),
        (ownerKey, S(a, ownerKey)), ("CreatedDate", S(a, "CreatedDate")), ("DateTime", S(a, "DateTime")), ("ModifyDate", S(a, "DateTime")),
        ("IsDeleted", B(a, "IsDeleted")), ("IsExternalAttachment", B(a, "IsExternalAttachment")));

    /// <summary>
    /// POST uploadfiles (kind workorder, owner = work ticket) and estimate/uploadfiles (kind estimate, owner = estimate option):
    /// the files are kept, and the answer lists all the owner's attachments.
    /// </summary>
    public JArray Upload(bool estimate, string ownerId, string description, IEnumerable<(string Name, byte[] Bytes)> uploads)
    {
        var (set, ownerKey) = estimate ? ("estimateattachments", "EstimateOptionID") : ("workorderattachments", "WorkTicketID");
        if (NoId(ownerId) || !estimate && Find("workorders", ownerId) == null) throw new ApiError(404, "Work order not found.");
        var now = Iso(DateTime.Now);
        foreach (var (name, bytes) in uploads)
        {
            var id = Guid.NewGuid().ToString();
            var url = AddFile(id, name, bytes);
            Put(set, O(("ID", id), (ownerKey, ownerId), ("FileName", name), ("FilePath", url), ("StorageLocation", url),
                ("Description", description ?? ""), ("CreatedDate", now), ("DateTime", now), ("IsDeleted", false)));
        }
        return new JArray(All(set).Where(r => Same(S(r.Data, ownerKey), ownerId) && !B(r.Data, "IsDeleted")).Select(r => FileData(r.Data, ownerKey)));
    }

    /// <summary>PATCH workorder/attachment and estimate/attachment: a new description, or IsDeleted to delete.</summary>
    public JObject PatchAttachment(bool estimate, JObject body)
    {
        var (set, ownerKey) = estimate ? ("estimateattachments", "EstimateOptionID") : ("workorderattachments", "WorkTicketID");
        var rec = Find(set, S(body, "ID")) ?? throw new ApiError(404, "Attachment not found.");
        if (P(body, "Description") != null) Set(rec.Data, "Description", S(body, "Description") ?? "");
        if (B(body, "IsDeleted")) Set(rec.Data, "IsDeleted", true);
        Touch(rec);
        return FileData(rec.Data, ownerKey);
    }

    /// <summary>PATCH companies/../worktickets/ID: the ticket's attachment list (FileData) as the app holds it; answered as {Attachments}.</summary>
    public JObject SaveTicketAttachments(string ticketId, JObject body)
    {
        if (Find("workorders", ticketId) == null) throw new ApiError(404, "Work order not found.");
        foreach (var f in Arr(body, "Attachments").OfType<JObject>())
        {
            var rec = Find("workorderattachments", S(f, "ID"));
            var a = rec?.Data ?? O(("ID", NoId(S(f, "ID")) ? Guid.NewGuid().ToString() : S(f, "ID")), ("CreatedDate", Iso(DateTime.Now)), ("DateTime", Iso(DateTime.Now)));
            foreach (var name in new[] { "FileName", "FilePath", "StorageLocation", "Description", "IsDeleted" })
                if (P(f, name) != null) Set(a, name, P(f, name).DeepClone());
            Set(a, "WorkTicketID", ticketId);
            Put("workorderattachments", a);
        }
        return O(("Attachments", new JArray(All("workorderattachments").Where(r => Same(S(r.Data, "WorkTicketID"), ticketId) && !B(r.Data, "IsDeleted")).Select(r => FileData(r.Data, "WorkTicketID")))));
    }

    // ---------------------------------------------------------------- job site, equipment, agreements
    bool Completed(JObject wo) => Same(S(wo, "StatusID"), CodeId("WorkTicketStatus", "completed"));

    IEnumerable<JObject> WorkOrdersAt(string jobSiteId) => All("workorders").Select(r => r.Data).Where(w => Same(S(w, "JobSiteID"), jobSiteId));

    static IEnumerable<JToken> Page(IEnumerable<JToken> rows, string pageNumber, string pageSize)
    {
        long page = long.TryParse(pageNumber, out var p) && p > 0 ? p : 1, size = long.TryParse(pageSize, out var s) && s > 0 ? s : int.MaxValue;
        return rows.Skip((int)Math.Min((page - 1) * size, int.MaxValue)).Take((int)Math.Min(size, int.MaxValue));
    }

    /// <summary>GET jobsiteworkorders: the completed work orders at the job site, newest first.</summary>
    public JArray JobSiteWorkOrders(string jobSiteId, string pageNumber, string pageSize) => new(Page(WorkOrdersAt(jobSiteId).Where(Completed)
        .OrderByDescending(w => Date(S(w, "CompletedDate")))
        .Select(w => O(("Id", S(w, "ID")), ("CompanyId", S(Find("jobsites", jobSiteId)?.Data, "CompanyID") ?? S(w, "CompanyID")), ("JobSiteId", jobSiteId),
            ("WorkTicketNo", S(w, "TicketNumber")), ("PromisedDate", S(w, "PromisedDate")), ("Issue", S(w, "Issue")), ("CompletedDate", S(w, "CompletedDate")))),
        pageNumber, pageSize));

    /// <summary>GET jobsiteattachments: the attachments of every work order at the job site.</summary>
    public JArray JobSiteAttachments(string jobSiteId, string pageNumber, string pageSize) => new(Page(WorkOrdersAt(jobSiteId)
        .SelectMany(w => All("workorderattachments").Select(r => r.Data).Where(a => Same(S(a, "WorkTicketID"), S(w, "ID")) && !B(a, "IsDeleted"))
            .Select(a => O(("FileName", S(a, "FileName")), ("FilePath", S(a, "FilePath")), ("WorkTicketNo", S(w, "TicketNumber")),
                ("CompletedDate", S(w, "CompletedDate")), ("CreatedDate", S(a, "CreatedDate") ?? S(a, "DateTime")), ("Description", S(a, "Description"))))),
        pageNumber, pageSize));

    /// <summary>POST jobsiteequipment: a new or changed piece of equipment (with its warranties) at a job site.</summary>
    public JObject SaveEquipment(JObject body)
    {
        var eq = (JObject)body.DeepClone();
        if (NoId(S(eq, "ID"))) Set(eq, "ID", Guid.NewGuid().ToString());
        if (Find("jobsites", S(eq, "JobSiteID")) == null) throw new ApiError(404, "Job site not found.");
        // A warranty keeps its ID only when it is already one of this equipment's; any other (a new pick
        // sent with its warranty type's ID, a duplicate's copy of another equipment's) is a new link.
        var links = Arr(Find("equipment", S(eq, "ID"))?.Data, "EquipmentWarranties").Select(w => S(w, "ID")).ToList();
        foreach (var w in Arr(eq, "EquipmentWarranties").OfType<JObject>())
        {
            if (NoId(S(w, "ID")) || !links.Contains(S(w, "ID"), StringComparer.OrdinalIgnoreCase)) Set(w, "ID", Guid.NewGuid().ToString());
            Set(w, "EquipmentID", S(eq, "ID"));
            if (P(w, "CreateDate") == null || S(w, "CreateDate") == null) Set(w, "CreateDate", Iso(DateTime.Now));
            Set(w, "ModifyDate", Iso(DateTime.Now));
        }
        Put("equipment", eq);
        return (JObject)eq.DeepClone();
    }

    /// <summary>POST jobsiteequipmenthistory: the work-order lines linked to the equipment.</summary>
    public JArray EquipmentHistory(string equipmentId) => new(All("workorders").Select(r => r.Data).SelectMany(w => Arr(w, "Items").OfType<JObject>()
        .Where(i => Arr(i, "EquipmentPriceBookItemLites").Any(l => Same(S(l, "JobSiteEquipmentID"), equipmentId)))
        .Select(i => O(("JobSiteEquipmentID", equipmentId), ("WorkTicketNo", S(w, "TicketNumber")), ("WorkTicketID", S(w, "ID")),
            ("ItemID", S(i, "PriceBookItemID")), ("ItemNumber", ItemNumber(S(i, "PriceBookItemID"))),
            ("CompletedDate", S(w, "CompletedDate") ?? Iso(DateTime.MinValue)), ("Note", S(i, "Note")), ("Price", D(i, "Price")),
            ("Quantity", D(i, "Quantity")), ("Description", S(i, "Description"))))));

    IEnumerable<(JObject Agreement, string JobSiteId)> Agreements() =>
        All("jobsites").SelectMany(r => Arr(r.Data, "ServiceAgreements").OfType<JObject>().Select(a => (a, S(r.Data, "ID"))));

    /// <summary>GET ServiceAgreementHistory: the job site's agreements, active or expired.</summary>
    public JArray AgreementHistory(string jobSiteId, string pageNumber, string pageSize) => new(Page(Agreements().Where(x => Same(x.JobSiteId, jobSiteId))
        .Select(x => O(("ID", S(x.Agreement, "ID")), ("JobsiteID", x.JobSiteId), ("AgreementID", S(x.Agreement, "AgreementID")),
            ("EffectiveDate", S(x.Agreement, "EffectiveDate")), ("ExpirationDate", S(x.Agreement, "ExpirationDate") ?? Iso(DateTime.MaxValue.Date)),
            ("AgreementStatus", Date(S(x.Agreement, "ExpirationDate")) is DateTime exp && exp < DateTime.UtcNow ? "Expired" : "Active"),
            ("ServiceAgreementItemNo", S(x.Agreement, "ItemNumber")), ("ServiceAgreementItemDesc", S(x.Agreement, "ItemDescription")))),
        pageNumber, pageSize));

    /// <summary>GET companies/C/WarrantyTems/WO: the company's current warranty terms for the work order.</summary>
    public JObject WarrantyTerms(string companyId, string workOrderId)
    {
        var terms = All("warranties").Select(r => r.Data).OrderByDescending(t => Date(S(t, "TimeStamp"))).FirstOrDefault()
                    ?? throw new ApiError(404, "No warranty terms.");
        return O(("CompanyID", companyId), ("Content", S(terms, "Content")), ("WarrantyTrackerID", S(terms, "ID")), ("WorkOrderID", workOrderId));
    }

    // ---------------------------------------------------------------- documents (PDF) and e-mail
    string CompanyName(JObject user) => S(Find("companies", S(user, "CompanyID"))?.Data, "CompanyName") ?? "Field Service";

    static string Address(JObject o) => o == null ? "" :
        string.Join(", ", new[] { S(o, "StreetNo"), S(o, "Unit"), S(o, "City"), $"{S(o, "State")} {S(o, "ZipCode")}".Trim() }.Where(s => !string.IsNullOrWhiteSpace(s)));

    static string Day(string date) => Date(date) is DateTime d ? d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) : "";

    /// <summary>The invoice (invoice = true) or work-order document of a stored work order, as PDF text lines.</summary>
    public (string Title, List<string> Lines, string Number) WorkOrderDocument(string workOrderId, bool invoice, JObject user)
    {
        var wo = Find("workorders", workOrderId)?.Data ?? throw new ApiError(404, "Work order not found.");
        var customer = Find("customers", S(wo, "CustomerID"))?.Data;
        var site = Find("jobsites", S(wo, "JobSiteID"))?.Data;
        var number = S(wo, "TicketNumber");
        var lines = new List<string>
        {
            CompanyName(user), "",
            $"{(invoice ? "Invoice" : "Work order")} {number}    Date: {Day(S(wo, "CompletedDate") ?? Iso(DateTime.Now))}",
            $"Customer: {S(customer, "DisplayName")}    {Address(customer)}",
            $"Job site: {S(site, "DisplayName")}    {Address(site)}",
            $"Requested by: {S(wo, "RequestedBy")}    Customer PO: {S(wo, "CustomerPO")}",
            $"Issue: {S(wo, "Issue")}", "",
            invoice ? "Description                                    Qty      Price      Total" : "Work performed                                 Qty",
        };
        foreach (var i in Arr(wo, "Items"))
            lines.Add(invoice ? $"{S(i, "Description"),-44} {D(i, "Quantity"),6:0.##} {Money(D(i, "Price")),10} {Money(D(i, "TotalPrice")),10}"
                              : $"{S(i, "Description"),-44} {D(i, "Quantity"),6:0.##}");
        if (Arr(wo, "MaterialItems").Count > 0)
        {
            lines.Add(""); lines.Add("Materials");
            foreach (var m in Arr(wo, "MaterialItems"))
                lines.Add($"{S(m, "ItemNo"),-12} {S(m, "Description"),-32} {D(m, "IssuedQty") + D(m, "Issue"),6:0.##}");
        }
        var payment = P(wo, "Payment");
        if (invoice)
        {
            var subtotal = Arr(wo, "Items").Sum(i => D(i, "TotalPrice"));
            var paid = Arr(payment, "PaidDetails").Sum(p => D(p, "Amount"));
            var due = subtotal - D(payment, "TotalDiscount") + D(payment, "TaxedAmount") - paid - D(payment, "AppliedCredit");
            lines.AddRange(["", $"Subtotal: {Money(subtotal)}", $"Discount: {Money(D(payment, "TotalDiscount"))}", $"Tax: {Money(D(payment, "TaxedAmount"))}"]);
            foreach (var p in Arr(payment, "PaidDetails"))
                lines.Add($"Paid {Day(S(p, "DateTime") ?? S(p, "Datetime"))} {S(p, "PaymentTypeName")}: {Money(D(p, "Amount"))}");
            lines.Add($"Balance due: {Money(due)}");
        }
        if (S(payment, "InvoiceComment") is string comment && comment.Length > 0) lines.AddRange(["", comment]);
        if (S(payment, "CustomerName") is string signer && signer.Length > 0) lines.AddRange(["", $"Signed by {signer} {Day(S(payment, "SignatureDateTime"))}"]);
        return (invoice ? $"Invoice {number}" : $"Work order {number}", lines, number);
    }

    public (string Title, List<string> Lines, string Number) EstimateDocument(string estimateId, JObject user)
    {
        var e = Find("estimates", estimateId)?.Data ?? throw new ApiError(404, "Estimate not found.");
        var customer = Find("customers", S(e, "CustomerID"))?.Data;
        var site = Find("jobsites", S(e, "JobSiteID"))?.Data;
        var number = S(e, "EstimateNo");
        var lines = new List<string>
        {
            CompanyName(user), "",
            $"Estimate {number}    Date: {Day(S(e, "CreatedDate"))}    Status: {S(e, "Status")}",
            $"Customer: {S(customer, "DisplayName")}    {Address(customer)}",
            $"Job site: {S(site, "DisplayName")}    {Address(site)}",
            $"{S(e, "Description")}",
        };
        foreach (var option in Arr(e, "Options").Where(o => !B(o, "IsDeleted")))
        {
            lines.AddRange(["", $"Option: {S(option, "Name")}  {S(option, "Description")}"]);
            foreach (var i in Arr(option, "Items").Where(i => !B(i, "IsDeleted")))
                lines.Add($"  {S(i, "Description"),-42} {D(i, "Quantity"),6:0.##} {Money(D(i, "Price")),10} {Money(D(i, "Total")),10}");
            lines.Add($"  Option total: {Money(D(option, "Total"))}");
        }
        if (S(e, "ExternalNote") is string note && note.Length > 0) lines.AddRange(["", note]);
        return ($"Estimate {number}", lines, number);
    }

    public (string Title, List<string> Lines) AgreementDocument(string agreementId, JObject user)
    {
        var (a, siteId) = Agreements().FirstOrDefault(x => Same(S(x.Agreement, "ID"), agreementId));
        if (a == null) throw new ApiError(404, "Service agreement not found.");
        var site = Find("jobsites", siteId)?.Data;
        var covered = Arr(a, "Equipments").Select(x => Find("equipment", S(x, "EquipmentID"))?.Data).Where(x => x != null);
        var lines = new List<string>
        {
            CompanyName(user), "",
            $"Service agreement {S(a, "AgreementID")}: {S(a, "ItemNumber")} {S(a, "ItemDescription")}",
            $"Job site: {S(site, "DisplayName")}    {Address(site)}",
            $"Effective {Day(S(a, "EffectiveDate"))}    Expires {Day(S(a, "ExpirationDate"))}    Visits: {S(a, "Interval")}",
            $"Price: {Money(D(a, "ItemPrice"))}    Discount on work: {D(a, "Discount"):0.##}%",
            $"{S(a, "ItemFeaturesAndBenifits")}", "", "Covered equipment:",
        };
        lines.AddRange(covered.Select(x => $"  {S(x, "ModelNumber")}  serial {S(x, "SerialNumber")}  {S(x, "Location")}"));
        return ($"Service agreement {S(a, "AgreementID")}", lines);
    }

    /// <summary>GET emailcontent and estimate/email-content: the message the server proposes, with the document attached.</summary>
    public JObject EmailContent(string title, List<string> lines, string customerId, JObject user, string fileName)
    {
        var customer = Find("customers", customerId)?.Data;
        var company = Find("companies", S(user, "CompanyID"))?.Data;
        return O(("From", S(company, "Email") ?? S(user, "Email")), ("To", S(customer, "Email") ?? ""),
            ("Subject", $"{CompanyName(user)}: {title}"),
            ("Body", $"Dear {S(customer, "DisplayName")},\n\nPlease find attached {title}.\n\nRegards,\n{S(user, "FirstName")} {S(user, "LastName")}\n{CompanyName(user)}"),
            ("Attachments", new JArray(O(("Name", fileName), ("Content", Pdf.Make(title, lines)), ("CanDelete", false)))));
    }

    public string CustomerOf(string set, string id) => S(Find(set, id)?.Data, "CustomerID");

    /// <summary>POST sendemail and estimate/send-email: the message is kept (the "emails" set) and answered as sent.</summary>
    public JObject SendEmail(JObject message, string about)
    {
        var to = S(message, "To") ?? "";
        if (!Regex.IsMatch(to, @"^[^@\s,;]+@[^@\s,;]+(\s*[,;]\s*[^@\s,;]+@[^@\s,;]+)*$")) throw new ApiError(400, "The recipient address is not valid.");
        if (string.IsNullOrWhiteSpace(S(message, "Subject"))) throw new ApiError(400, "The subject is required.");
        var kept = (JObject)message.DeepClone();
        Set(kept, "ID", Guid.NewGuid().ToString());
        Set(kept, "About", about);
        Set(kept, "SentDate", Iso(DateTime.Now));
        Put("emails", kept);
        return O(("Code", "OK"), ("Message", $"Email sent to {to}."));
    }

    // ---------------------------------------------------------------- card payment
    /// <summary>
    /// POST PayByCreditCard: the billing service's plain stand-in. Declines a card number that is not 13 to 19
    /// digits or an expired card; otherwise approves, records the payment ("payments" set and the work order's
    /// paid details) and answers the PaidDetail with its ID and the card number masked.
    /// </summary>
    public JObject PayByCard(JObject paid, JObject user)
    {
        if (!CardPayments(user)) throw new ApiError(400, "Card payments are not enabled for this company.");
        var amount = D(paid, "Amount");
        if (amount <= 0) throw new ApiError(400, "The amount must be greater than zero.");
        var card = Regex.Replace(S(paid, "Account") ?? "", @"[\s-]", "");
        if (!Regex.IsMatch(card, @"^\d{13,19}$")) throw new ApiError(402, "Card declined: invalid card number.");
        if (Regex.Match(S(paid, "Expiery") ?? "", @"^(\d{1,2})/(\d{2}|\d{4})$") is { Success: true } m)
        {
            int month = int.Parse(m.Groups[1].Value), year = int.Parse(m.Groups[2].Value);
            if (year < 100) year += 2000;
            if (month is < 1 or > 12 || new DateTime(year, month, 1).AddMonths(1) <= DateTime.Today) throw new ApiError(402, "Card declined: card expired.");
        }
        var answer = (JObject)paid.DeepClone();
        if (NoId(S(answer, "ID"))) Set(answer, "ID", Guid.NewGuid().ToString());
        var masked = new string('*', card.Length - 4) + card[^4..];
        var now = Iso(DateTime.Now);
        Set(answer, "Account", masked);
        Set(answer, "CVV", null);
        Set(answer, "Datetime", now);
        if (string.IsNullOrEmpty(S(answer, "PaymentTypeName"))) Set(answer, "PaymentTypeName", "Card");
        if (string.IsNullOrEmpty(S(answer, "PaymentTypeCode"))) Set(answer, "PaymentTypeCode", "Card");
        var authorization = Convert.ToHexString(RandomNumberGenerator.GetBytes(3));
        var workOrderId = S(paid, "WorkOrderID");
        Put("payments", O(("ID", S(answer, "ID")), ("WorkOrderID", workOrderId), ("Amount", amount), ("Card", masked),
            ("Authorization", authorization), ("UserID", S(user, "ID")), ("DateTime", now)));
        if (Find("workorders", workOrderId) is Rec wo)
        {
            if (P(wo.Data, "Payment") is not JObject payment) Set(wo.Data, "Payment", payment = O(("ID", Guid.NewGuid().ToString()), ("TicketID", workOrderId)));
            var details = Arr(payment, "PaidDetails");
            details.Where(d => Same(S(d, "ID"), S(answer, "ID"))).ToList().ForEach(d => d.Remove());
            details.Add(O(("ID", S(answer, "ID")), ("DateTime", now), ("Comment", S(answer, "Comment") ?? $"Card approved {authorization}"),
                ("Amount", amount), ("PayerName", S(answer, "PayerName")), ("Account", masked), ("Expiery", S(answer, "Expiery")),
                ("PaymentTypeID", CodeId("PaymentType", "Card")), ("PaymentTypeName", S(answer, "PaymentTypeName")),
                ("PaymentTypeCode", S(answer, "PaymentTypeCode")), ("PaymentID", S(payment, "ID"))));
            Set(payment, "PaidDetails", details);
            Touch(wo);
        }
        return answer;
    }
}
