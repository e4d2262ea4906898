// Stand-in for the app's web service (PathManager's base path): the in-memory state, seeded from seed.json.
// Seed users (username / password, organisations by affid):
//   anna / anna123   Velvi Events (1): clubs Oslo Jazzklubb (10, NOK) and Malmö Kammarkör (11, SEK)
//   bob  / bob123    Velvi Events (1) and Fjord Sports (2): club Bergen Løpeklubb (20, NOK)
// Barcodes VR1000..VR1011 are orders 1000..1011; dates are "DAYS HH:mm" from today at start.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using VelviRio.Shared;

record Org(int Id, string Name, string Url);
record User(int Id, string Username, string Password, string FullName, int[] Orgs);
record Club(int Id, int Org, string Name, int Parent, Currency Currency);
record Price(int Id, string Name);
record Field(string Key, string Val, int Type);
record Settlement(int Club, DateTime Date, string Reference, decimal Gross, decimal Net, string Account);
record Session(User User, int Org);

class Ev
{
    public int Id, Club, Max; public string Name, Location, Description = "";
    public DateTime When; public bool Access, Active = true, Published = true;
    public List<Price> Prices = [];
}

class Order { public int Id, Event; public string Barcode; public DateTime Date; public List<Line> Lines = []; }

class Line
{
    public int Id, Pid, Q = 1; public string Name, Mail; public decimal Price;
    public BarcodeStatus S; public DateTime? Checkin, Refund, Deleted; public List<Field> Details = [];
    [JsonIgnore] public Order Order;
    public bool Valid => S is BarcodeStatus.OK or BarcodeStatus.CheckedIn;
}

class Favorite { public int Id, User, Event; public bool Daily, Realtime; }

class Device { public int Id; public string PushId; }

class State
{
    public List<Org> Orgs = []; public List<User> Users = []; public List<Club> Clubs = []; public List<Ev> Events = [];
    public List<Order> Orders = []; public List<Settlement> Settlements = []; public List<Favorite> Favorites = [];
    public List<Device> Devices = []; public Dictionary<string, Session> Tokens = []; public int LastFavorite;

    public static State Load(string path)
    {
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true, Converters = { new JsonStringEnumConverter(), new DayConverter() } };
        var state = JsonSerializer.Deserialize<State>(File.ReadAllText(path), options);
        foreach (var o in state.Orders) foreach (var l in o.Lines) l.Order = o;
        state.LastFavorite = state.Favorites.Max(f => f.Id);
        return state;
    }

    public Club ClubOf(Ev e) => Clubs.First(c => c.Id == e.Club);
    public int OrgOf(Ev e) => ClubOf(e).Org;
    public Ev EventOf(Line l) => Events.First(e => e.Id == l.Order.Event);
    public IEnumerable<Line> LinesOf(Ev e) => Orders.Where(o => o.Event == e.Id).SelectMany(o => o.Lines);
    public int Sold(Ev e) => LinesOf(e).Where(l => l.Valid).Sum(l => l.Q);
}

/// <summary>Reads "DAYS HH:mm" as that many days from the day the stand-in started, at that time.</summary>
class DayConverter : JsonConverter<DateTime>
{
    static readonly DateTime Start = DateTime.Today;
    public override DateTime Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
    {
        var parts = reader.GetString().Split(' ');
        return Start.AddDays(int.Parse(parts[0], CultureInfo.InvariantCulture)).Add(parts.Length > 1 ? TimeSpan.Parse(parts[1], CultureInfo.InvariantCulture) : TimeSpan.Zero);
    }
    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) => throw new NotSupportedException();
}
