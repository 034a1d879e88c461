// Stand-in for the Silverlight 5 runtime: input, brushes, colours, shapes and images as NetPalp uses them.
// Values are stored; nothing is drawn.
namespace System.Windows.Input
{
    using System.Windows;

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point point;

        internal MouseEventArgs(Point point)
        {
            this.point = point;
        }

        public bool Handled { get; set; }

        /// <summary>
        /// Ignores relativeTo and gives the same point for every element, unlike Silverlight, which
        /// gives the position relative to that element.
        /// </summary>
        public Point GetPosition(FrameworkElement relativeTo)
        {
            return this.point;
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        internal MouseButtonEventArgs(Point point, int clickCount)
            : base(point)
        {
            this.ClickCount = clickCount;
        }

        public int ClickCount { get; private set; }
    }

    public sealed class Cursor
    {
    }

    public static class Cursors
    {
        public static readonly Cursor Arrow = new Cursor();
        public static readonly Cursor Hand = new Cursor();
        public static readonly Cursor SizeWE = new Cursor();
        public static readonly Cursor None = new Cursor();
    }
}

namespace System.Windows.Media
{
    using System.Collections.Generic;
    using System.Globalization;

    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            Color color = new Color();
            color.A = a;
            color.R = r;
            color.G = g;
            color.B = b;
            return color;
        }

        // Stand-in's parse of a XAML colour: #AARRGGBB, #RRGGBB or a Colors name.
        internal static Color Parse(string s)
        {
            if (!s.StartsWith("#"))
                return (Color)typeof(Colors).GetProperty(s).GetValue(null);
            uint argb = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
            if (s.Length == 7)
                argb |= 0xFF000000;
            return FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        public static bool operator ==(Color color1, Color color2)
        {
            return color1.Equals(color2);
        }

        public static bool operator !=(Color color1, Color color2)
        {
            return !color1.Equals(color2);
        }

        public override bool Equals(object o)
        {
            return o is Color && ((Color)o).A == this.A && ((Color)o).R == this.R && ((Color)o).G == this.G && ((Color)o).B == this.B;
        }

        public override int GetHashCode()
        {
            return (this.A << 24) | (this.R << 16) | (this.G << 8) | this.B;
        }
    }

    public static class Colors
    {
        public static Color Black
        {
            get { return Color.FromArgb(0xFF, 0x00, 0x00, 0x00); }
        }

        public static Color LightGray
        {
            get { return Color.FromArgb(0xFF, 0xD3, 0xD3, 0xD3); }
        }

        public static Color Transparent
        {
            get { return Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF); }
        }
    }

    public abstract class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            this.Color = color;
        }

        public Color Color { get; set; }
    }

    public class DoubleCollection : List<double>
    {
    }

    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    using System.Windows.Media;

    public class BitmapImage : ImageSource
    {
        // Reads the image from the application assembly's resources; a missing one throws.
        public BitmapImage(Uri uriSource)
        {
            this.UriSource = uriSource;
            // The resource is opened at once, unlike Silverlight, which loads the image later and
            // reports a failure through ImageFailed rather than throwing.
            XamlLoader.OpenResource(Application.Current.GetType().Assembly, uriSource.OriginalString).Dispose();
        }

        public Uri UriSource { get; private set; }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public abstract class Shape : FrameworkElement
    {
        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; } = 1;

        public DoubleCollection StrokeDashArray { get; } = new DoubleCollection();
    }

    public class Line : Shape
    {
        public double X1 { get; set; }

        public double Y1 { get; set; }

        public double X2 { get; set; }

        public double Y2 { get; set; }
    }

    public class Rectangle : Shape
    {
    }
}
