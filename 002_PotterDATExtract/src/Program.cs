/*
 * Unpacks files from an archive using an index that sits beside it with the same name and a "DIR"
 * extension. The index starts with an entry count, followed by one entry per file: a 12-byte name,
 * a length and an offset. For each entry, the program reads that many bytes from the archive at
 * that offset and writes them to the current directory under the entry's name.
 */
using System;
using System.IO;
using System.Text;

namespace PotterDATExtract
{
    static class Program
    {
        static void Main(string[] args)
        {
            string gemFile;
            if (args.Length > 0)
                gemFile = args[0];
            else
            {
                Console.Write("File: ");
                gemFile = Console.ReadLine();
            }

            // A missing or unreadable index throws here, before the archive is opened or anything
            // is written.
            using (FileStream diStream = File.OpenRead(Path.ChangeExtension(gemFile, "DIR")))
            using (BinaryReader diReader = new BinaryReader(diStream))
            {
                int numFileEntries = diReader.ReadInt32();
                Console.WriteLine("Found {0} files.", numFileEntries);

                // The trailing separator keeps the prefix test below from accepting a sibling
                // folder, such as "data2" when the folder is "data".
                string outputDir = Path.GetFullPath(Directory.GetCurrentDirectory());
                if (!outputDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    outputDir += Path.DirectorySeparatorChar;

                using (FileStream gemStream = File.OpenRead(gemFile))
                using (BinaryReader gemReader = new BinaryReader(gemStream))
                {
                    for (int i = 0; i < numFileEntries; ++i)
                    {
                        byte[] rawFileName = diReader.ReadBytes(12);
                        int rawFileNameLength;
                        // Names fill a fixed 12-byte field, and the scan stops at the first zero
                        // byte or at 12, so a 12-character name needs no terminator.
                        for (rawFileNameLength = 0; rawFileNameLength < 12 && rawFileName[rawFileNameLength] != 0; ++rawFileNameLength) ;
                        string fileName = Encoding.ASCII.GetString(rawFileName, 0, rawFileNameLength);

                        int fileLength = diReader.ReadInt32();
                        uint fileOffset = diReader.ReadUInt32();

                        Console.WriteLine("{0}: \"{1}\" Offset: 0x{2:X8} Length: 0x{3:X8}", i + 1, fileName, fileOffset, fileLength);

                        string outputPath = Path.GetFullPath(Path.Combine(outputDir, fileName));
                        // Names that resolve elsewhere, such as "..\x", are reported and not
                        // written.
                        if (!outputPath.StartsWith(outputDir, StringComparison.OrdinalIgnoreCase))
                        {
                            Console.WriteLine("Skipping \"{0}\": path lies outside the output folder.", fileName);
                            continue;
                        }

                        // Each entry seeks from the archive start, so entries need not follow
                        // offset order.
                        gemStream.Seek(fileOffset, SeekOrigin.Begin);
                        File.WriteAllBytes(fileName, gemReader.ReadBytes(fileLength));
                    }
                }
            }
        }
    }
}
