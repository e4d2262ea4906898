using System.Net;
using System.Net.Sockets;
using AppService;
using VelviRio.Shared;

namespace AccessControl.Tests;

/// <summary>
/// The rules of the service layer that the screens rest on.
/// </summary>
[Collection("service")]
public class ServiceRulesTests
{
    readonly ServiceFixture _fixture;

    public ServiceRulesTests(ServiceFixture fixture) => _fixture = fixture;

    [Fact]
    public async Task EachTransportFailureHasItsErrorMode()
    {
        var closed = $"http://127.0.0.1:{StandIn.FreePort()}/";
        Assert.Equal(ErrorMode.CouldNotConnect, (await new WsConnect("User").MakeAsyncRequest(closed)).Error.ErrorMode);

        // Without a token the stand-in refuses the call.
        Assert.Equal(ErrorMode.ReceiveFailure, (await new WsConnect("ClubList").MakeAsyncRequest(_fixture.Service.Url + "clubs")).Error.ErrorMode);

        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        var timeout = WsConnect.Timeout;
        WsConnect.Timeout = TimeSpan.FromMilliseconds(300);
        try
        {
            var url = $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/";
            Assert.Equal(ErrorMode.Timeout, (await new WsConnect("User").MakeAsyncRequest(url)).Error.ErrorMode);
        }
        finally
        {
            WsConnect.Timeout = timeout;
            silent.Stop();
        }

        try
        {
            _fixture.Relay.Reply = "no xml here";
            Assert.Equal(ErrorMode.ParserFailure, (await new WsConnect("User").MakeAsyncRequest(_fixture.Relay.Url + "x")).Error.ErrorMode);
            _fixture.Relay.Reply = "<Error>InvalidToken</Error>";
            var wrongRoot = await new WsConnect("User").MakeAsyncRequest(_fixture.Relay.Url + "x");
            Assert.False(wrongRoot.IsSuccess);
            Assert.Equal(ErrorMode.NoResults, wrongRoot.Error.ErrorMode);
        }
        finally
        {
            _fixture.Relay.Reply = null;
        }
    }

    [Fact]
    public async Task SearchesTellNoHitsFromAReplyTheyCannotRead()
    {
        await ServiceFixture.SignIn();
        var none = await ParticipantService.Instance.SearchBarcodeOrders("nobody-by-this-name", SearchMode.ParticipantName, "100");
        Assert.Equal(ErrorMode.NoResults, none.Error.ErrorMode);

        try
        {
            _fixture.Relay.Reply = "<barcoderesults/>";
            Assert.Equal(ErrorMode.ParserFailure, (await ParticipantService.Instance.SearchBarcodeOrders("", SearchMode.ParticipantName, "100")).Error.ErrorMode);
            Assert.Equal(ErrorMode.NoResults, (await ParticipantService.Instance.SearchAttendees("", 102)).Error.ErrorMode);
        }
        finally
        {
            _fixture.Relay.Reply = null;
        }
    }

    [Fact]
    public async Task MultiCheckinRecomputesTheOrderStatus()
    {
        await ServiceFixture.SignIn();
        var order = await ParticipantService.Instance.VerifyBarcode("VR1003", "");
        Assert.True(order.Details.Count > 1);
        Assert.Equal(BarcodeOrderStatus.NotCheckedIn, order.Status);

        Assert.True((await ParticipantService.Instance.ChangeMultiEntryStatus(order, true, "")).IsSuccess);
        Assert.Equal(BarcodeOrderStatus.AllCheckedIn, order.Status);

        Assert.True((await ParticipantService.Instance.ChangeMultiEntryStatus(order, false, "")).IsSuccess);
        Assert.Equal(BarcodeOrderStatus.NotCheckedIn, order.Status);
    }

    [Fact]
    public async Task YesNoFieldsShowTheGivenTexts()
    {
        await ServiceFixture.SignIn();
        var details = await ParticipantService.Instance.GetAttendeeDetails(5001, "Yes", "No");

        Assert.True(details.IsSuccess);
        Assert.Equal("Yes", details.Details.Single(d => d.Type == 4).Value);
    }

    [Fact]
    public void QueriesCarryTheTokenAndACacheBuster()
    {
        PathManager.SetToken(null);
        Assert.Equal(_fixture.Relay.Url + "clubs", PathManager.PrepareQuery("clubs"));

        PathManager.SetToken("abc");
        Assert.Matches($"^{_fixture.Relay.Url}clubs\\?Token=abc&disablecache=-?\\d+$", PathManager.PrepareQuery("clubs"));
        Assert.Matches("^.*events\\?clubID=10&Token=abc&disablecache=-?\\d+$", PathManager.PrepareQuery("events?clubID=10"));
    }
}
