// Stand-in for the Windows Phone 7 host (Silverlight): brushes, colours, transforms, images. Nothing
// is drawn; BitmapImage reads its stream and takes the pixel size from the PNG or JPEG header.
using System.IO;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public abstract class ImageSource : DependencyObject
    {
    }

    public abstract class GeneralTransform : DependencyObject
    {
        public abstract Point Transform(Point point);
    }

    public abstract class Transform : GeneralTransform
    {
    }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), null);
        public static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), null);

        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }

        public override Point Transform(Point point)
        {
            return new Point(point.X + X, point.Y + Y);
        }
    }

    public sealed class ScaleTransform : Transform
    {
        /// <summary>
        /// ScaleX and ScaleY default to 0 here, so an unset scale collapses points to the origin;
        /// in Silverlight both default to 1.
        /// </summary>
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }

        public override Point Transform(Point point)
        {
            return new Point(point.X * ScaleX, point.Y * ScaleY);
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        /// <summary>
        /// Only the width is read here, whereas Silverlight's BitmapSource also exposes
        /// PixelHeight.
        /// </summary>
        public int PixelWidth { get; private set; }

        /// <summary>Reads the image; the size comes from the PNG or JPEG header.</summary>
        public void SetSource(Stream streamSource)
        {
            if (streamSource == null) throw new ArgumentNullException("streamSource");
            var data = new MemoryStream();
            streamSource.CopyTo(data);
            var bytes = data.ToArray();
            if (bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
            {
                PixelWidth = BigEndian(bytes, 16);
                return;
            }
            if (bytes.Length >= 4 && bytes[0] == 0xFF && bytes[1] == 0xD8)
            {
                for (int i = 2; i + 9 < bytes.Length; )
                {
                    if (bytes[i] != 0xFF) { i++; continue; }
                    byte marker = bytes[i + 1];
                    int length = (bytes[i + 2] << 8) | bytes[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        PixelWidth = (bytes[i + 7] << 8) | bytes[i + 8];
                        return;
                    }
                    i += 2 + length;
                }
            }
            throw new Exception("The image is not a PNG or JPEG image.");
        }

        private static int BigEndian(byte[] bytes, int offset)
        {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        /// <summary>
        /// Storing the URI loads nothing here, so PixelWidth stays 0 unless SetSource is called; in
        /// Silverlight, setting UriSource loads the image.
        /// </summary>
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
}
