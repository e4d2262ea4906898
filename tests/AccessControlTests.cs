namespace AccessControl.Tests;

/// <summary>
/// Access control at the door (event, search, participant, scanning, the multi-event and
/// price screens), on the seeded data.
/// </summary>
public class AccessControlTests : IDisposable
{
    readonly StandIn _service = new();

    /// <summary>Signs in as anna and selects Jazz Night (event 100) on the access tab.</summary>
    Phone AtTheDoor()
    {
        var phone = new Phone(_service);
        SignInTests.SignIn(phone);
        // Tab 2 is the access control tab, as the main screen tests assert. Row 0 of the event
        // list is the event named in the summary above.
        phone.Do("tab 2", "tap btn_event", "pick eventListView 0");
        return phone;
    }

    [Fact]
    public void SelectingAnEventShowsItWithSearchAndScan()
    {
        using var phone = new Phone(_service);
        SignInTests.SignIn(phone);
        // The selector opened from the access tab leaves out the event without access control, so
        // the meeting must not appear.
        var events = phone.Do("tab 2", "tap btn_event");
        Assert.StartsWith("== EventSelectorActivity ==", events);
        Assert.DoesNotContain("Annual Meeting", events);

        var tab = phone.Do("pick eventListView 0");
        Assert.Contains("[text_event] TextView \"Jazz Night\"", tab);
        Assert.Contains("[btn_search] Button", tab);
        Assert.Contains("[btn_scan] Button", tab);
    }

    [Fact]
    public void SearchFiltersSortsAndChecksARowInAndOut()
    {
        using var phone = AtTheDoor();
        // The search opens on all five participants of the event. Filter index 2 narrows the list
        // to two.
        Assert.Contains("subtitle: \"5 participants\"", phone.Do("tap btn_search"));
        Assert.Contains("subtitle: \"2 participants\"", phone.Do("select spinnerFilter 2"));
        // The filter goes back to index 0 first, so the two hits after entering the text come from
        // the text alone. Sort index 1 puts the matching surname row at row 0.
        phone.Do("select spinnerFilter 0", "select spinnerSort 1", "type editSearch nordmann");
        var found = phone.Do("enter editSearch");
        Assert.Contains("subtitle: \"2 participants\"", found);
        Assert.Contains("row 0: \"Nordmann, Kari\"", found);

        // Tapping the switch image on a row checks that line in at once: a toast, the success
        // sound, and a green circle on the row.
        var checkedIn = phone.Do("tap imgSwitch 0");
        Assert.Contains("toast: \"Kari Nordmann is checked in\"", checkedIn);
        Assert.Contains("sound: suksess", checkedIn);
        Assert.Matches("row 0: \"Nordmann, Kari\" .* \"Checked in .*<greencircle_bg>", checkedIn);

        // A fresh search reads the check-in from the service.
        var again = phone.Do("back", "tap btn_search");
        Assert.Matches("\"Nordmann, Kari\" .* \"Checked in", again);
        // The fresh search opens with the default sort, so sort 1 is chosen again. Without the
        // text filter, the same participant is expected at row 1, and that row's switch checks the
        // line out.
        var checkedOut = phone.Do("select spinnerSort 1", "tap imgSwitch 1");
        Assert.Contains("toast: \"Kari Nordmann is checked out\"", checkedOut);
        Assert.Matches("row 1: \"Nordmann, Kari\" .* \"Not checked in\" \\| <redcircle_bg>", checkedOut);
    }

    [Fact]
    public void TheParticipantViewShowsTheLineAndChecksItIn()
    {
        using var phone = AtTheDoor();
        // Opened with no stored ticket line, it offers no check-in.
        Assert.Contains("[btnOK] Button \"\" disabled", phone.Do("start Participant accesscontrol=true"));
        phone.Do("back", "tap btn_search");
        var ola = phone.Do("pick searchListView 1");
        Assert.Contains("title: \"Participant\" [up]", ola);
        // Label and value are drawn on consecutive lines, so the regex needs the value on the row
        // right after "Member".
        Assert.Matches("\"Member\"\n  row \\d+: \"No\"", ola);

        var kari = phone.Do("back", "pick searchListView 4");
        foreach (var text in new[] { "Kari Nordmann", "Not checked in", "5001", "kr 350,00", "Vegetarian" })
            Assert.Contains($": \"{text}\"", kari);
        Assert.Matches("\"Member\"\n  row \\d+: \"Yes\"", kari);

        // btnOK toggles the line. After a check-in its label becomes "Check out", and the sound
        // differs from the one the search list plays.
        var checkedIn = phone.Do("tap btnOK");
        Assert.Contains("[btnOK] Button \"Check out\"", checkedIn);
        Assert.Contains("toast: \"Kari Nordmann is checked in\"", checkedIn);
        Assert.Contains("sound: checkedIn", checkedIn);
        // Going up must show the new state at row 4 of the same search list, without a new search.
        Assert.Matches("row 4: \"Nordmann, Kari\" .* \"Checked in .*<greencircle_bg>", phone.Do("up"));

        // Opening row 4 again and tapping btnOK a second time checks the line out, and the button
        // offers check-in again.
        Assert.Contains("[btnOK] Button \"Check in\"", phone.Do("pick searchListView 4", "tap btnOK"));
        Assert.Matches("row 4: \"Nordmann, Kari\" .* \"Not checked in\" \\| <redcircle_bg>", phone.Do("up"));
    }

    [Fact]
    public void AnEventWithoutAccessControlListsItsAttendees()
    {
        using var phone = new Phone(_service);
        SignInTests.SignIn(phone);
        // Row 1 of all events is the meeting without access control. Its attendee list shows
        // member status and e-mail but no check-in circles.
        phone.Do("tap btn_allevents", "pick eventListView 1");
        var attendees = phone.Do("tap btnShowAttendees");
        Assert.Contains("title: \"Annual Meeting\"", attendees);
        Assert.Contains("[searchListView] ListView (3 rows)", attendees);
        Assert.Contains("\"Solberg, Ingrid\" | \"Member\" | ", attendees);
        Assert.Contains("| \"ingrid@example.no\"", attendees);
        Assert.DoesNotContain("circle_bg", attendees);
    }

    [Fact]
    public void AutomaticScanAsksForTheCameraAndChecksIn()
    {
        using var phone = AtTheDoor();
        // With checkin_switch on, a scan checks in right away instead of opening the line or
        // order.
        phone.Do("tap btn_scan", "check checkin_switch on");
        Assert.Contains("-- permission prompt: android.permission.CAMERA", phone.Do("tap scan_button"));
        // Denying the camera permission leaves the scanner closed, so scan_button has to be tapped
        // again and the permission allowed.
        Assert.DoesNotContain("-- scanner:", phone.Do("deny"));
        phone.Do("tap scan_button");
        Assert.Contains("-- scanner:", phone.Do("allow"));

        // An order barcode with automatic check-in checks in all its lines. The toast counts them
        // on a green background, the end tone plays, and the scanner reopens for the next code.
        var scanned = phone.Do("scan VR1001");
        Assert.Contains("toast: \"2 checked in\" background #2E7D32", scanned);
        Assert.Contains("sound: endtone", scanned);
        Assert.Contains("-- scanner:", scanned);
        var unknown = phone.Do("scan VR9999");
        Assert.Contains("toast: \"Unknown barcode\" background #C62828", unknown);
        Assert.Contains("-- scanner:", unknown);
        // The same kind of code given with the QR_CODE format gives no toast at all.
        Assert.DoesNotContain("toast:", phone.Do("scan VR1000 QR_CODE"));
        // The first back closes only the scanner. The second leaves the scan screen for the main
        // screen.
        Assert.DoesNotContain("-- scanner:", phone.Do("back"));
        Assert.StartsWith("== MainActivitySwipe ==", phone.Do("back"));
    }

    [Fact]
    public void ScanWithoutAutomaticCheckinOpensTheLineOrTheOrder()
    {
        using var phone = AtTheDoor();
        // The automatic check-in switch is left off here, so a scan opens what the barcode belongs
        // to.
        phone.Do("tap btn_scan", "tap scan_button", "allow");
        var one = phone.Do("scan VR1000");
        Assert.StartsWith("== Participant ==", one);
        Assert.Contains("\"Kari Nordmann\"", one);
        // Up from the participant screen returns to the camera screen, not the event.
        Assert.StartsWith("== CameraActivity ==", phone.Do("up"));

        var order = phone.Do("tap scan_button", "scan VR1001");
        // A barcode of a multi-line order opens the order screen. Before any check-in it offers
        // only "Check in all".
        Assert.StartsWith("== ParticipantsActivity ==", order);
        Assert.Contains("[btnOK] Button \"Check in all\"", order);
        Assert.DoesNotContain("[btnOk2]", order);

        // The refunded line keeps the order partly checked in, so both buttons show.
        var checkedIn = phone.Do("tap btnOK");
        Assert.Contains("toast: \"The order is checked in\"", checkedIn);
        Assert.Contains("[btnOk2] Button \"Check out all\"", checkedIn);
        // Scanning the same order again reads every line's state back from the service.
        var reread = phone.Do("back", "tap scan_button", "scan VR1001");
        Assert.Matches("\"Ola Nordmann\" .* \"Checked in", reread);
        Assert.Matches("\"Per Olsen\" .* \"Checked in", reread);

        // "Check out all" clears every check-in, so btnOk2 goes away and a rescan shows no line
        // checked in.
        var checkedOut = phone.Do("tap btnOk2");
        Assert.Contains("toast: \"The order is checked out\"", checkedOut);
        Assert.DoesNotContain("[btnOk2]", checkedOut);
        Assert.DoesNotContain("\"Checked in", phone.Do("back", "tap scan_button", "scan VR1001"));
    }

    [Fact]
    public void TheMultiEventScreensKeepTheSelection()
    {
        using var phone = AtTheDoor();
        // Picking a row in the multi-event selector toggles that event in a kept selection. After
        // rows 1 and 0 the search counts 8 participants, and after row 0 again it counts 3.
        phone.Do("start MultiEventSelectorActivity", "pick listview 1");
        phone.Do("start MultiEventSelectorActivity", "pick listview 0");
        Assert.Contains("subtitle: \"8 participants\"", phone.Do("tap btn_search"));
        phone.Do("back", "start MultiEventSelectorActivity", "pick listview 0");
        Assert.Contains("subtitle: \"3 participants\"", phone.Do("tap btn_search"));
        phone.Do("back");

        var selection = phone.Do("start MultiEventActivity");
        // After the toggles, the selection screen lists only the one event still selected.
        Assert.Contains("[listViewEvents] ListView (1 rows)", selection);
        Assert.Contains("row 0: \"Festival Weekend\"", selection);
        // Row 0 is added back. In edit mode, the first listed event is then marked, and deleting
        // it leaves the other.
        phone.Do("start MultiEventSelectorActivity", "pick listview 0", "menu action_edit", "pick listViewEvents 0");
        var left = phone.Do("menu menu_delete");
        Assert.Contains("[listViewEvents] ListView (1 rows)", left);
        Assert.Contains("row 0: \"Jazz Night\"", left);
        Assert.StartsWith("== EventSelectorActivity ==", phone.Do("tap buttonShowEvents"));
    }

    [Fact]
    public void APriceRowReturnsItsId()
    {
        using var phone = new Phone(_service);
        // The prices come as a JSON extra when the screen is started, so no sign-in is needed.
        var prices = phone.Do("start PriceSelectActivity prices=[{\"Id\":1,\"Name\":\"Adult\"},{\"Id\":2,\"Name\":\"Student\"}]");
        Assert.Contains("row 1: \"Student\"", prices);
        // The result carries the picked row's Id (2), not its index (1).
        Assert.Contains("result: PriceSelectActivity Ok result=2", phone.Do("pick list 1"));
    }

    public void Dispose() => _service.Dispose();
}
