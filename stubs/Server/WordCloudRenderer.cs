// Stand-in for the vendor's web API server: draws the word-cloud image, bigger type for more
// frequent words, laid out in rows.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using TelroRia.SDK.Model;

namespace SdkServer
{
    public static class WordCloudRenderer
    {
        private static readonly Color[] Palette =
        {
            Color.FromArgb(0x1E, 0x88, 0xE5), Color.FromArgb(0xE5, 0x39, 0x35), Color.FromArgb(0x43, 0xA0, 0x47),
            Color.FromArgb(0x8E, 0x24, 0xAA), Color.FromArgb(0xFB, 0x8C, 0x00)
        };

        public static byte[] Render(List<KeyValuePair<string, int>> words, WordCloudRequest request)
        {
            var width = request.Width > 0 ? request.Width.Value : 800;
            var height = request.Height > 0 ? request.Height.Value : 600;
            var vertical = request.Orientation == WordCloudRequest.OrientationEnum.Vertical
                           || request.Orientation == WordCloudRequest.OrientationEnum.AlmostVertical;
            using (var bitmap = vertical ? new Bitmap(height, width) : new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    var max = words[0].Value;
                    float x = 10, y = 10, rowHeight = 0;
                    for (var i = 0; i < words.Count; i++)
                    {
                        var size = 10f + 38f * words[i].Value / max;
                        using (var font = new Font(request.FontName ?? FontFamily.GenericSansSerif.Name, size))
                        using (var brush = new SolidBrush(Palette[i % Palette.Length]))
                        {
                            var measured = g.MeasureString(words[i].Key, font);
                            if (x + measured.Width > bitmap.Width - 10 && x > 10)
                            {
                                x = 10;
                                y += rowHeight;
                                rowHeight = 0;
                            }
                            if (y + measured.Height > bitmap.Height)
                                break;
                            g.DrawString(words[i].Key, font, brush, x, y);
                            x += measured.Width;
                            rowHeight = Math.Max(rowHeight, measured.Height);
                        }
                    }
                }
                if (vertical)
                    bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Jpeg);
                    return stream.ToArray();
                }
            }
        }
    }
}
