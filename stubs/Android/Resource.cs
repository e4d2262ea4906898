// Stand-in for Mono.Android's Android.Resource (android.R) and Android.Manifest constants.
using System.Collections.Generic;

namespace Android
{
    public sealed partial class Resource
    {
        public sealed class Id
        {
            public const int Home = 0x0102002c;
            public const int Content = 0x01020002;
            public const int List = 0x0102000a;
            public const int Text1 = 0x01020014;
            public const int Message = 0x0102000b;
        }

        public sealed class Layout
        {
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
            public const int SelectDialogSingleChoice = 0x01090012;
        }

        public sealed class String
        {
            public const int Ok = 0x0104000a;
            public const int Cancel = 0x01040000;
        }

        public sealed class Drawable
        {
            public const int ButtonDefault = 0x01080004;
        }

        static readonly Dictionary<string, string> s_xmlNames = new Dictionary<string, string>
        {
            ["ButtonDefault"] = "btn_default",
            ["SelectDialogSingleChoice"] = "select_dialog_singlechoice",
        };

        /// <summary>The android.R name of a field (SimpleSpinnerItem -> simple_spinner_item, Text1 -> text1).</summary>
        internal static string XmlName(string csName)
        {
            if (s_xmlNames.TryGetValue(csName, out var n)) return n;
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < csName.Length; i++)
            {
                var c = csName[i];
                if (char.IsUpper(c) && i > 0) sb.Append('_');
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString().Replace("drop_down", "dropdown");
        }
    }

    public sealed partial class Manifest
    {
        public sealed class Permission
        {
            public const string Camera = "android.permission.CAMERA";
        }
    }
}
