using VelviRio.Shared;

namespace AccessControl.Tests;

/// <summary>
/// One service stand-in behind a relay for the tests that call the service layer in this process;
/// PathManager reads its base path once, so they all share it and run one at a time.
/// </summary>
public sealed class ServiceFixture : IDisposable
{
    public StandIn Service { get; } = new();
    public Relay Relay { get; }

    public ServiceFixture()
    {
        Relay = new Relay(Service.Url);
        Environment.SetEnvironmentVariable("APPSERVICE_URL", Relay.Url);
    }

    public static async Task<User> SignIn(string user = "anna", int affID = 1)
    {
        var result = await ParticipantService.Instance.AuthenticateUser(user, user + "123", affID);
        Assert.True(result.IsSuccess);
        return result;
    }

    public void Dispose()
    {
        Relay.Dispose();
        Service.Dispose();
    }
}

[CollectionDefinition("service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture>
{
}
