/*
 * Copies strings from a binary file into a same-named .txt file. Main skips tagged chunks until
 * XSPL, reads an offset table, then seeks to each string, reads it with ReadNullTerminatedString,
 * shifts some characters and writes one line per string.
 */
using System;
using System.IO;
using System.Text;

namespace PotterWADText
{
    static class Program
    {
        private const uint XSPL = 0x4c505358;

        static void Main(string[] args)
        {
            string filename;

            if(args.Length > 0)
                filename = args[0];
            else
            {
                Console.Write("File: ");
                filename = Console.ReadLine();
            }

            using (FileStream fs = File.OpenRead(filename))
            using (BinaryReader reader = new BinaryReader(fs))
            using (StreamWriter writer = File.CreateText(Path.ChangeExtension(filename, "txt")))
            {
                reader.ReadInt32();

                // Each chunk is a tag and a size, and chunks with other tags are skipped by
                // seeking that many bytes ahead.
                while (reader.ReadUInt32() != XSPL)
                    fs.Seek(reader.ReadUInt32(), SeekOrigin.Current);

                reader.ReadUInt32();
                reader.ReadUInt32();

                // The stored value is scaled by four, so a stored 3 gives 12 offsets.
                uint Count = reader.ReadUInt32() * 4;

                reader.ReadUInt32();

                uint[] offsets = new uint[Count];

                for (uint i = 0; i < Count; ++i)
                    offsets[i] = reader.ReadUInt32();

                // Offsets count from the first byte after the table.
                long FilePosition = fs.Position;

                for(uint i = 0; i < Count; ++i)
                {
                    fs.Seek(FilePosition + offsets[i], SeekOrigin.Begin);

                    char[] temp = reader.ReadNullTerminatedString().ToCharArray();

                    // Characters from '`' through 'y' move up by one, so '`' becomes 'a'.
                    for(int j = 0; j < temp.Length; ++j)
                        if (temp[j] >= '`' && temp[j] <= 'y')
                            ++temp[j];

                    writer.WriteLine(temp);
                }
            }
        }
        
        /// <summary>
        /// Reads 16-bit units until a zero unit, which is consumed but not appended.
        /// </summary>
        public static String ReadNullTerminatedString(this BinaryReader br)
        {
            StringBuilder sb = new StringBuilder();

            for(ushort c = br.ReadUInt16(); c != 0; c = br.ReadUInt16())
                sb.Append((char)c);

            return sb.ToString();
        }
    }
}
