// Stand-in for Android.Graphics.Color (Mono.Android): an ARGB colour value.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b)
            : this(255, r, g, b)
        {
        }

        public Color(int a, int r, int g, int b)
        {
            argb = (a << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff);
        }

        public byte A { get { return (byte)(argb >> 24); } }
        public byte R { get { return (byte)(argb >> 16); } }
        public byte B { get { return (byte)argb; } }

        public static implicit operator int(Color color)
        {
            return color.argb;
        }

        /// <summary>
        /// Parses "#RRGGBB" or "#AARRGGBB" (and the short "#RGB" forms of colour resources).
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            }
            if (hex.Length == 6)
            {
                hex = "ff" + hex;
            }
            return new Color(int.Parse(hex, NumberStyles.HexNumber));
        }

        public static Color Transparent { get { return new Color(0); } }
        public static Color Black { get { return new Color(255, 0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Red { get { return new Color(255, 255, 0, 0); } }
        public static Color Gray { get { return new Color(255, 136, 136, 136); } }
        public static Color Yellow { get { return new Color(255, 255, 255, 0); } }
        public static Color Orange { get { return new Color(255, 255, 165, 0); } }

        public override string ToString()
        {
            return "#" + ((uint)argb).ToString("x8");
        }
    }
}
