// Stand-in for QRCoder.Xaml's XamlQRCode (the QRCoder.Xaml package is not served by the NuGet registry
// reachable here): renders a QRCodeData's module matrix as a WPF DrawingImage.
using System.Windows;
using System.Windows.Media;

namespace QRCoder.Xaml
{
    /// <summary>Draws a QR code into a frozen DrawingImage: a light background and one rectangle per dark module.</summary>
    public class XamlQRCode
    {
        // QRCodeData.ModuleMatrix includes a quiet zone this many modules wide on each side.
        private const int QuietZone = 4;

        private readonly QRCodeData data;

        public XamlQRCode(QRCodeData data)
        {
            this.data = data;
        }

        public DrawingImage GetGraphic(int pixelsPerModule, string darkColorHtmlHex, string lightColorHtmlHex, bool drawQuietZones)
        {
            var matrix = data.ModuleMatrix;
            var skip = drawQuietZones ? 0 : QuietZone;
            var modules = matrix.Count - 2 * skip;
            var size = modules * pixelsPerModule;

            var darkModules = new GeometryGroup();
            for (var y = 0; y < modules; y++)
            {
                for (var x = 0; x < modules; x++)
                {
                    if (matrix[y + skip][x + skip])
                    {
                        darkModules.Children.Add(new RectangleGeometry(
                            new Rect(x * pixelsPerModule, y * pixelsPerModule, pixelsPerModule, pixelsPerModule)));
                    }
                }
            }

            var drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(ToBrush(lightColorHtmlHex), null, new RectangleGeometry(new Rect(0, 0, size, size))));
            drawing.Children.Add(new GeometryDrawing(ToBrush(darkColorHtmlHex), null, darkModules));

            var image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }

        private static Brush ToBrush(string htmlHex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(htmlHex));
    }
}
