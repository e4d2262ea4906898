/*
 * Calls ParticipantService directly in the test process against the shared ServiceFixture. The
 * fixture's relay records the last request URL and reply body, so a test can check both the query
 * sent and the answer received. The "service" collection makes these tests share that fixture and
 * run one at a time with the other service-layer tests.
 */
using VelviRio.Shared;

namespace AccessControl.Tests;

/// <summary>
/// The public service calls that no screen makes.
/// </summary>
[Collection("service")]
public class DeviceCallsTests
{
    readonly ServiceFixture _fixture;

    public DeviceCallsTests(ServiceFixture fixture) => _fixture = fixture;

    [Fact]
    public async Task SetDeviceLanguageReachesTheRegisteredDevice()
    {
        // Registering a new registration id returns a device record whose DeviceID must be
        // positive, and later calls address the device by that id.
        var device = await ParticipantService.Instance.RegisterDeviceID("", "gcm-language", DevicePlatform.Android, true);
        Assert.True(device.DeviceID > 0);

        var context = new CountingContext();
        // SetDeviceLanguage returns nothing to await. It runs under a CountingContext, so the test
        // can wait for the async work it starts, and the context is reset in finally before
        // anything else runs on this thread.
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            ParticipantService.Instance.SetDeviceLanguage("gcm-language", device.DeviceID, AppLanguage.Norwegian);
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(null);
        }
        // Done completes only when the count of running operations drops back to zero. The timeout
        // keeps a lost completion from hanging the run.
        await context.Done.Task.WaitAsync(TimeSpan.FromSeconds(30));

        // The Norwegian language is sent as language=1 together with both device ids.
        Assert.Contains($"devicelanguage?deviceID=gcm-language&did={device.DeviceID}&language=1&", _fixture.Relay.LastRequest);
        Assert.Contains("<Success>true</Success>", _fixture.Relay.LastReply);
    }

    [Fact]
    public async Task UpdateDeviceDataSucceedsOnlyForAKnownDevice()
    {
        await ParticipantService.Instance.RegisterDeviceID("", "gcm-data", DevicePlatform.Android, true);

        Assert.True((await ParticipantService.Instance.UpdateDeviceData("gcm-data", 0, 1, true)).IsSuccess);
        Assert.Contains("devicedata?deviceid=gcm-data&platform=0&CoreLanguage=1&enablepush=True&", _fixture.Relay.LastRequest);
        // The same call with a registration id that was never registered must fail.
        Assert.False((await ParticipantService.Instance.UpdateDeviceData("gcm-unknown", 0, 1, true)).IsSuccess);
    }

    [Fact]
    public async Task RemoveFavoriteEventRemovesIt()
    {
        await ServiceFixture.SignIn();
        // Sign-in comes first so that the favourites are the seeded user's. Event 102 is expected
        // to be a favourite exactly once.
        var favorite = (await ParticipantService.Instance.GetFavoriteEvents("")).Events.Single(f => f.EventID == 102).FavoriteID;

        Assert.True((await ParticipantService.Instance.RemoveFavoriteEvent(favorite)).IsSuccess);

        var favorites = await ParticipantService.Instance.GetFavoriteEvents("");
        Assert.DoesNotContain(favorites.Events, f => f.FavoriteID == favorite);
    }

    /// <summary>Counts the async void methods started on it, as a UI thread does.</summary>
    sealed class CountingContext : SynchronizationContext
    {
        int _running;
        /// <summary>
        /// Completes the first time the running count drops to zero.
        /// </summary>
        public TaskCompletionSource Done { get; } = new();
        public override void OperationStarted() => Interlocked.Increment(ref _running);
        public override void OperationCompleted()
        {
            if (Interlocked.Decrement(ref _running) == 0) Done.TrySetResult();
        }
        /// <summary>
        /// Callbacks run on the thread pool, so continuations posted to this context do not need a
        /// message loop.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ => d(state));
    }
}
