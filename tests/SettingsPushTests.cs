using System.Xml.Linq;

namespace AccessControl.Tests;

/// <summary>
/// The settings screen (language, push, sign out) and the notifications of push messages.
/// </summary>
public class SettingsPushTests : IDisposable
{
    readonly StandIn _service = new();

    /// <summary>A value of the app's default shared preferences, as the phone's storage holds it.</summary>
    static string Stored(Phone phone, string key)
    {
        // The app keeps its default preferences in exactly one file ending in _preferences.xml.
        // Single throws if there is none or more than one.
        var file = Directory.GetFiles(Path.Combine(phone.Data, "shared_prefs"), "*_preferences.xml").Single();
        var e = XDocument.Load(file).Root.Elements().FirstOrDefault(x => (string)x.Attribute("name") == key);
        // In the Android preference file format, typed values sit in a value attribute and strings
        // in the element text. A missing key gives null.
        return e == null ? null : (string)e.Attribute("value") ?? e.Value;
    }

    [Fact]
    public void SettingsSwitchTheLanguageAndSignOut()
    {
        string data;
        // The first phone is disposed at the end of this block, so its process has quit before the
        // second phone starts on the same data directory.
        using (var phone = new Phone(_service))
        {
            SignInTests.SignIn(phone);
            var settings = phone.Do("menu menu_settings");
            Assert.Contains("[pref_language] ListPreference \"Language\" summary \"English\" value \"en\"", settings);
            Assert.Contains("[pref_push] SwitchPreference \"Push notifications\"", settings);
            Assert.Contains("[pref_signout] Preference \"Sign out\"", settings);

            // Index 1 switches to Norwegian at once, and the settings screen redraws in the new
            // language.
            var norwegian = phone.Do("select pref_language 1");
            Assert.StartsWith("== SettingsActivity ==\ntitle: \"Adgangskontroll\"", norwegian);
            Assert.Contains("[pref_language] ListPreference \"Språk\" summary \"Norsk\" value \"no\"", norwegian);
            Assert.Contains("tab 0: \"Mine arrangementer\"", phone.Do("back"));
            // The date format follows the language: dots in Norwegian, slashes in English.
            Assert.Matches("row 0: \"Jazz Night\" \\| \"\\d\\d\\.\\d\\d\\.\\d{4} 19:00\"", phone.Do("tap btn_allevents"));

            data = phone.Data;
        }

        // The language stays, and the first screen's label follows it.
        using var again = new Phone(_service, data);
        Assert.StartsWith("== MainActivitySwipe ==\ntitle: \"Adgangskontroll\"", again.Screen);

        // Index 0 switches back to English.
        Assert.Contains("[pref_signout] Preference \"Sign out\"", again.Do("menu menu_settings", "select pref_language 0"));
        Assert.Contains("tab 0: \"My events\"", again.Do("back"));
        Assert.Matches("row 0: \"Jazz Night\" \\| \"\\d\\d/\\d\\d/\\d{4} 19:00\"", again.Do("tap btn_allevents"));

        // Signing out returns to the login screen with the password field empty.
        var signedOut = again.Do("back", "menu menu_settings", "tap pref_signout");
        Assert.StartsWith("== LoginActivity ==", signedOut);
        Assert.Contains("[passwordview] EditText \"\"", signedOut);
    }

    [Fact]
    public void PushOnRegistersTheDeviceWithTheServiceAndOffUnregistersIt()
    {
        using var relay = new Relay(_service.Url);
        using var phone = new Phone(relay.Url);
        // The login screen registered this new device.
        var first = Stored(phone, "deviceid");
        var did = Stored(phone, "did");
        Assert.StartsWith("gcm-", first);
        Assert.NotEqual("0", did);

        SignInTests.SignIn(phone);
        phone.Do("menu menu_settings", "check pref_push on");
        // Turning push on registers again and must get the same device record back.
        Assert.Contains($"<DeviceID>{did}</DeviceID>", relay.LastReply);
        phone.Do("check pref_push off");
        Assert.Contains("<Success>true</Success>", relay.LastReply);

        // A new registration id goes to the same device record.
        phone.Do("check pref_push on");
        Assert.Contains($"<DeviceID>{did}</DeviceID>", relay.LastReply);
        // Each time push is turned on, a new registration id is stored.
        var second = Stored(phone, "deviceid");
        Assert.NotEqual(first, second);

        // A failed registration still stores the new id and keeps the device's DID.
        relay.Reply = "<Error>down</Error>";
        // With the relay answering an error body, the new id is still stored, while the stored DID
        // stays the same.
        phone.Do("check pref_push off", "check pref_push on");
        Assert.NotEqual(second, Stored(phone, "deviceid"));
        Assert.Equal(did, Stored(phone, "did"));
    }

    [Fact]
    public void APushMessagePostsANotificationThatOpensItsEventOrTheFavourites()
    {
        using var phone = new Phone(_service);
        SignInTests.SignIn(phone);
        // A single-event message with mode 1 posts a check-out notification titled with the
        // event's name.
        var one = phone.Do("push Count=5 Mode=1 Events=\"Spring Concert**103**3\"");
        Assert.Contains("notification 1 posted: \"New check-outs\" | \"Spring Concert\"", one);
        Assert.Contains("[textHeader] TextView \"Spring Concert\"", phone.Do("notification 1"));
        // Opening the notification goes to the event detail, with the favourites screen and the
        // main screen behind it.
        Assert.StartsWith("== FavoritesActivity ==", phone.Do("back"));
        Assert.StartsWith("== MainActivitySwipe ==", phone.Do("back"));

        var several = phone.Do("push Count=7 Mode=0 Events=\"Jazz Night**100**4,Spring Concert**103**3\"");
        // With two events, the notification summarises the event count and total, and shows one
        // line per event with its own count in brackets.
        Assert.Contains("notification 0 posted: \"New check-ins\" | \"2 events, 7 in all\" | info \"7\" | \"(4) Jazz Night\" | \"(3) Spring Concert\"", several);
        Assert.StartsWith("== FavoritesActivity ==", phone.Do("notification 0"));
        Assert.StartsWith("== MainActivitySwipe ==", phone.Do("back"));

        // A message without events posts nothing.
        Assert.DoesNotContain("posted", phone.Do("push Count=3 Mode=2"));
        Assert.Contains("notification 2 posted: \"Late arrivals\" | \"Jazz Night\"", phone.Do("push Count=2 Mode=2 Events=\"Jazz Night**100**2\""));
    }

    public void Dispose() => _service.Dispose();
}
