// Stand-in for Android.Graphics, Android.Util and Android.Text of Mono.Android: Color, Paint, a Canvas that records
// what a view draws (the stand-in phone shows drawn cursors as '|'), display metrics of a 420 dpi phone,
// TypedValue, IAttributeSet and the monospace text Layout of a TextView.
using System;
using System.Collections.Generic;

namespace Android.Graphics
{
    public partial struct Color
    {
        public Color(int r, int g, int b) : this(r, g, b, 255) { }

        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public static Color Black => new Color(0, 0, 0);
        public static Color Crimson => new Color(220, 20, 60);

        public override string ToString() => "#" + ToArgb().ToString("x8");
    }

    public partial class Paint : Java.Lang.Object
    {
        public Color Color { get; set; } = Color.Black;
        public float StrokeWidth { get; set; }
    }

    /// <summary>Records the lines drawn on it.</summary>
    public partial class Canvas : Java.Lang.Object
    {
        internal readonly List<float[]> Lines = new List<float[]>();

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            Lines.Add(new[] { startX, startY, stopX, stopY });
        }
    }
}

namespace Android.Util
{
    public partial interface IAttributeSet : Android.Runtime.IJavaObject
    {
        string GetAttributeValue(string namespaceURI, string name);
    }

    public partial class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.625f;
        public float ScaledDensity { get; set; } = 2.625f;
        public float Xdpi { get; set; } = 420f;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5
    }

    public partial class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Px: return value;
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt: return value * metrics.Xdpi / 72f;
                case ComplexUnitType.In: return value * metrics.Xdpi;
                case ComplexUnitType.Mm: return value * metrics.Xdpi / 25.4f;
                default: return 0;
            }
        }
    }
}

namespace Android.Text
{
    /// <summary>
    /// The text of a TextView laid out one line per '\n' with every character CharWidth pixels wide and every line
    /// LineHeight pixels high, starting at the view's top left.
    /// </summary>
    public partial class Layout : Java.Lang.Object
    {
        /// <summary>16 dp at 2.625 density.</summary>
        public const float CharWidth = 42f;
        /// <summary>32 dp at 2.625 density.</summary>
        public const int LineHeight = 84;

        private readonly string _text;
        private readonly List<int> _lineStarts = new List<int> { 0 };

        internal Layout(Android.Widget.TextView view)
        {
            _text = view.Text;
            for (int i = 0; i < _text.Length; i++)
            {
                if (_text[i] == '\n')
                {
                    _lineStarts.Add(i + 1);
                }
            }
        }

        public int LineCount => _lineStarts.Count;

        public int GetLineStart(int line) => _lineStarts[Math.Clamp(line, 0, _lineStarts.Count - 1)];

        /// <summary>Offset after the line's last character (before its '\n').</summary>
        public int GetLineEnd(int line)
        {
            line = Math.Clamp(line, 0, _lineStarts.Count - 1);
            return line + 1 < _lineStarts.Count ? _lineStarts[line + 1] - 1 : _text.Length;
        }

        public int GetLineForOffset(int offset)
        {
            int line = 0;
            while (line + 1 < _lineStarts.Count && _lineStarts[line + 1] <= offset)
            {
                line++;
            }
            return line;
        }

        public float GetPrimaryHorizontal(int offset)
        {
            offset = Math.Clamp(offset, 0, _text.Length);
            return (offset - GetLineStart(GetLineForOffset(offset))) * CharWidth;
        }

        public int GetLineTop(int line) => line * LineHeight;

        public int GetLineBottom(int line) => (line + 1) * LineHeight;

        public int GetLineBaseline(int line) => line * LineHeight + LineHeight * 3 / 4;

        public int GetLineForVertical(int vertical) => Math.Clamp(vertical / LineHeight, 0, _lineStarts.Count - 1);

        /// <summary>The character boundary on the line nearest to the horizontal position.</summary>
        public int GetOffsetForHorizontal(int line, float horiz)
        {
            int start = GetLineStart(line);
            int end = GetLineEnd(line);
            int offset = start + (int)Math.Round(horiz / CharWidth, MidpointRounding.AwayFromZero);
            return Math.Clamp(offset, start, end);
        }
    }
}
