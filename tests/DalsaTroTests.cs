/*
 * Tests DalsaTro's settings file handling, its upload request file, its cleanup and copying of
 * study folders, and its reading of DICOM elements, run with xUnit. xUnit builds a new instance
 * for each test, so each test gets a fresh GUID-named folder under the temp path, and the shared
 * DalsaTro.ini in the Windows temp path is deleted both before and after it, so a test sees only
 * the values it writes itself. Settings are written with ReadWriteINIfile and then read back
 * through the code under test. DICOM files are built with DicomFile and parsed through
 * Dicom.isDicom and ProcessData.ExtractStrings by way of the Read helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalsaTro;
using DalsaTro.AppClass;
using DicomImage;
using FenviBex.Common;
using FenviBex.Utils;
using SharedLibraries;
using Xunit;

namespace Tests
{
    public class DalsaTroTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own empty folder here, and Dispose removes it with all its contents.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dalsatro-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The settings file the code under test reads and writes; deleting a file that doesn't
        /// exist doesn't throw, so both deletes work whether or not a test wrote it.
        /// </summary>
        private readonly string iniFile = Functions.GetWinTempPath() + "DalsaTro.ini";

        public DalsaTroTests()
        {
            Directory.CreateDirectory(folder);
            File.Delete(iniFile);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
            File.Delete(iniFile);
        }

        [Fact]
        public void UploadPanelPosition_NegativeOrMissingIsZero_TextThatIsNoNumberThrows()
        {
            // Top is negative and Left has a fraction, and the DICOM listener section is not
            // written before the first reads.
            ReadWriteINIfile.SaveSectionValue("Upload Panel", "Top", "-5", iniFile);
            ReadWriteINIfile.SaveSectionValue("Upload Panel", "Left", "120.5", iniFile);

            // Both classes read the file in their constructors, which is why the later "high"
            // value only matters for an instance built after it is saved.
            SettingsINI.UploadPanelSizeClass upload = new SettingsINI.UploadPanelSizeClass();
            SettingsINI.DicomListenerSizeClass listener = new SettingsINI.DicomListenerSizeClass();

            // Trace: "-5" comes back as 0, "120.5" is kept as is, and the listener's missing Top
            // and Left both give 0.
            Assert.Equal(0, upload.top);
            Assert.Equal(120.5, upload.left);
            Assert.Equal(0, listener.top);
            Assert.Equal(0, listener.left);

            ReadWriteINIfile.SaveSectionValue("DICOM Listener Panel", "Top", "high", iniFile);
            // Text that is no number is not turned into 0 the way a missing value is; it makes the
            // constructor throw FormatException.
            Assert.Throws<FormatException>(() => new SettingsINI.DicomListenerSizeClass());
        }

        [Fact]
        public void ReadINI_TakesThePreferencesAsSaved_ListenerStartsWhenUnset()
        {
            string section = ShareTypes.settings.DATA_TRANSFER;
            // Values in this section are saved encrypted with CryptorEngine, the form in which
            // ReadINI reads them.
            ReadWriteINIfile.SaveSectionValue(section, "Start On Startup", CryptorEngine.Encrypt("True", true), iniFile);
            ReadWriteINIfile.SaveSectionValue(section, "Start Listener", CryptorEngine.Encrypt("False", true), iniFile);

            ProcessData.ReadINI();
            Assert.True(ShareTypes.settings.bRunOnStartup);
            Assert.False(ShareTypes.settings.bStartListener);

            // With the key removed, ReadINI sets bStartListener to true rather than keeping the
            // false it read before.
            ReadWriteINIfile.DeleteSectionValue(section, "Start Listener", iniFile);
            ProcessData.ReadINI();
            Assert.True(ShareTypes.settings.bStartListener);
        }

        [Fact]
        public void WriteTXT_WritesTheRequestFile()
        {
            // The user name and owner in the request come from these shared settings, not from
            // writeTXT's arguments.
            ShareTypes.settings.UserName = "jdoe";
            ShareTypes.settings.PassWord = "secret";
            ShareTypes.settings.OWNER = "HOSP1|CT";

            ProcessData.writeTXT(folder, "12345", "Main", "MP", "AP", true, "20261213120000123", "study1", "DOE^JOHN",
                "1980-01-02", "M", "A77", false, "MS", "AS");

            // Exactly one .INBOX file is expected; Single throws if there are none or several.
            string request = Directory.GetFiles(folder, "*.INBOX").Single();
            // The name starts with the user and the first 14 digits of the 17-digit timestamp, so
            // the last three digits are dropped.
            Assert.StartsWith("jdoe_20261213120000.", Path.GetFileName(request));
            // Folder holds the user, the full timestamp and the study name as path parts, and
            // Owner holds only the part of OWNER before the '|'.
            Assert.Equal(@"C:\JalmetixCloud\Dropbox\jdoe\20261213120000123\study1", ReadWriteINIfile.ReadString("Request", "Folder", request));
            Assert.Equal("HOSP1", ReadWriteINIfile.ReadString("Request", "Owner", request));
            Assert.Equal("DOE^JOHN", ReadWriteINIfile.ReadString("Request", "FullName", request));
            Assert.Equal("1", ReadWriteINIfile.ReadString("Request", "MultiFrame", request));
            Assert.Equal("True", ReadWriteINIfile.ReadString("Request", "GenerateNewPatientID", request));
            Assert.Equal("AS", ReadWriteINIfile.ReadString("Request", "AccSuffix", request));
        }

        [Fact]
        public void DeleteNonDCMFile_KeepsDicomOnly()
        {
            // a.dcm and sub/b hold DICOM content, b with no extension; DICOMDIR holds DICOM
            // content too; the two text files are not DICOM.
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            new DicomFile(true).Save(Path.Combine(folder, "a.dcm"));
            new DicomFile(true).Save(Path.Combine(folder, "sub", "b"));
            new DicomFile(true).Save(Path.Combine(folder, "DICOMDIR"));
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not an image");
            File.WriteAllText(Path.Combine(folder, "sub", "c.txt"), "");

            ProcessData.DeleteNonDCMFile(new DirectoryInfo(folder));

            // Paths are made relative to the test folder and sorted, so the comparison does not
            // depend on the order in which GetFiles returns them.
            string[] left = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f).ToArray();
            // DICOM files survive by content, in subfolders too and whatever their extension,
            // while DICOMDIR is removed although it holds DICOM content.
            Assert.Equal(new[] { "a.dcm", Path.Combine("sub", "b") }, left);
        }

        [Fact]
        public void CopyDirectory_ChangesTheExtensionOfFilesInSubfolders_ReportsASubfolderThatFails()
        {
            string study = Path.Combine(folder, "study");
            Directory.CreateDirectory(Path.Combine(study, "01"));
            File.WriteAllText(Path.Combine(study, "IMAGE_00.pwpk"), "a");
            File.WriteAllText(Path.Combine(study, "01", "IMAGE_01.pwpk"), "b");

            string unprocessed = Path.Combine(folder, "unprocessed");
            // Each .pwpk file, both at the top and in the subfolder 01, arrives in the copy with
            // .dcm in place of its extension.
            Assert.True(ProcessData.CopyDirectoryChangeExtension(study, unprocessed, true, ".dcm"));
            string[] copied = Directory.GetFiles(unprocessed, "*", SearchOption.AllDirectories).Select(f => f.Substring(unprocessed.Length + 1)).OrderBy(f => f).ToArray();
            // 01\IMAGE_01.dcm sorts before IMAGE_00.dcm because '0' comes before 'I'.
            Assert.Equal(new[] { Path.Combine("01", "IMAGE_01.dcm"), "IMAGE_00.dcm" }, copied);

            string copy = Path.Combine(folder, "copy");
            // The target already holds the subfolder's file and the third argument is false, so
            // CopyDirectory reports false, yet the top-level file is still copied.
            Directory.CreateDirectory(Path.Combine(copy, "01"));
            File.WriteAllText(Path.Combine(copy, "01", "IMAGE_01.pwpk"), "old");
            Assert.False(ProcessData.CopyDirectory(study, copy, false));
            Assert.True(File.Exists(Path.Combine(copy, "IMAGE_00.pwpk")));
        }

        [Fact]
        public void ExtractStrings_ReadsExplicitVRElements_SkipsSequences_StopsAtPixelData()
        {
            // The sequence's item holds 00100020 "INNER" and the element after the pixel data
            // holds 00100020 "AFTER", so the missing 00100020 key shows both that sequence items
            // are skipped and that reading stops at 7FE0,0010.
            string path = new DicomFile(true)
                .Element(0x0008, 0x0060, "CS", DicomFile.Text("CT"))
                .Sequence(0x0008, 0x1115, 0x0010, 0x0020, "INNER")
                .Element(0x0010, 0x0010, "PN", DicomFile.Text("DOE^JOHN"))
                .Element(0x0028, 0x0010, "US", BitConverter.GetBytes((ushort)512))
                .Element(0x7FE0, 0x0010, "OB", new byte[4])
                .Element(0x0010, 0x0020, "LO", DicomFile.Text("AFTER"))
                .Save(Path.Combine(folder, "explicit.dcm"));

            Dictionary<string, string> values = Read(path);

            Assert.Equal("DOE^JOHN", values["00100010"]);
            Assert.Equal("CT", values["00080060"]);
            // The US value arrives as its number in decimal text, not as its raw two bytes.
            Assert.Equal("512", values["00280010"]);
            Assert.False(values.ContainsKey("00100020"));
        }

        [Fact]
        public void ExtractStrings_ReadsImplicitVRElements()
        {
            // With false the elements carry no VR, so the element passes null for it; 00100010
            // appears only inside the sequence item.
            string path = new DicomFile(false)
                .Sequence(0x0008, 0x1115, 0x0010, 0x0010, "INNER")
                .Element(0x0010, 0x0020, null, DicomFile.Text("12345"))
                .Save(Path.Combine(folder, "implicit.dcm"));

            Dictionary<string, string> values = Read(path);

            Assert.Equal("12345", values["00100020"]);
            // The missing name shows that the sequence item is skipped in implicit VR too, while
            // the 00100020 after it is still read.
            Assert.False(values.ContainsKey("00100010"));
        }

        [Fact]
        public void IsDicom_LeavesTheListEmptyForOtherFiles()
        {
            string path = Path.Combine(folder, "notes.txt");
            // 200 bytes is more than the 128-byte preamble and four-byte DICM marker at the start
            // of a DICOM file, so the file is not too short to hold them.
            File.WriteAllText(path, new string('x', 200));
            List<string> elements = new List<string>();

            Dicom.isDicom(path, ref elements);

            Assert.Empty(elements);
        }

        /// <summary>
        /// Reads the elements as GroupDCMByStudySeriesUID does: tag to value.
        /// </summary>
        private static Dictionary<string, string> Read(string path)
        {
            List<string> elements = new List<string>();
            Dicom.isDicom(path, ref elements);
            // Keys are the tags as eight hex digits, group then element, such as 00100010; a tag
            // seen twice keeps its last value, since the indexer overwrites.
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string element in elements)
            {
                string name, value, tag;
                ProcessData.ExtractStrings(element, out name, out value, out tag);
                values[tag] = value;
            }
            return values;
        }
    }
}
