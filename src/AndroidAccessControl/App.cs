using Android.App;
using Android.Runtime;
using AndroidAccessControl.CODE;

namespace AndroidAccessControl
{
    [Application(Debuggable = false, Icon = "@drawable/icon", Theme = "@style/MyTheme",Logo= "@drawable/action_icon")]

    class App : Application
    {
        /// <summary>
        /// Xamarin.Android requires this constructor to wrap the Java-created application object.
        /// </summary>
        public App(System.IntPtr ptr, JniHandleOwnership ownership) : base(ptr, ownership) { }
        public override void OnCreate()
        {
            // Runs before base.OnCreate, so culture and the resources' language are applied
            // before the first activity resolves its label.
            ApplicationManager.Instance.SetCulture();
            ApplicationManager.SetupLanguage(this);
            base.OnCreate();
        }
    }
}
