// Stand-in for Mono.Android's Android.Graphics (Color) and Android.Graphics.Drawables (Drawable,
// ColorDrawable) bindings.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        readonly int _argb;
        public Color(int argb) { _argb = argb; }

        public byte A => (byte)(_argb >> 24);

        /// <summary>#RGB, #ARGB, #RRGGBB or #AARRGGBB, as Android's Color.parseColor and color resources take them.</summary>
        public static Color ParseColor(string colorString)
        {
            var s = colorString?.Trim() ?? throw new ArgumentNullException(nameof(colorString));
            // Color names such as red are rejected here, unlike Android's Color.parseColor, which
            // accepts a set of them; Android takes the three- and four-digit forms only in color
            // resources.
            if (!s.StartsWith("#")) throw new ArgumentException("Unknown color: " + s);
            s = s.Substring(1);
            if (s.Length is 3 or 4)
            {
                var sb = new System.Text.StringBuilder();
                foreach (var ch in s) sb.Append(ch).Append(ch);
                s = sb.ToString();
            }
            if (s.Length == 6) s = "FF" + s;
            if (s.Length != 8) throw new ArgumentException("Unknown color: " + colorString);
            return new Color(unchecked((int)uint.Parse(s, NumberStyles.HexNumber)));
        }

        public static Color DarkSlateGray => new Color(unchecked((int)0xFF2F4F4F));

        public bool Equals(Color other) => other._argb == _argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => _argb;

        /// <summary>#RRGGBB (with alpha first when not opaque).</summary>
        public override string ToString() => A == 255 ? $"#{_argb & 0xFFFFFF:X6}" : $"#{(uint)_argb:X8}";
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal string Name { get; set; }
        public override string ToString() => Name ?? GetType().Name;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; Name = color.ToString(); }
        public Color Color { get; set; }
    }
}
