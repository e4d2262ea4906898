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
        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public Color(byte r, byte g, byte b, byte a) { _argb = (a << 24) | (r << 16) | (g << 8) | b; }
        public Color(int r, int g, int b) : this((byte)r, (byte)g, (byte)b) { }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;
        public int ToArgb() => _argb;

        public static implicit operator int(Color c) => c._argb;

        /// <summary>#RGB, #ARGB, #RRGGBB or #AARRGGBB, as Android's Color.parseColor and color resources take them.</summary>
        public static Color ParseColor(string colorString)
        {
            var s = colorString?.Trim() ?? throw new ArgumentNullException(nameof(colorString));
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

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF008000));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
        public static Color DarkGray => new Color(unchecked((int)0xFFA9A9A9));
        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));
        public static Color DarkSlateGray => new Color(unchecked((int)0xFF2F4F4F));
        public static Color Orange => new Color(unchecked((int)0xFFFFA500));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
        public static Color Transparent => new Color(0);

        public bool Equals(Color other) => other._argb == _argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => _argb;
        public static bool operator ==(Color a, Color b) => a._argb == b._argb;
        public static bool operator !=(Color a, Color b) => a._argb != b._argb;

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
        public ColorDrawable() { }
        public ColorDrawable(Color color) { Color = color; Name = color.ToString(); }
        public Color Color { get; set; }
    }
}
