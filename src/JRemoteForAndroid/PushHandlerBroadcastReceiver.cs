using Android.App;
using Android.Content;
using PushSharp.Client;

namespace JRemoteForAndroid
{
	/// <summary>
	/// Receives the GCM intents (messages, registration callbacks and retries) for this package
	/// and hands them to PushHandlerService.
	/// </summary>
	[BroadcastReceiver(Permission = GCMConstants.PERMISSION_GCM_INTENTS)]
	[IntentFilter(new string[] { GCMConstants.INTENT_FROM_GCM_MESSAGE }, Categories = new string[] { "@PACKAGE_NAME@" })]
	[IntentFilter(new string[] { GCMConstants.INTENT_FROM_GCM_REGISTRATION_CALLBACK }, Categories = new string[] { "@PACKAGE_NAME@" })]
	[IntentFilter(new string[] { GCMConstants.INTENT_FROM_GCM_LIBRARY_RETRY }, Categories = new string[] { "@PACKAGE_NAME@" })]
	public class PushHandlerBroadcastReceiver : PushHandlerBroadcastReceiverBase<PushHandlerService>
	{
		/// <summary>
		/// The GCM sender ids (Google API project numbers) that may send to this app.
		/// </summary>
		public static string[] SENDER_IDS = new string[] { "123456789012" };
	}
}
