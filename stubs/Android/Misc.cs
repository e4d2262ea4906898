// Stand-in for Mono.Android's Android.Views.InputMethods (InputMethodManager), Android.Text.Method
// and Android.Provider bindings: namespaces the app's usings name.
namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object { }
}

namespace Android.Text.Method
{
    public class PasswordTransformationMethod : Java.Lang.Object { }
}

namespace Android.Provider
{
    public sealed class Settings : Java.Lang.Object
    {
    }
}
