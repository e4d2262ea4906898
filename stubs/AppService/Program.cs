// Stand-in for the app's web service (PathManager's base path), which can't be reached from here:
// the routes that ParticipantService and ClubService call, answering in the XML shapes they parse,
// computed from the in-memory state of Seed.cs. Serves http://127.0.0.1:5080/appservice/ unless --urls says otherwise.
using System.Globalization;
using System.Xml.Linq;
using VelviRio.Shared;

// Builds a small ASP.NET Core app whose single GET route, /appservice/{name}, dispatches on the
// lower-cased name and answers with XML built from the State loaded out of seed.json. Each request
// runs under a lock on that state, so routes that change it (check-ins, favorites, devices, push
// flags) run one at a time. A request whose Token query value is not in s.Tokens gets a 401 XML
// error unless its name is in the open list. authenticate_affid adds a token mapped to the
// signed-in user and organization, and later routes filter by that session's organization and
// user. Check-in moves order lines from OK to CheckedIn with the current time, and check-out moves
// them back. SignIn decrypts the password after turning spaces back into '+' and gives null on any
// failure, names outside the switch get a 404, and dates are written invariantly as
// yyyy-MM-ddTHH:mm:ss, or as empty text when absent.
var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var s = State.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
string[] open = ["authenticate_affid", "authenticate_domain", "registerpushdevice", "unregisterpushdevice", "devicelanguage", "devicedata"];

app.MapGet("/appservice/{name}", (string name, HttpRequest req) =>
{
    lock (s)
    {
        name = name.ToLowerInvariant();
        string Q(string k) => req.Query[k].ToString();
        int I(string k) => int.TryParse(Q(k), out var v) ? v : 0;
        HashSet<int> Ids(string k) => [.. Q(k).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => int.TryParse(x, out var v) ? v : -1)];
        if (!s.Tokens.TryGetValue(Q("Token"), out var who) && !open.Contains(name))
            return Results.Content("<Error>InvalidToken</Error>", "text/xml", null, 401);
        var mine = s.Events.Where(e => who != null && s.OrgOf(e) == who.Org).ToList();
        List<Ev> Picked(string k) { var ids = Ids(k); return [.. mine.Where(e => ids.Count == 0 || ids.Contains(e.Id))]; }
        Favorite Fav(int id) => s.Favorites.FirstOrDefault(f => f.Id == id && f.User == who.User.Id);
        Device Dev(int did, string push) => s.Devices.FirstOrDefault(d => d.Id == did && did > 0) ?? s.Devices.FirstOrDefault(d => d.PushId == push && push != "");
        XElement Success(bool ok) => El("NotificationResponse", ("Success", ok));

        // Checks lines in (status CheckedIn, now) or out (status OK); answers the ids of the lines it changed.
        XElement Checkin(IEnumerable<Line> lines, bool enter)
        {
            var changed = lines.Where(l => l.S == (enter ? BarcodeStatus.OK : BarcodeStatus.CheckedIn)).ToList();
            foreach (var l in changed) { l.S = enter ? BarcodeStatus.CheckedIn : BarcodeStatus.OK; if (enter) l.Checkin = DateTime.Now; }
            return El("CheckinOutResponse", ("CheckedOrders", string.Join(",", changed.Select(l => l.Id))));
        }

        XElement Found(IEnumerable<Line> lines, IEnumerable<Ev> events) => new("barcoderesults",
            new XElement("orderdetails", lines.Select(l => Attrs("detail", ("pname", l.Name), ("odid", l.Id), ("oid", l.Order.Id),
                ("checkdate", D(l.Checkin)), ("odate", D(l.Order.Date)), ("deldate", D(l.Deleted)), ("pid", l.Pid), ("eid", l.Order.Event),
                ("mail", l.Mail), ("price", l.Price), ("refdate", D(l.Refund)), ("cur", (int)s.ClubOf(s.EventOf(l)).Currency), ("s", (int)l.S),
                ("q", l.Q), ("fn", l.Name.Split(' ')[0]), ("ln", l.Name.Contains(' ') ? l.Name[(l.Name.IndexOf(' ') + 1)..] : "")))),
            new XElement("pricegroups", events.SelectMany(e => e.Prices).Select(p => Attrs("price", ("name", p.Name), ("id", p.Id)))));

        XElement reply;
        switch (name)
        {
            case "authenticate_affid":
            {
                var user = SignIn(s, Q("username"), Q("password"));
                var affid = I("affid");
                if (user == null || !user.Orgs.Contains(affid))
                {
                    reply = El("User", ("Token", ""), ("FullName", ""), ("ClubCount", 0), ("UserID", 0), ("ClubID", 0), ("ClubName", ""), ("ClubCurrency", (int)Currency.NONE));
                    break;
                }
                var token = Guid.NewGuid().ToString("N");
                s.Tokens[token] = new Session(user, affid);
                var clubs = s.Clubs.Where(c => c.Org == affid).ToList();
                reply = El("User", ("Token", token), ("FullName", user.FullName), ("ClubCount", clubs.Count), ("UserID", user.Id),
                    ("ClubID", clubs[0].Id), ("ClubName", clubs[0].Name), ("ClubCurrency", (int)clubs[0].Currency));
                break;
            }
            case "authenticate_domain":
            {
                var user = SignIn(s, Q("username"), Q("password"));
                reply = new XElement("DomainList", new XElement("Domains", s.Orgs.Where(o => user != null && user.Orgs.Contains(o.Id))
                    .Select(o => El("Domain", ("ID", o.Id), ("Name", o.Name), ("UserID", user.Id), ("URL", o.Url)))));
                break;
            }
            case "checkin":
            {
                var events = Picked("eventIDs").Select(e => e.Id).ToList();
                var lines = s.Orders.Where(o => events.Contains(o.Event)).SelectMany(o => o.Lines);
                reply = Checkin(I("detail") > 0 ? lines.Where(l => l.Id == I("detail")) : lines.Where(l => l.Order.Id == I("order")), Q("action") != "1");
                break;
            }
            case "barcode_checkin":
            {
                var events = Picked("eventIds").Select(e => e.Id).ToList();
                reply = Checkin(s.Orders.Where(o => o.Barcode == Q("barcode") && events.Contains(o.Event)).SelectMany(o => o.Lines), true);
                break;
            }
            case "search_v2":
            {
                var events = Picked("eventIDs");
                var text = Q("searchString");
                var lines = events.SelectMany(s.LinesOf).Where(l => Q("searchType") == "1" ? l.Id.ToString() == text.Trim()
                    : new[] { l.Name, l.Mail }.Any(x => x.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase)));
                reply = Found(lines, events);
                break;
            }
            case "attendees_v2":
            {
                var events = mine.Where(e => e.Id == I("eventID")).ToList();
                reply = Found(events.SelectMany(s.LinesOf).Where(l => l.Valid && l.Name.Contains(Q("searchString").Trim(), StringComparison.OrdinalIgnoreCase)), events);
                break;
            }
            case "attendee":
            {
                var line = mine.SelectMany(s.LinesOf).FirstOrDefault(l => l.Id == I("oid"));
                reply = new XElement("attendees", new XElement("details", (line?.Details ?? []).Select(f => Attrs("detail", ("key", f.Key), ("val", f.Val), ("type", f.Type)))));
                break;
            }
            case "barcode":
            {
                var events = Picked("eventIDs").Select(e => e.Id).ToList();
                var order = s.Orders.FirstOrDefault(o => o.Barcode == Q("barcode") && events.Contains(o.Event));
                var ev = s.Events.FirstOrDefault(e => e.Id == order?.Event);
                var cur = ev == null ? "" : ((int)s.ClubOf(ev).Currency).ToString();
                reply = El("BarcodeResult", ("OrderID", order?.Id ?? 0), ("OrderDate", D(order?.Date)), ("ArrangementName", ev?.Name), ("ArrangementID", ev?.Id ?? 0), ("Currency", cur));
                reply.Add(new XElement("BarcodeDetails", (order?.Lines ?? []).Select(l => El("BarcodeDetail", ("ParticipantName", l.Name), ("OrderdetailID", l.Id),
                    ("CheckInDate", D(l.Checkin)), ("DeletedDate", D(l.Deleted)), ("OrderDate", D(order.Date)), ("Email", l.Mail), ("Price", l.Price),
                    ("Quantity", l.Q), ("PriceID", l.Pid), ("Currency", cur), ("RefundDate", D(l.Refund)), ("Status", (int)l.S)))),
                    new XElement("Prices", (ev?.Prices ?? []).Select(p => El("PriceGroup", ("Name", p.Name), ("Id", p.Id)))));
                break;
            }
            case "favoriteevents":
                reply = new XElement("FavoriteEvents", new XElement("EventList", s.Favorites.Where(f => f.User == who.User.Id)
                    .Join(mine, f => f.Event, e => e.Id, (f, e) => El("FavoriteEvent", ("FavoriteID", f.Id), ("ClubID", e.Club), ("ClubName", s.ClubOf(e).Name),
                        ("Name", e.Name), ("EventID", e.Id), ("Schedule", D(e.When)), ("Notifications", (f.Daily ? 1 : 0) + (f.Realtime ? 1 : 0)), ("Registered", s.Sold(e))))));
                break;
            case "addfavorite":
            {
                var ev = mine.FirstOrDefault(e => e.Id == I("eventID"));
                var fav = s.Favorites.FirstOrDefault(f => f.User == who.User.Id && f.Event == ev?.Id);
                if (ev != null && fav == null)
                    s.Favorites.Add(fav = new Favorite { Id = ++s.LastFavorite, User = who.User.Id, Event = ev.Id });
                reply = El("AddFavoriteResponse", ("FavoriteID", fav?.Id ?? 0));
                break;
            }
            case "removefavorite":
            case "removefavorites":
            {
                var ids = Ids(name == "removefavorite" ? "favoriteID" : "favoriteIDs");
                var favs = ids.Select(Fav).Where(f => f != null).ToList();
                favs.ForEach(f => s.Favorites.Remove(f));
                reply = Success(favs.Count > 0 && favs.Count == ids.Count);
                break;
            }
            case "registerpushdevice":
            {
                var dev = Dev(I("did"), Q("oldid"));
                if (dev == null) s.Devices.Add(dev = new Device { Id = s.Devices.Select(d => d.Id).DefaultIfEmpty().Max() + 1 });
                dev.PushId = Q("newid");
                reply = El("NotificationResponse", ("DeviceID", dev.Id));
                break;
            }
            case "unregisterpushdevice":
            case "devicelanguage":
            case "devicedata":
            {
                reply = Success(Dev(I("did"), Q("deviceID")) != null);
                break;
            }
            case "eventpush":
            {
                var fav = Fav(I("favoriteID"));
                if (fav != null) (fav.Daily, fav.Realtime) = (Q("pushdaily") == "1", Q("pushRealtime") == "1");
                reply = Success(fav != null);
                break;
            }
            case "clubs":
                reply = new XElement("ClubList", new XElement("Clubs", s.Clubs.Where(c => c.Org == who.Org)
                    .Select(c => El("Club", ("ClubID", c.Id), ("ClubName", c.Name), ("ParentID", c.Parent), ("Currency", (int)c.Currency)))));
                break;
            case "events":
            {
                var range = I("dateRange");
                var text = Q("search").Trim();
                var events = mine.Where(e => e.Club == I("clubID") && (Q("accessControl") != "true" || e.Access)
                        && (range == 2 || (range == 0) == (e.When.Date >= DateTime.Today))
                        && (e.Name.Contains(text, StringComparison.OrdinalIgnoreCase) || e.Location.Contains(text, StringComparison.OrdinalIgnoreCase)))
                    .OrderBy(e => e.When);
                reply = new XElement("EventList", new XElement("Events", events.Select(e => El("Event", ("ID", e.Id), ("Name", e.Name), ("Location", e.Location),
                    ("Schedule", D(e.When)), ("Registered", s.Sold(e) > 0), ("RegisterCount", s.Sold(e)),
                    ("IsFavorite", s.Favorites.Any(f => f.User == who.User.Id && f.Event == e.Id)), ("IsAccessControlled", e.Access),
                    ("Active", e.Active), ("Published", e.Published)))));
                break;
            }
            case "eventdetail":
            {
                var e = mine.FirstOrDefault(x => x.Id == I("eventID"));
                if (e == null) return Results.Content("<Error>NotFound</Error>", "text/xml", null, 404);
                var fav = s.Favorites.FirstOrDefault(f => f.User == who.User.Id && f.Event == e.Id);
                var valid = s.LinesOf(e).Where(l => l.Valid).ToList();
                reply = El("EventDetail", ("ID", e.Id), ("FavoriteID", fav?.Id ?? 0), ("Name", e.Name), ("Location", e.Location), ("Schedule", D(e.When)),
                    ("Enddate", D(e.When.AddHours(3))), ("Deadline", D(e.When.AddDays(-1))), ("Description", e.Description), ("Currency", (int)s.ClubOf(e).Currency),
                    ("Active", e.Active), ("Published", e.Published), ("ParticipantCount", s.Sold(e)), ("MaxParticipants", e.Max),
                    ("TotalSum", valid.Sum(l => l.Price * l.Q)), ("PushDaily", fav?.Daily ?? false), ("PushRealtime", fav?.Realtime ?? false),
                    ("HasAccessControl", e.Access), ("CheckinCount", valid.Count(l => l.S == BarcodeStatus.CheckedIn)), ("CanCheckinCount", valid.Count));
                break;
            }
            case "latestorders":
            {
                var lines = mine.Where(e => e.Club == I("clubID")).SelectMany(s.LinesOf).OrderByDescending(l => l.Order.Date).ThenBy(l => l.Id).Take(20);
                reply = new XElement("OrderList", new XElement("Orders", lines.Select(l => El("Order", ("OrderID", l.Order.Id), ("OrderDetailID", l.Id),
                    ("EventID", l.Order.Event), ("EventName", s.EventOf(l).Name), ("PayDate", l.S == BarcodeStatus.NotPayed ? "" : D(l.Order.Date)),
                    ("Currency", (int)s.ClubOf(s.EventOf(l)).Currency), ("Sum", l.Price * l.Q), ("ParticipantName", l.Name), ("ParticipantEmail", l.Mail)))));
                break;
            }
            case "settlements":
                reply = new XElement("SettlementList", new XElement("Settlements", s.Settlements
                    .Where(x => x.Club == I("clubID") && s.Clubs.Any(c => c.Id == x.Club && c.Org == who.Org)).OrderByDescending(x => x.Date)
                    .Select(x => El("Settlement", ("Date", D(x.Date)), ("Reference", x.Reference), ("Gross", x.Gross), ("Net", x.Net), ("Account", x.Account)))));
                break;
            default:
                return Results.NotFound();
        }
        return Results.Content(reply.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
    }
});
app.Run();

// The user whose name and password (sent encrypted with the app's Crypto) match, else null.
static User SignIn(State s, string username, string encrypted)
{
    try
    {
        var password = new AppService.code.Crypto().DecryptString(encrypted.Replace(' ', '+'));
        return s.Users.FirstOrDefault(u => u.Username.Equals(username, StringComparison.OrdinalIgnoreCase) && u.Password == password);
    }
    catch (Exception) { return null; }
}

static string D(DateTime? d) => d?.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) ?? "";
static XElement El(string name, params (string Key, object Value)[] children) => new(name, children.Select(c => new XElement(c.Key, c.Value)));
static XElement Attrs(string name, params (string Key, object Value)[] attributes) => new(name, attributes.Select(a => new XAttribute(a.Key, a.Value ?? "")));
