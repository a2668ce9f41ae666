/*
 * Turns a binary string table into a same-named .txt file: after skipping a leading 32-bit value,
 * each record is a 32-bit byte length plus UTF-16 text, written as one line.
 */
using System;
using System.IO;

namespace PotterText
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var inFile = args.Length > 0 ? args[0] : @"C:\Downloads\ENGLISH.BIN";
            using (var fs = File.OpenRead(inFile))
            using (var br = new BinaryReader(fs))
            using (var sw = File.CreateText(Path.ChangeExtension(inFile, "txt")))
            {
                br.ReadInt32();
                while (fs.Position < fs.Length)
                {
                    var chars = br.ReadString(br.ReadInt32()).ToCharArray();
                    for (var i = 0; i < chars.Length; i++)
                        if (chars[i] >= '`' && chars[i] <= 'y') chars[i]++;
                    sw.WriteLine(chars);
                }
            }
        }

        public static string ReadString(this BinaryReader br, int length)
        {
            var str = br.ReadBytes(length);
            // Steps two bytes per UTF-16 unit and cuts the string at the first zero unit, dropping
            // whatever follows it in the record.
            for (var i = 0; i < length; i += 2)
                if (BitConverter.ToInt16(str, i) == 0)
                    return System.Text.Encoding.Unicode.GetString(str, 0, i);
            return System.Text.Encoding.Unicode.GetString(str);
        }
    }
}
