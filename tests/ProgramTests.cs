using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Tests
{
    public class ProgramTests
    {
        static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Runs a built program under mono as a user would, in the given folder.
        static string Run(string exe, string dir, string input, params string[] args)
        {
            // Each argument is wrapped in quotes so that temp paths containing spaces reach the
            // program as one argument.
            var psi = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var p = Process.Start(psi))
            {
                // Closing stdin lets a program that prompts see end of input instead of waiting
                // for more.
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full output pipe cannot stall
                // the child while the test waits on it.
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output;
            }
        }

        static byte[] Utf16(string s) => Encoding.Unicode.GetBytes(s);

        [Fact]
        public void ConvertsStoryPicturesToPng()
        {
            var dir = NewFolder();
            var pixels = new byte[512 * 240];
            pixels[1] = 1;
            pixels[511] = 2;
            pixels[239 * 512] = 3;
            pixels[239 * 512 + 511] = 4;
            // OTHER.IMG has the same content, so only its name keeps it from being converted.
            foreach (var name in new[] { "STORY1.IMG", "STORYB.IMG", "OTHER.IMG" })
                using (var w = new BinaryWriter(File.Create(Path.Combine(dir, name))))
                {
                    // 256 16-bit palette entries with 5-bit channels, the rest zero. The asserts
                    // show 0x001F as red (255,0,0), 0x03E0 as green, 0x7C00 as blue and 0x7FFF as
                    // white.
                    foreach (var c in new ushort[] { 0, 0x001F, 0x03E0, 0x7C00, 0x7FFF })
                        w.Write(c);
                    w.Write(new byte[251 * 2]);
                    w.Write(pixels);
                }

            Run("ConsoleApplication1.exe", dir, "", dir);

            foreach (var name in new[] { "STORY1.PNG", "STORYB.PNG" })
                using (var bmp = new Bitmap(Path.Combine(dir, name)))
                {
                    Assert.Equal(new Size(512, 240), bmp.Size);
                    Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
                    Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), bmp.GetPixel(1, 0).ToArgb());
                    Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), bmp.GetPixel(511, 0).ToArgb());
                    Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), bmp.GetPixel(0, 239).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(511, 239).ToArgb());
                }
            Assert.False(File.Exists(Path.Combine(dir, "OTHER.PNG")));
        }

        [Fact]
        public void ExtractsArchiveSkippingNamesOutsideTheFolder()
        {
            var dir = NewFolder();
            var argDir = Directory.CreateDirectory(Path.Combine(dir, "arg")).FullName;
            var promptDir = Directory.CreateDirectory(Path.Combine(dir, "prompt")).FullName;
            var gem = Path.Combine(dir, "GAME.GEM");
            File.WriteAllBytes(gem, Encoding.ASCII.GetBytes("HELLOBADDATA"));
            using (var w = new BinaryWriter(File.Create(Path.Combine(dir, "GAME.DIR"))))
            {
                w.Write(3);
                // Names are 12 bytes; the name ends at the first NUL and the bytes after it are
                // ignored. The GEM offsets split "HELLOBADDATA" into 0–5, 5–8 and 8–12.
                foreach (var (name, length, offset) in new[] { ("LONGNAME.DAT", 5, 0), ("../ESC.DAT\0\0", 3, 5), ("B.BIN\0XXXXXX", 4, 8) })
                {
                    w.Write(Encoding.ASCII.GetBytes(name));
                    w.Write(length);
                    w.Write(offset);
                }
            }

            Run("PotterDATExtract.exe", argDir, "", gem);
            // The same archive given through the "File: " prompt must extract the same files.
            var prompted = Run("PotterDATExtract.exe", promptDir, gem + "\n");

            Assert.StartsWith("File: ", prompted);
            foreach (var folder in new[] { argDir, promptDir })
            {
                Assert.Equal("HELLO", File.ReadAllText(Path.Combine(folder, "LONGNAME.DAT")));
                Assert.Equal("DATA", File.ReadAllText(Path.Combine(folder, "B.BIN")));
            }
            // "../ESC.DAT" would land in the shared parent folder, so it must not be written
            // there.
            Assert.False(File.Exists(Path.Combine(dir, "ESC.DAT")));
        }

        [Fact]
        public void WritesTextTableLines()
        {
            var dir = NewFolder();
            var bin = Path.Combine(dir, "ENGLISH.BIN");
            using (var w = new BinaryWriter(File.Create(bin)))
            {
                w.Write(7);
                // Trailing NUL characters are dropped, and an empty entry still yields an empty
                // line.
                foreach (var entry in new[] { Utf16("Hdkkn\0\0\0"), Utf16("`y"), new byte[0] })
                {
                    w.Write(entry.Length);
                    w.Write(entry);
                }
            }

            Run("PotterText.exe", dir, "", bin);

            Assert.Equal(new[] { "Hello", "az", "" }, File.ReadAllLines(Path.Combine(dir, "ENGLISH.txt")));
        }

        [Fact]
        public void WritesXsplStringsOfWad()
        {
            var dir = NewFolder();
            var wad = Path.Combine(dir, "LEVEL.WAD");
            var strings = new[] { "Hh", "", "`y", "Hdkkn" };
            using (var w = new BinaryWriter(File.Create(wad)))
            {
                w.Write(0);
                w.Write(Encoding.ASCII.GetBytes("TEXT"));
                w.Write(6);
                w.Write(Encoding.ASCII.GetBytes("XSPLXS"));
                w.Write(Encoding.ASCII.GetBytes("XSPL"));
                w.Write(0);
                w.Write(0);
                w.Write(1);
                w.Write(0);
                // The strings are laid out in reverse, so each line must follow its own offset.
                var offset = strings.Sum(s => (s.Length + 1) * 2);
                // Sizes 6, 2, 6 and 12 bytes total 26, giving offsets 20, 18, 12 and 0.
                foreach (var s in strings)
                    w.Write(offset -= (s.Length + 1) * 2);
                foreach (var s in strings.Reverse())
                    w.Write(Utf16(s + "\0"));
            }

            Run("PotterWADText.exe", dir, "", wad);

            // The expected lines differ from the stored ones, so this checks the program's
            // character mapping and not a plain copy.
            Assert.Equal(new[] { "Hi", "", "az", "Hello" }, File.ReadAllLines(Path.Combine(dir, "LEVEL.txt")));
        }
    }
}
