/*
 * Checks for the DICM marker after the 128-byte preamble and, on request, walks the data set after
 * it, turning each element into a tag//VR:value string until the pixel data. The walk starts at
 * offset 132 in explicit VR; the transfer syntax element, met in the file meta group, switches the
 * rest of the walk to implicit VR when it names implicit VR little endian. ReadTag and ReadHeader
 * read each element's header, SkipSequence passes over sequences of undefined length, and Format
 * renders values as text or numbers. BinaryReader reads little endian, which matches both
 * supported transfer syntaxes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DicomImage
{
    /// <summary>
    /// Reads DICOM Part 10 files in explicit or implicit VR little endian.
    /// </summary>
    public class Dicom
    {
        /// <summary>
        /// Compared with the trimmed transfer syntax text; every other UID keeps explicit VR.
        /// </summary>
        private const string ImplicitVRLittleEndian = "1.2.840.10008.1.2";
        /// <summary>
        /// A tag packs its group in the high 16 bits and its element in the low 16, e.g.
        /// (0002,0010) is 0x00020010.
        /// </summary>
        private const uint TransferSyntaxUID = 0x00020010;
        private const uint PixelData = 0x7FE00010;
        private const uint Item = 0xFFFEE000;
        private const uint SequenceDelimitation = 0xFFFEE0DD;
        private const uint UndefinedLength = 0xFFFFFFFF;
        /// <summary>
        /// In explicit VR these VRs have two reserved bytes and a 4-byte length; every other VR has
        /// a 2-byte length.
        /// </summary>
        private static readonly string[] LongLengthVRs = { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };
        /// <summary>
        /// Values of these VRs are shown as empty text instead of being decoded.
        /// </summary>
        private static readonly string[] BinaryVRs = { "AT", "OB", "OD", "OF", "OL", "OV", "OW", "SV", "UV" };
        /// <summary>
        /// A single-byte encoding, so each value byte becomes exactly one character.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        /// <summary>
        /// A DICOM Part 10 file: "DICM" at offset 128.
        /// </summary>
        public static bool isDicom(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                byte[] head = new byte[132];
                // A file shorter than 132 bytes fails the length check before its marker is
                // compared.
                return stream.Read(head, 0, head.Length) == head.Length && Latin1.GetString(head, 128, 4) == "DICM";
            }
        }

        /// <summary>
        /// Adds one string per data element, "GGGGEEEE//VR:value" (VR "UN" in implicit VR), up to the
        /// pixel data. Sequences are skipped. A file that is not DICOM adds nothing.
        /// </summary>
        public static bool isDicom(string path, ref List<string> elements)
        {
            if (!isDicom(path))
            {
                return false;
            }
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                Stream stream = reader.BaseStream;
                // Skips the 128-byte preamble and the four marker bytes.
                stream.Position = 132;
                bool explicitVR = true;
                // Eight bytes is the shortest header, a tag plus a short length, so a shorter tail
                // ends the walk.
                while (stream.Position + 8 <= stream.Length)
                {
                    // The group comes first in the file, so group 0x0028 then element 0x0010 gives
                    // 0x00280010.
                    uint tag = ReadTag(reader);
                    if (tag == PixelData)
                    {
                        // Stopping here means the pixel data's value is never read or listed.
                        break;
                    }
                    // The file meta group is always explicit VR; the transfer syntax decides the rest.
                    bool isExplicit = explicitVR || (tag >> 16) == 0x0002;
                    string vr;
                    uint length = ReadHeader(reader, isExplicit, out vr);
                    // An undefined length means a sequence whose end is found only by its
                    // delimiter; its contents are skipped and no string is added.
                    if (length == UndefinedLength)
                    {
                        SkipSequence(reader, isExplicit);
                        continue;
                    }
                    // ReadBytes returns fewer bytes when the file ends early, so value can be
                    // shorter than length.
                    byte[] value = reader.ReadBytes((int)length);
                    if (vr == "SQ" || (value.Length >= 4 && BitConverter.ToUInt32(value, 0) == Item))
                    {
                        continue;
                    }
                    string text = Format(vr, value);
                    // E.g. Rows (0028,0010) as US with value 512 gives "00280010//US:512".
                    elements.Add(tag.ToString("X8") + "//" + vr + ":" + text);
                    if (tag == TransferSyntaxUID)
                    {
                        // The switch applies only to elements after this one, and the meta group
                        // stays explicit anyway because of the group check above.
                        explicitVR = text != ImplicitVRLittleEndian;
                    }
                }
            }
            return true;
        }

        private static uint ReadTag(BinaryReader reader)
        {
            uint group = reader.ReadUInt16();
            // Each half is read little endian, the group first, then shifted into the high 16
            // bits.
            return (group << 16) | reader.ReadUInt16();
        }

        private static uint ReadHeader(BinaryReader reader, bool isExplicit, out string vr)
        {
            if (!isExplicit)
            {
                vr = "UN";
                return reader.ReadUInt32();
            }
            // The VR's two ASCII letters are two bytes, so two characters are consumed.
            vr = new string(reader.ReadChars(2));
            if (Array.IndexOf(LongLengthVRs, vr) < 0)
            {
                // Short form: the 2-byte length follows the VR directly, e.g. US with length 2.
                return reader.ReadUInt16();
            }
            // The two reserved bytes are read and dropped before the 4-byte length.
            reader.ReadUInt16();
            return reader.ReadUInt32();
        }

        /// <summary>
        /// Skips the items of a sequence of undefined length, up to and past its delimiter.
        /// </summary>
        private static void SkipSequence(BinaryReader reader, bool isExplicit)
        {
            Stream stream = reader.BaseStream;
            while (stream.Position + 8 <= stream.Length)
            {
                uint tag = ReadTag(reader);
                string vr;
                // Items and delimiters have no VR. An item of undefined length is read on element
                // by element until the sequence's delimiter.
                uint length = (tag >> 16) == 0xFFFE ? reader.ReadUInt32() : ReadHeader(reader, isExplicit, out vr);
                // The delimiter ends this sequence; its length field has already been read, so the
                // stream is just past it.
                if (tag == SequenceDelimitation)
                {
                    return;
                }
                // An item of undefined length is not skipped as a block: the loop reads its
                // elements one by one, while a nested sequence of undefined length is skipped by
                // recursion, which returns after its own delimiter.
                if (length == UndefinedLength)
                {
                    if (tag != Item)
                    {
                        SkipSequence(reader, isExplicit);
                    }
                }
                else
                {
                    // Defined lengths, of items or of elements, are jumped over whole.
                    stream.Seek(length, SeekOrigin.Current);
                }
            }
        }

        private static string Format(string vr, byte[] value)
        {
            // Bytes per number: 2 for US and SS, 4 for UL, SL and FL, 8 for FD, and 0 for every
            // other VR, which is treated as text or binary.
            int size = vr == "US" || vr == "SS" ? 2 : vr == "UL" || vr == "SL" || vr == "FL" ? 4 : vr == "FD" ? 8 : 0;
            if (size == 0)
            {
                // Text VRs, implicit VR's UN among them, are decoded as Latin-1 and trimmed of
                // padding nulls and spaces.
                return Array.IndexOf(BinaryVRs, vr) >= 0 ? string.Empty : Latin1.GetString(value).Trim('\0', ' ');
            }
            List<string> numbers = new List<string>();
            // Trailing bytes short of a whole number are ignored, e.g. 5 bytes of US give two
            // numbers.
            for (int i = 0; i + size <= value.Length; i += size)
            {
                switch (vr)
                {
                    case "US": numbers.Add(BitConverter.ToUInt16(value, i).ToString()); break;
                    case "SS": numbers.Add(BitConverter.ToInt16(value, i).ToString()); break;
                    case "UL": numbers.Add(BitConverter.ToUInt32(value, i).ToString()); break;
                    case "SL": numbers.Add(BitConverter.ToInt32(value, i).ToString()); break;
                    case "FL": numbers.Add(BitConverter.ToSingle(value, i).ToString(CultureInfo.InvariantCulture)); break;
                    default: numbers.Add(BitConverter.ToDouble(value, i).ToString(CultureInfo.InvariantCulture)); break;
                }
            }
            // Multiple values are joined with a backslash, DICOM's value separator, e.g. 1 and 2
            // give 1\2.
            return string.Join("\\", numbers);
        }
    }
}
