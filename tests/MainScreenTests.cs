namespace AccessControl.Tests;

/// <summary>
/// The main screen and the event detail: the main screen and the club switch, all events, the
/// event detail, favourites, settlements, latest orders.
/// </summary>
public class MainScreenTests : IDisposable
{
    readonly StandIn _service = new();

    Phone SignedIn()
    {
        var phone = new Phone(_service);
        SignInTests.SignIn(phone);
        return phone;
    }

    [Fact]
    public void TheClubSwitchChangesClubAndCurrency()
    {
        using var phone = SignedIn();
        // The tab strip must list these three tabs in this order, with the first one selected
        // after sign-in.
        Assert.Contains("tab 0: \"My events\" (selected)\ntab 1: \"Statistics\"\ntab 2: \"Access control\"", phone.Screen);
        Assert.Contains("[clubname] TextView \"Oslo Jazzklubb\"", phone.Screen);
        // Opening settings and coming back must leave the club switch button on the main screen.
        Assert.Contains("[clubswitchbutton] ImageButton", phone.Do("menu menu_settings", "back"));
        Assert.Contains("row 1: \"Malmö Kammarkör\"", phone.Do("tap clubswitchbutton"));
        // Picking row 1 of the club list changes the club name at once.
        Assert.Contains("[clubname] TextView \"Malmö Kammarkör\"", phone.Do("pick list 1"));

        // The settlements are the new club's, in its currency.
        Assert.Matches("\"Avräkning 31\" .* \"190,00\\skr\"", phone.Do("tab 1", "tap btn_settlements"));
    }

    [Fact]
    public void AllEventsFilterByDateAndSearchText()
    {
        using var relay = new Relay(_service.Url);
        using var phone = new Phone(relay.Url);
        SignInTests.SignIn(phone);
        var upcoming = phone.Do("tap btn_allevents");
        // The default date filter shows four upcoming rows and leaves out the past concert. Date
        // index 1 brings that concert in.
        Assert.Contains("[eventListView] ListView (4 rows)", upcoming);
        Assert.DoesNotContain("Spring Concert", upcoming);
        Assert.Contains("row 0: \"Spring Concert\"", phone.Do("select eventSelectorDateSpinner 1"));
        // The text is kept when the date spinner changes. Index 2 then finds the jazz event, which
        // index 1 did not.
        Assert.Contains("[textNoHits] TextView \"No hits\"", phone.Do("type eventSelectorSearchField jazz", "enter eventSelectorSearchField"));

        var found = phone.Do("select eventSelectorDateSpinner 2");
        Assert.Contains("[eventListView] ListView (1 rows)\n  row 0: \"Jazz Night\"", found);
        Assert.DoesNotContain("textNoHits", found);
        Assert.Contains("[textHeader] TextView \"Jazz Night\"", phone.Do("pick eventListView 0"));

        // A search without hits after one that could not reach the service shows no hits again.
        relay.Online = false;
        // With the relay offline, the empty-state label reads as a network error rather than no
        // hits.
        Assert.Contains("[textNoHits] TextView \"No network connection\"", phone.Do("back", "enter eventSelectorSearchField"));
        relay.Online = true;
        var none = phone.Do("type eventSelectorSearchField zzz", "enter eventSelectorSearchField");
        // After the failed search, a search that reaches the service but finds nothing must show
        // the no-hits image and text again.
        Assert.Contains("[img] ImageView <nohits>\n[textNoHits] TextView \"No hits\"", none);
    }

    [Fact]
    public void TheEventDetailShowsCountsAndSavesPushOptions()
    {
        using var phone = SignedIn();
        var detail = phone.Do("tap btn_allevents", "pick eventListView 0");
        // Three participants, none checked in, so the not-checked-in count equals the participant
        // count.
        Assert.Contains("[textNrParticipants] TextView \"3\"", detail);
        Assert.Contains("[textFreeSeats] TextView \"117\"", detail);
        Assert.Contains("[textAccessCount] TextView \"0\"", detail);
        Assert.Contains("[textNoAccessCount] TextView \"3\"", detail);
        // Only the time is fixed. The date may be any day, but it must use the English slash
        // format.
        Assert.Matches("\\[textDate\\] TextView \"\\d\\d/\\d\\d/\\d{4} 19:00\"", detail);
        Assert.Contains("[textSum] TextView \"kr 900,50\"", detail);
        Assert.Contains("[textLocation] TextView \"Konserthuset, Oslo\"", detail);
        Assert.Contains("[switchDaily] Switch \"Daily summary\" on", detail);

        phone.Do("check switchDaily off", "check switchRealtime on");
        // The reload reads the switch states back from the service, which shows the changes were
        // saved.
        var reloaded = phone.Do("menu action_reload");
        Assert.Contains("[switchDaily] Switch \"Daily summary\" off", reloaded);
        Assert.Contains("[switchRealtime] Switch \"Real-time notifications\" on", reloaded);
        Assert.Contains("title: \"Jazz Night\"", phone.Do("tap btnShowAttendees"));
    }

    [Fact]
    public void TheEventDetailShowsEachKindOfEvent()
    {
        using var phone = SignedIn();
        phone.Do("tap btn_allevents");

        // No seat limit: the infinity sign. Subscribing shows the push switches.
        var open = phone.Do("pick eventListView 2");
        Assert.Contains("[textFreeSeats] TextView \"∞\"", open);
        Assert.DoesNotContain("[switchDaily]", open);
        // Subscribing adds a favourite, replaces the subscribe button with the push switches, and
        // starts real-time notifications off.
        var subscribed = phone.Do("tap btnMainSubscribe");
        Assert.Contains("toast: \"Added to favourites\"", subscribed);
        Assert.Contains("[switchRealtime] Switch \"Real-time notifications\" off", subscribed);
        Assert.DoesNotContain("[btnMainSubscribe]", subscribed);

        // Without access control there are no checked-in counts.
        var meeting = phone.Do("back", "pick eventListView 1");
        // The meeting has a seat limit, so its free seats are a number, and it has no access
        // control block.
        Assert.Contains("[textFreeSeats] TextView \"57\"", meeting);
        Assert.DoesNotContain("layoutAccessControl", meeting);

        // Its favourite removed meanwhile, a reload offers the subscribe button again.
        Assert.DoesNotContain("[btnMainSubscribe]", meeting);
        // The favourite is removed in the favourites screen. The detail behind it shows the old
        // state until the reload below.
        phone.Do("start FavoritesActivity", "menu action_edit", "pick listView 1", "menu action_delete", "back");
        var unsubscribed = phone.Do("menu action_reload");
        Assert.Contains("[btnMainSubscribe] Button", unsubscribed);
        Assert.DoesNotContain("[switchDaily]", unsubscribed);
    }

    [Fact]
    public void CheckedFavouritesAreDeleted()
    {
        using var phone = SignedIn();
        var list = phone.Do("tap btn_favorites");
        Assert.Contains("row 0: \"Jazz Night\"", list);
        Assert.Contains("row 1: \"Annual Meeting\"", list);
        Assert.Contains("[textHeader] TextView \"Annual Meeting\"", phone.Do("pick listView 1"));

        // Picking a row in edit mode toggles it, so picking row 1 twice leaves only row 0
        // selected.
        phone.Do("back", "menu action_edit", "pick listView 0", "pick listView 1", "pick listView 1");
        Assert.Contains("-- action mode: \"1 events selected\" --", phone.Screen);
        // After the delete, the list is opened fresh from the main screen, and only the other
        // favourite is left.
        var left = phone.Do("menu action_delete", "back", "tap btn_favorites");
        Assert.Contains("[listView] ListView (1 rows)\n  row 0: \"Annual Meeting\"", left);

        // Deleting the last favourite leaves the list empty with the no-hits label.
        Assert.Contains("[textNoHits] TextView \"No hits\"", phone.Do("menu action_edit", "pick listView 0", "menu action_delete"));
    }

    [Fact]
    public void SettlementsListDateReferenceAmountsAndAccount()
    {
        using var phone = SignedIn();
        var list = phone.Do("tab 1", "tap btn_settlements");
        // Each settlement row lists date, reference, gross and net amounts in the club's currency,
        // and the account number. The \s allows the thin or plain space used as a thousands
        // separator.
        Assert.Matches("row 0: \"\\d\\d/\\d\\d/\\d{4} 06:00\" \\| \"Settlement 2003\" \\| \"Gross\" \\| \"kr 4\\s550,00\" \\| "
            + "\"Net\" \\| \"kr 4\\s322,50\" \\| \"Account\" \\| \"1503.12.34567\"", list);
        Assert.Contains("[listView] ListView (3 rows)", list);
    }

    [Fact]
    public void ALatestOrderOpensItsTicketLine()
    {
        using var phone = SignedIn();
        var orders = phone.Do("tab 1", "tap btn_orders");
        Assert.Contains("row 3: \"Nina Holm\" | \"Festival Weekend\"", orders);
        // Row 3 belongs to the festival, and one seeded order is expected not to be listed at all.
        Assert.DoesNotContain("Sven Ek", orders);

        // Picking an order opens its ticket line on the participant screen.
        var line = phone.Do("pick listView 3");
        Assert.StartsWith("== Participant ==", line);
        Assert.Contains("\"Nina Holm\"", line);
        Assert.Contains("\"5007\"", line);
    }

    [Fact]
    public void RotateKeepsTheTab()
    {
        using var phone = SignedIn();
        // A rotation rebuilds the screen, and the selected tab must survive it.
        Assert.Contains("tab 2: \"Access control\" (selected)", phone.Do("tab 2", "rotate"));
    }

    public void Dispose() => _service.Dispose();
}
