// Stand-in for Mono.Android's Java.Lang bindings (Java.Lang.Object, String, ICharSequence, Class,
// Runtime) and Android.Runtime (JniHandleOwnership, IJavaObject, CharSequence, ResourceDesignerAttribute).
using System;
using System.Linq;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    public interface IJavaObject : IDisposable
    {
    }

    /// <summary>Names the app's Resource class (the Resource.designer.cs of a Xamarin app).</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class CharSequence
    {
        public static Java.Lang.ICharSequence[] ArrayFromStringArray(string[] val)
            => val?.Select(s => (Java.Lang.ICharSequence)new Java.Lang.String(s)).ToArray();
    }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        public Object() { }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        /// <summary>
        /// Does nothing here, while Mono.Android's Java.Lang.Object releases its Java peer handle
        /// when disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        /// <summary>Wraps a .NET value the way Java boxes a primitive (Integer, Boolean, ...).</summary>
        internal static Object Wrap(object value) => value switch
        {
            null => null,
            Object o => o,
            string s => new String(s),
            _ => new Boxed(value),
        };
    }

    /// <summary>A boxed primitive (java.lang.Integer, Boolean, Long, ...).</summary>
    internal sealed class Boxed : Object
    {
        internal Boxed(object value) { Value = value; }
        internal object Value { get; }
        public override string ToString() => Value is bool b ? (b ? "true" : "false")
            : Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Boxed o && Equals(o.Value, Value);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }

    public interface ICharSequence : Android.Runtime.IJavaObject
    {
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string _value;
        public String(string value) { _value = value ?? ""; }
        public override string ToString() => _value;
        public override bool Equals(object obj) => obj is String s && s._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }

    public sealed class Class : Object
    {
        Class(Type type) { Type = type; }
        internal Type Type { get; }
        public static Class FromType(Type type) => new Class(type);
    }

    public sealed class Runtime : Object
    {
        static readonly Runtime s_runtime = new Runtime();
        public static Runtime GetRuntime() => s_runtime;
        public long TotalMemory() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public long FreeMemory() => Math.Max(0, GC.GetGCMemoryInfo().HeapSizeBytes - GC.GetTotalMemory(false));
        /// <summary>
        /// A fixed 256 MiB here, while Java's maxMemory reports the runtime's actual heap limit.
        /// </summary>
        public long MaxMemory() => 256L * 1024 * 1024;
    }
}
