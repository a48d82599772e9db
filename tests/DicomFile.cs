/*
 * Builds a small DICOM Part 10 file in memory: a zeroed 128-byte preamble, the "DICM" marker, then
 * a transfer syntax element, after which chained Element and Sequence calls add tagged elements
 * and Save writes the bytes to disk. The constructor's flag fixes explicit or implicit VR for
 * every later element. BinaryWriter writes little-endian, matching both transfer syntaxes used.
 */
using System.IO;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Writes small DICOM Part 10 files for the tests.
    /// </summary>
    internal class DicomFile
    {
        private readonly MemoryStream m_data = new MemoryStream();
        private readonly BinaryWriter m_writer;
        private readonly bool m_explicit;

        public DicomFile(bool explicitVR)
        {
            m_writer = new BinaryWriter(m_data);
            m_explicit = explicitVR;
            m_writer.Write(new byte[128]);
            m_writer.Write(Encoding.ASCII.GetBytes("DICM"));
            // This meta element is always written explicit, whatever the body uses; its UID names
            // the body encoding (explicit or implicit VR little endian).
            Element(0x0002, 0x0010, "UI", Text(explicitVR ? "1.2.840.10008.1.2.1" : "1.2.840.10008.1.2"), true);
        }

        public static byte[] Text(string value)
        {
            // DICOM values must have even length, so an odd string gets a trailing space: "abc"
            // becomes the 4 bytes "abc ".
            return Encoding.ASCII.GetBytes(value.Length % 2 == 0 ? value : value + " ");
        }

        public DicomFile Element(ushort group, ushort element, string vr, byte[] value, bool explicitVR = false)
        {
            m_writer.Write(group);
            m_writer.Write(element);
            if (explicitVR || m_explicit)
            {
                m_writer.Write(Encoding.ASCII.GetBytes(vr));
                // In explicit VR, SQ and OB take a zero 2-byte reserved field and then a 4-byte
                // length; other VRs take a 2-byte length.
                if (vr == "SQ" || vr == "OB")
                {
                    m_writer.Write((ushort)0);
                    m_writer.Write((uint)value.Length);
                }
                else
                {
                    m_writer.Write((ushort)value.Length);
                }
            }
            else
            {
                // Implicit VR writes no VR, only a 4-byte length.
                m_writer.Write((uint)value.Length);
            }
            m_writer.Write(value);
            return this;
        }

        /// <summary>
        /// A sequence of undefined length holding one item of undefined length with one element.
        /// </summary>
        public DicomFile Sequence(ushort group, ushort element, ushort innerGroup, ushort innerElement, string innerValue)
        {
            m_writer.Write(group);
            m_writer.Write(element);
            if (m_explicit)
            {
                m_writer.Write(Encoding.ASCII.GetBytes("SQ"));
                m_writer.Write((ushort)0);
            }
            // 0xFFFFFFFF marks undefined length, so delimiters below close the item and the
            // sequence.
            m_writer.Write(0xFFFFFFFF);
            Delimiter(0xE000, 0xFFFFFFFF);
            // The inner element follows the body encoding, not forced explicit.
            Element(innerGroup, innerElement, "LO", Text(innerValue));
            Delimiter(0xE00D, 0);
            // Item delimiter (FFFE,E00D) and sequence delimiter (FFFE,E0DD) both carry length 0.
            Delimiter(0xE0DD, 0);
            return this;
        }

        private void Delimiter(ushort element, uint length)
        {
            m_writer.Write((ushort)0xFFFE);
            m_writer.Write(element);
            m_writer.Write(length);
        }

        public string Save(string path)
        {
            File.WriteAllBytes(path, m_data.ToArray());
            return path;
        }
    }
}
