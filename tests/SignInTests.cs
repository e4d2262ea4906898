/*
 * Signs in through a Phone driven by text commands against a service process that StandIn starts,
 * and checks the screen text each step returns. Each test builds its own StandIn in the field
 * initializer and stops it in Dispose. Handing Phone.Data to a new Phone replays the stored state,
 * so a restart can be checked.
 */
namespace AccessControl.Tests;

/// <summary>
/// The start, the sign-in with one and with several organisations, the register link.
/// </summary>
public class SignInTests : IDisposable
{
    /// <summary>
    /// The constructor returns only once the service's loopback port accepts a connection, and
    /// throws after 30 seconds otherwise.
    /// </summary>
    readonly StandIn _service = new();

    /// <summary>
    /// The password is the username followed by "123". The result is the screen text after the
    /// final tap.
    /// </summary>
    public static string SignIn(Phone phone, string user = "anna") =>
        phone.Do($"type usernameview {user}", $"type passwordview {user}123", "tap loginButton");

    [Fact]
    public void TheLauncherGoesToLoginThenStraightToTheMainScreen()
    {
        string data;
        using (var phone = new Phone(_service))
        {
            Assert.StartsWith("== LoginActivity ==", phone.Screen);
            Assert.Contains("[clubname] TextView \"Oslo Jazzklubb\"", SignIn(phone));
            // This is read inside the using block, before the phone is disposed, so the second
            // Phone can start from it.
            data = phone.Data;
        }

        // The stored login, club and organisation survive the restart.
        using var again = new Phone(_service, data);
        Assert.StartsWith("== MainActivitySwipe ==", again.Screen);
        Assert.Contains("[clubname] TextView \"Oslo Jazzklubb\"", again.Screen);
    }

    [Fact]
    public void LoginWithOneOrganisationTellsEachFailure()
    {
        using var phone = new Phone(_service);
        Assert.Contains("Please fill in both username and password.", phone.Do("type usernameview anna", "tap loginButton"));
        phone.Do("tap positive");

        var wrong = phone.Do("type passwordview wrong", "tap loginButton");
        Assert.Contains("-- dialog: \"Login failed\" --", wrong);
        Assert.DoesNotContain("Please fill in", wrong);
        phone.Do("tap positive");

        Assert.StartsWith("== MainActivitySwipe ==", phone.Do("type passwordview anna123", "tap loginButton"));

        // FreePort releases its port at once, so nothing listens at this address and the sign-in
        // reaches the no-connection path.
        using var offline = new Phone($"http://127.0.0.1:{StandIn.FreePort()}/appservice/");
        Assert.Contains("-- dialog: \"No connection\" --", SignIn(offline));
    }

    [Fact]
    public void LoginWithSeveralOrganisationsAsksForOne()
    {
        using var phone = new Phone(_service);
        // Per the assertions, "bob" belongs to two organisations, so sign-in shows a choice dialog
        // instead of the main screen.
        var dialog = SignIn(phone, "bob");
        Assert.Contains("row 0: \"Velvi Events\"", dialog);
        Assert.Contains("row 1: \"Fjord Sports\"", dialog);
        Assert.Contains("[clubname] TextView \"Bergen Løpeklubb\"", phone.Do("pick dialog 1"));

        // Signing in again to another organisation drops the stored club of the one before.
        phone.Do("start LoginActivity");
        Assert.Contains("[clubname] TextView \"Oslo Jazzklubb\"", SignIn(phone));

        string data;
        using (var domains = new Phone(_service))
        {
            // This opens the organisation list directly with bob's credentials and picks row 0.
            domains.Do("start DomainActivity username=bob password=bob123");
            domains.Do("pick list 0");
            data = domains.Data;
        }
        using var signedIn = new Phone(_service, data);
        Assert.Contains("[clubname] TextView \"Oslo Jazzklubb\"", signedIn.Screen);
    }

    [Fact]
    public void TheRegisterLinkOpensTheBrowser()
    {
        using var phone = new Phone(_service);
        Assert.Contains("browser: https://appservice.example/register", phone.Do("tap topright_button"));
    }

    public void Dispose() => _service.Dispose();
}
