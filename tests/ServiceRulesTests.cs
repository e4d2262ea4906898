using VelviRio.Shared;

namespace AccessControl.Tests;

/// <summary>
/// The rules of the service layer that the screens rest on.
/// </summary>
[Collection("service")]
public class ServiceRulesTests
{
    [Fact]
    public async Task MultiCheckinRecomputesTheOrderStatus()
    {
        await ServiceFixture.SignIn();
        var order = await ParticipantService.Instance.VerifyBarcode("VR1003", "");
        Assert.True(order.Details.Count > 1);
        Assert.Equal(BarcodeOrderStatus.NotCheckedIn, order.Status);

        Assert.True((await ParticipantService.Instance.ChangeMultiEntryStatus(order, true, "")).IsSuccess);
        Assert.Equal(BarcodeOrderStatus.AllCheckedIn, order.Status);
    }
}
