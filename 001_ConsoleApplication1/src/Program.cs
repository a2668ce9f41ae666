/*
 * Converts every STORY*.IMG file in a folder, given as the first argument or a default, into an
 * indexed-colour image saved beside it. Each file holds 256 little-endian 16-bit 5-5-5 colours and
 * then one palette index byte per pixel for a 512 by 240 frame.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace ConsoleApplication1
{
    static class Program
    {
        const int width = 512, height = 240;

        static void Main(string[] args)
        {
            var files = Directory.GetFiles(args.Length > 0 ? args[0] : @"D:\CD\HARRY_POTTER\POTTER", "STORY*.IMG");
            for (int i = 0; i < files.Length; i++)
            {
                var inFile = files[i];
                using (var bmp = new Bitmap(width, height, PixelFormat.Format8bppIndexed))
                using (var file = File.OpenRead(inFile))
                using (var reader = new BinaryReader(file))
                {
                    var palette = bmp.Palette;
                    for (int c = 0; c < 256; ++c)
                    {
                        var in555 = reader.ReadUInt16();
                        // Red sits in the low five bits, then green, then blue, and the top bit is
                        // dropped.
                        int r5 = (in555 & 31), g5 = ((in555 >> 5) & 31), b5 = ((in555 >> 10) & 31);
                        // Repeating the top bits widens 5 to 8 bits so 31 maps to 255, for example
                        // 16 becomes 128 | 4 = 132.
                        int r = (r5 << 3) | (r5 >> 2);
                        int g = (g5 << 3) | (g5 >> 2);
                        int b = (b5 << 3) | (b5 >> 2);
                        palette.Entries[c] = Color.FromArgb(r, g, b);
                    }
                    // The Palette getter hands back a copy, so the edited entries only take effect
                    // once assigned back.
                    bmp.Palette = palette;

                    var out8 = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                    // The copy ignores the stride, which works only because 512 is a multiple of
                    // 4, so each row has no padding.
                    Marshal.Copy(reader.ReadBytes(width * height), 0, out8.Scan0, width * height);
                    bmp.UnlockBits(out8);

                    bmp.Save(Path.ChangeExtension(inFile, "PNG"));
                }
            }
        }
    }
}
