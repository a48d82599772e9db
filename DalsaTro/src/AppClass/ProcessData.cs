/*
 * Prepares DICOM image files for upload and sends them to a data-transfer service, with supporting
 * folder, registry and settings helpers. Incoming folders are copied or moved with optional
 * exclusions and stripped of non-DICOM files. ProcessFolder then walks the copy:
 * GroupDCMByStudySeriesUID reads each file's tags and picks a
 * ProcessTempFolder\studyKey\seriesIndex\SOPClassUID folder, AdvancedGroupDCM moves the file there
 * as IMAGE_nn.pwpk, and the study and series dictionaries collect pipe-joined strings that
 * LaunchUploadPanel later splits apart. SendFiles uploads a file in chunks, and MergeFiles asks
 * the server to join them. State is shared through ShareTypes.settings (which Login fills with the
 * user and account used in study keys and request files), through encrypted entries of
 * DalsaTro.ini in the Windows temp path, and through the static chunk fields at the bottom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using FenviBex;
using FenviBex.Utils;
using JalmetixQRC;
using DicomImage;
using FenviBex.Common;
using SharedLibraries;
using System.Linq;
using Microsoft.Win32;
using System.ComponentModel;

namespace DalsaTro.AppClass
{
    /// <summary>
    /// All members are static. The DICOM grouping and request-file members read OWNER, UserName and
    /// the temp folders from ShareTypes.settings, so these must be set before those members are
    /// called.
    /// </summary>
    class ProcessData
    {
        //Copy all sub-folders and files of source folder to destination folder.
        //Both folder parameters should exists, or else exception will be thrown.
        //
        public static bool CopyDirectory(string SourcePath, string DestinationPath, bool overwriteexisting)
        {
            bool ret = true;
            try
            {
                // Each path gets a trailing backslash so that DestinationPath + flinfo.Name below
                // forms a child path; for example, "C:\Out" becomes "C:\Out\" and a.dcm lands at
                // "C:\Out\a.dcm". A missing source returns true with nothing copied, and a missing
                // destination is created. Any exception at this level is caught and turns into
                // false.
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";

                if (Directory.Exists(SourcePath))
                {
                    if (Directory.Exists(DestinationPath) == false)
                        Directory.CreateDirectory(DestinationPath);

                    foreach (string fls in Directory.GetFiles(SourcePath))
                    {
                        FileInfo flinfo = new FileInfo(fls);
                        // With overwriteexisting false, an existing target file throws, which
                        // abandons the rest of this folder's files and subfolders and returns
                        // false.
                        flinfo.CopyTo(DestinationPath + flinfo.Name, overwriteexisting);
                    }
                    foreach (string drs in Directory.GetDirectories(SourcePath))
                    {
                        DirectoryInfo drinfo = new DirectoryInfo(drs);
                        // A failing subfolder only marks the result false; its sibling folders are
                        // still copied.
                        if (CopyDirectory(drs, DestinationPath + drinfo.Name, overwriteexisting) == false)
                            ret = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Performs the same walk as CopyDirectory, but each copied file gets its extension
        /// replaced: with extension "pwpk", scan.dcm is written as scan.pwpk, and a file with no
        /// extension gains one. Two source files that differ only in extension map to one name, so
        /// the second either overwrites the first or throws, depending on overwriteexisting.
        /// </summary>
        public static bool CopyDirectoryChangeExtension(string SourcePath, string DestinationPath, bool overwriteexisting, string extension)
        {
            bool ret = true;
            try
            {
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";

                if (Directory.Exists(SourcePath))
                {
                    if (Directory.Exists(DestinationPath) == false)
                        Directory.CreateDirectory(DestinationPath);

                    foreach (string fls in Directory.GetFiles(SourcePath))
                    {
                        FileInfo flinfo = new FileInfo(fls);
                        flinfo.CopyTo(DestinationPath + System.IO.Path.ChangeExtension(flinfo.Name, extension), overwriteexisting);
                    }
                    foreach (string drs in Directory.GetDirectories(SourcePath))
                    {
                        DirectoryInfo drinfo = new DirectoryInfo(drs);
                        if (CopyDirectoryChangeExtension(drs, DestinationPath + drinfo.Name, overwriteexisting, extension) == false)
                            ret = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// excludefolder is compared by exact, case-sensitive string equality with the paths that
        /// GetDirectories returns, and those are built from SourcePath with its trailing backslash.
        /// For source "C:\In" a subfolder reads "C:\In\Uploaded", so the exclusion must be given in
        /// that full form. The check applies at every depth, and a failure also shows a message
        /// box.
        /// </summary>
        public static bool CopyDirectoryExcludeFolder(string SourcePath, string DestinationPath, bool overwriteexisting, string excludefolder)
        {
            bool ret = true;
            try
            {
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";

                if (Directory.Exists(SourcePath))
                {
                    if (Directory.Exists(DestinationPath) == false)
                        Directory.CreateDirectory(DestinationPath);

                    foreach (string fls in Directory.GetFiles(SourcePath))
                    {
                        FileInfo flinfo = new FileInfo(fls);
                        flinfo.CopyTo(DestinationPath + flinfo.Name, overwriteexisting);
                    }
                    foreach (string drs in Directory.GetDirectories(SourcePath))
                    {

                        if (!drs.Equals(excludefolder))
                        {
                            DirectoryInfo drinfo = new DirectoryInfo(drs);
                            if (CopyDirectoryExcludeFolder(drs, DestinationPath + drinfo.Name, overwriteexisting, excludefolder) == false)
                                ret = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("CopyDirectoryExcludeFolder Error:" + ex.Message);
                ret = false;
            }
            return ret;
        }


        /// <summary>
        /// Moves files instead of copying them, skipping any whose name already exists at the
        /// destination, so those files stay behind in the source. Source folders are left in place
        /// after their files move. Exclusion matching and error handling work as in
        /// CopyDirectoryExcludeFolder.
        /// </summary>
        public static bool MoveDirectoryExcludeFolder(string SourcePath, string DestinationPath, string excludefolder)
        {
            bool ret = true;
            try
            {
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";

                if (Directory.Exists(SourcePath))
                {
                    if (Directory.Exists(DestinationPath) == false)
                        Directory.CreateDirectory(DestinationPath);

                    foreach (string fls in Directory.GetFiles(SourcePath))
                    {
                        FileInfo flinfo = new FileInfo(fls);
                        if (!File.Exists(DestinationPath + flinfo.Name))
                        {
                            flinfo.MoveTo(DestinationPath + flinfo.Name);
                        }
                    }
                    foreach (string drs in Directory.GetDirectories(SourcePath))
                    {

                        if (!drs.Equals(excludefolder))
                        {
                            DirectoryInfo drinfo = new DirectoryInfo(drs);
                            if (MoveDirectoryExcludeFolder(drs, DestinationPath + drinfo.Name, excludefolder) == false)
                                ret = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("MoveDirectoryExcludeFolder Error:" + ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Groups DICOM files under destinationfolder into study folders in ProcessTempFolder, then
        /// clears the temp folder of anything not named after a study key. Returns 1 when grouping
        /// succeeded and found at least one study, 3 when it succeeded but found none, and 0 when
        /// the top-level walk caught an exception.
        /// </summary>
        public static int ProcessFolder(string destinationfolder, ref Dictionary<string, string> study, ref Dictionary<string, string> series, ref Dictionary<string, string> seriesUIDMap)
        {
            DirectoryInfo di = new DirectoryInfo(destinationfolder);
            // studytemp refers to the same dictionary as study, so entries added during grouping
            // are visible through both. The lambda below uses studytemp because a C# lambda cannot
            // capture a ref parameter.
            Dictionary<string, string> studytemp = study;

            bool b = AdvancedGroupDCM(di, ref studytemp, ref series, "", ref seriesUIDMap);
            //delete unprocessed directory

            DirectoryInfo dit = new DirectoryInfo(ShareTypes.settings.ProcessTempFolder);
            DirectoryInfo[] studyfolders = dit.GetDirectories();
            // Temp subfolders whose name is not a key of the study dictionary, compared with
            // case-sensitive Equals, are emptied and removed by Empty.
            IEnumerable<DirectoryInfo> ds = studyfolders.Where(d => !studytemp.Keys.Any(p => p.Equals(d.Name)));
            foreach (DirectoryInfo folder in ds)
            { 
                ProcessData.Empty(folder.FullName);
            }

            //delete unprocessed file
            string[] files = System.IO.Directory.GetFiles(ShareTypes.settings.ProcessTempFolder);

            // The grouping only places files in study subfolders, so any file directly in the temp
            // root is deleted here. The attribute reset lets read-only files be removed.
            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            study = studytemp;
            if (b)
            {
                if (study.Count > 0)
                    return 1; //success
                else
                    return 3;
            }
            else
                return 0; //fail
        }

        /// <summary>
        /// Turns each study entry into a PatientInfoClass and each of its series entries into a
        /// SeriesClass by splitting the pipe-joined strings built in GroupDCMByStudySeriesUID. A
        /// study value needs at least eight fields (MRN, name, DOB, sex, accession, modality,
        /// description, date), otherwise the index lookups throw. Returns 1 whenever it completes
        /// without throwing.
        /// </summary>
        public static int LaunchUploadPanel(string sendToServerFoldername, string destinationfolder, ref Dictionary<string, string> study, ref Dictionary<string, string> series)
        {
            DirectoryInfo di = new DirectoryInfo(destinationfolder);
            BindingList<PatientInfoClass> lispatient = new BindingList<PatientInfoClass>();
            BindingList<SeriesClass> seriesInfo = new BindingList<SeriesClass>();
            foreach (string studyUID in study.Keys)
            {
                string value = study[studyUID];
                string[] mrnname = value.Split('|');
                PatientInfoClass pinfo = new PatientInfoClass();
                pinfo.StudyUID = studyUID;
                pinfo.MRN = mrnname[0];
                string name = mrnname[1];
                pinfo.Name = name;
                // Names are split on carets: "A^B^C" gives LastName A, FirstName B and MI C, and
                // missing parts become empty strings.
                string[] arrstr = name.Split('^');
                pinfo.LastName = arrstr.Length >= 1 ? arrstr[0] : "";
                pinfo.FirstName = arrstr.Length >= 2 ? arrstr[1] : "";
                pinfo.MI = arrstr.Length >= 3 ? arrstr[2] : "";
                string dob = mrnname[2];
                // An eight-character date such as "19800102" is reformatted to "1980-01-02"; a
                // value of any other length, including an empty one, is kept unchanged.
                if (dob.Length == 8)
                {
                    dob = string.Format("{0}-{1}-{2}", dob.Substring(0, 4), dob.Substring(4, 2), dob.Substring(6, 2));
                }
                pinfo.DOB = dob;
                pinfo.Sex = mrnname[3];
                pinfo.Temfolder = Path.Combine(ShareTypes.settings.ProcessTempFolder, studyUID, sendToServerFoldername);

                pinfo.Subfolder = studyUID;
                pinfo.Selected = false;
                pinfo.GenerateNewPatientID = true;
                pinfo.Accession = mrnname[4];
                pinfo.Modality = mrnname[5];
                pinfo.DESC = mrnname[6];
                // Entries with an empty MRN or study key are not listed. StudyDate, set after Add,
                // still reaches the listed object because it is the same reference.
                if (pinfo.MRN != string.Empty && pinfo.StudyUID != string.Empty)
                {
                    lispatient.Add(pinfo);
                }
                string studydate = mrnname[7];
                if(studydate.Length == 8)
                {
                    studydate = string.Format("{0}-{1}-{2}", studydate.Substring(0, 4), studydate.Substring(4, 2), studydate.Substring(6, 2));
                }
                pinfo.StudyDate = studydate;

                // series part
                IEnumerable<string> serieslists = series.Keys.Select(item => new { item = item, serieskeypart = item.Split('\\')[0] }).Where(d => d.serieskeypart.Split('|')[0].Equals(studyUID)).Select(d => d.item);
                foreach (string serieskey in serieslists)
                {
                    SeriesClass sinfo = new SeriesClass();
                    string[] ss = serieskey.Split('\\');
                    sinfo.StudyUID = studyUID;
                    // ss[0] is "study|SOPClassUID", so its second pipe field is the SOP class UID.
                    // ss[1] is the short series index from seriesUIDMap, not the DICOM series UID.
                    sinfo.SOPUID = ss[0].Split('|')[1];
                    sinfo.seriesUID = ss[1];
                    string seriesdetails = series[serieskey]; //example: serie|3
                    string[] arr = seriesdetails.Split('|');
                    sinfo.seriesDesc = arr[0];
                    sinfo.DCMNumber = arr[1];
                    // IsStatic is true for every SOP class except the three matched in
                    // IsDynamicImage.
                    sinfo.IsStatic = IsDynamicImage( sinfo.SOPUID) ? false : true;
                    if (sinfo.StudyUID != string.Empty)
                    {
                        seriesInfo.Add(sinfo);
                    }
                }
            }

            return 1;
        }


        /// <summary>
        /// Matches the SOP class UID against three fixed values by exact ordinal string equality,
        /// so surrounding whitespace prevents a match and a null argument throws.
        /// </summary>
        public static bool IsDynamicImage(string sopClassUID)
        {
            if (sopClassUID.Equals("1.2.840.10008.5.1.4.1.1.12.1") || sopClassUID.Equals("1.2.840.10008.5.1.4.1.1.3.1")
                || sopClassUID.Equals("1.2.840.10008.5.1.4.1.1.6.1"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Copies sourcefolder into destinationfolder with overwrite, skipping excludefolder, then
        /// deletes every non-DICOM file from the copy unless the settings mark the source as coming
        /// from the DICOM dashboard. Returns false only if the copy fails; errors during deletion
        /// propagate as exceptions.
        /// </summary>
        public static bool ProcessDCM(string sourcefolder, string destinationfolder, string excludefolder)
        {
            if (!ProcessData.CopyDirectoryExcludeFolder(sourcefolder, destinationfolder, true, excludefolder))
                return false;
            if (!ShareTypes.settings.isFromDicomDashboard)
            {
                DirectoryInfo di = new DirectoryInfo(destinationfolder);
                DeleteNonDCMFile(di);
            }
            return true;
        }
        /// <summary>
        /// Runs only the non-DICOM cleanup, on a folder that is already in place.
        /// </summary>
        public static void ProcessDCM(string destinationfolder)
        {
            DirectoryInfo di = new DirectoryInfo(destinationfolder);
            DeleteNonDCMFile(di);
        }
        /// <summary>
        /// Writes a request INI file into tmpfolder, named from the user and a time-stamped folder
        /// name, with one SaveSectionValue call per key under the Request section.
        /// </summary>
        public static void writeTXT(string tmpfolder, string MRN, string Source, string MRNPrefix, string AccPrefix, bool GenerateNewPatientID,
            string folder, string subfolder, string name, string DOB, string sex, string accession, bool IsStatic,string MRNSuffix,string AccSuffix)
        {
            object iLock = new object();
            lock(iLock)
            {
                string msecond = DateTime.Now.ToString("ffff");
                string mS = DateTime.Now.ToString("HHmmss");
                // The last three characters of folder are replaced by ".HHmmss.ffff" from the
                // current clock: folder "STUDY001" at 13:45:01 with ten-thousandths 1234 becomes
                // "STUDY.134501.1234". A folder shorter than three characters makes Substring
                // throw.
                string realfolder = folder.Substring(0, folder.Length - 3) + "." + mS + "." + msecond;
                string txtfilename = tmpfolder + "\\" + ShareTypes.settings.UserName + "_" + realfolder + ".INBOX";
                // The Folder key is built from folder as passed, plus subfolder when one is given,
                // not from realfolder. So the INI file name carries the time stamp but the Folder
                // value does not.
                string foldername = string.IsNullOrEmpty(subfolder) ? folder : folder + "\\" + subfolder;
                ReadWriteINIfile.SaveSectionValue("Request", "Password", ShareTypes.settings.PassWord, txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "Folder", @"C:\JalmetixCloud\Dropbox\" + ShareTypes.settings.UserName + "\\" + foldername, txtfilename);
                // Only the part of OWNER before the first pipe is written;
                // GroupDCMByStudySeriesUID puts the same part in front of study keys.
                ReadWriteINIfile.SaveSectionValue("Request", "Owner", ShareTypes.settings.OWNER.Split('|')[0], txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "AccountID", ShareTypes.settings.UserName, txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "MRN", MRN, txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "FullName", name, txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "DOB", DOB, txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "Sex", sex, txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "Source", Source, txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "Accession", accession, txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "MRNPrefix", MRNPrefix, txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "AccPrefix", AccPrefix, txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "GenerateNewPatientID", GenerateNewPatientID.ToString(), txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "MultiFrame", (IsStatic == true ? "0" : "1"), txtfilename); // 0 for static, 1 for dynamic
                ReadWriteINIfile.SaveSectionValue("Request", "ImagePacking", "pwpk", txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "MRNSuffix", MRNSuffix, txtfilename);
                ReadWriteINIfile.SaveSectionValue("Request", "AccSuffix", AccSuffix, txtfilename);
            }
        }

        /// <summary>
        /// Recursively deletes every file that Dicom.isDicom rejects, plus any file whose full path
        /// contains DICOMDIR in any letter case. Because the whole path is checked, every file
        /// inside a folder whose name contains DICOMDIR is removed as well. If listing the files
        /// fails, that folder and all its subfolders are skipped.
        /// </summary>
        public static void DeleteNonDCMFile(DirectoryInfo root)
        {
            FileInfo[] files = null;
            DirectoryInfo[] subDirs = null;
            // First, process all the files directly under this folder 
            try
            {
                files = root.GetFiles("*.*");
            }
            catch
            {
            }

            if (files != null)
            {

                foreach (FileInfo fi in files)
                {
                    if (!Dicom.isDicom(fi.FullName) || fi.FullName.ToUpper().Contains("DICOMDIR"))
                    {
                        // Clearing attributes first lets read-only files be deleted. A failed
                        // delete throws out of the whole walk.
                        File.SetAttributes(fi.FullName, FileAttributes.Normal);
                        File.Delete(fi.FullName);
                    }
                }
                // Now find all the subdirectories under this directory.
                subDirs = root.GetDirectories();

                foreach (DirectoryInfo dirInfo in subDirs)
                {
                    // Resursive call for each subdirectory.
                    DeleteNonDCMFile(dirInfo);
                }
            }
        }

        /// <summary>
        /// Packs every file in the tree in place, passing the same path as input and output to
        /// ExternFunctions.pqr_PackDcmForCloud. A return code other than 1 only shows a message,
        /// and processing continues with the result still true. False comes from a failing
        /// subfolder or from an exception, which stops the walk at that level.
        /// </summary>
        public static bool CompressDCMFileByQRC(DirectoryInfo root)
        {
            bool ret = true;
            try
            {
                FileInfo[] files = null;
                DirectoryInfo[] subDirs = null;
                // First, process all the files directly under this folder 
                files = root.GetFiles("*.*");

                if (files != null)
                {
                    foreach (FileInfo fi in files)
                    {
                        // Attributes are reset so that a read-only file can be rewritten in place.
                        File.SetAttributes(fi.FullName, FileAttributes.Normal);
                        int code = ExternFunctions.pqr_PackDcmForCloud(fi.FullName, fi.FullName);
                        if (code != 1)
                            MessageBox.Show("pqr_PackDcmForCloud error code:" + code);
                    }
                    // Now find all the subdirectories under this directory.
                    subDirs = root.GetDirectories();

                    foreach (DirectoryInfo dirInfo in subDirs)
                    {
                        // Resursive call for each subdirectory.
                        if (CompressDCMFileByQRC(dirInfo) == false)
                            ret = false;
                    }
                }
                return ret;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Reads one file's DICOM elements and returns the folder it should move to,
        /// ProcessTempFolder\studyKey\seriesIndex\SOPClassUID, updating the three dictionaries on
        /// the way; an empty string means the file is skipped. studyDic maps a study key to
        /// pipe-joined patient and study fields. seriesDic maps "studyKey|SOPClassUID\seriesIndex"
        /// to "description|count".
        /// </summary>
        static string GroupDCMByStudySeriesUID(FileInfo fi, ref Dictionary<string, string> studyDic, ref Dictionary<string, string> seriesDic, ref Dictionary<string, string> seriesUIDMap)
        {
            List<string> elements = new List<string>();
            Dicom.isDicom(fi.FullName, ref elements);
            // With no elements there is nothing to group, so the file is skipped and left where it
            // is.
            if (elements.Count == 0)
                return string.Empty;
            string vr, value, tag;
            string SOPClassUID = string.Empty;
            string Modality = string.Empty;
            string filename = string.Empty;
            string MRN = string.Empty;
            string Name = string.Empty;
            string DOB = string.Empty;
            string Sex = string.Empty;
            string Desc = string.Empty;
            string DATE = string.Empty;
            string Accession = string.Empty;
            string SeriesUID = string.Empty;
            string SeriesDesc = @"SERIES";
            foreach (string element in elements)
            {
                // Each element string is split into tag, VR and value. Only the tags handled below
                // are kept, and a repeated tag overwrites the earlier value.
                ExtractStrings(element, out vr, out value, out tag);
                switch (tag)
                {
                    case "00080016":
                        SOPClassUID = value;
                        break;
                    case "00100010":
                        Name = value.ConvertUnicodeToANSI();
                        break;
                    case "00100020":
                        MRN = value;
                        break;
                    case "00100030":
                        DOB = value;
                        break;
                    case "00100040":
                        Sex = value;
                        break;
                    case "00080020":
                        DATE = value;
                        break;
                    case "00080050":
                        Accession = value;
                        break;
                    case "00080060":
                        Modality = value;
                        break;
                    case "00081030":
                        Desc = value;
                        break;
                    case "0020000D": //composite of account ID + studyUID
                        // The study key joins the account part of OWNER and the study UID with
                        // "~": owner "A12|X" and study "1.2.3" give "A12~1.2.3". This key is also
                        // the study folder's name.
                        filename = ShareTypes.settings.OWNER.Split('|')[0] + "~" + value;
                        break;
                    case "0020000E":
                        SeriesUID = value;
                        if (!seriesUIDMap.ContainsKey(SeriesUID))
                        {
                            // Each new series UID gets a short index made of "0" and the current
                            // map count: the first is "00", the tenth "09", the eleventh "010".
                            // The map is updated even if the file is rejected later, and indexes
                            // stay unique for as long as the caller keeps passing the same map.
                            seriesUIDMap.Add(SeriesUID, "0" + seriesUIDMap.Count);
                        }
                        break;
                    case "0008103E":
                        // An empty series description falls back to "SERIES", the same value used
                        // when the tag is absent.
                        SeriesDesc = string.IsNullOrEmpty(value) ? "SERIES" : value;
                        break;
                    default:
                        break;
                }
            }
            //returns string.Empty if dicom image is invalid
            if (string.IsNullOrEmpty(MRN) || string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(SOPClassUID))
            {
                return string.Empty;
            }
            string foldername = string.Empty;

            // The study key comes from file content, so the resolved study folder must stay inside
            // ProcessTempFolder. A study UID containing "\..\.." segments would resolve outside
            // it, and the file is skipped.
            if (!IsInsideFolder(Path.Combine(ShareTypes.settings.ProcessTempFolder, filename), ShareTypes.settings.ProcessTempFolder))
            {
                return string.Empty;
            }

            // handling studyDic
            if (!studyDic.ContainsKey(filename))
            {
                string StudyStr = MRN + "|" + Name + "|" + DOB + "|" + Sex + "|" + Accession + "|" + Modality + "|" + Desc + "|" + DATE;
                studyDic.Add(filename, StudyStr);
                // create study folder
                foldername = Path.Combine(ShareTypes.settings.ProcessTempFolder, filename);
                if (!Directory.Exists(foldername))
                    Directory.CreateDirectory(foldername);
            }
            else
            {
                foldername = Path.Combine(ShareTypes.settings.ProcessTempFolder, filename);
            }

            // handling seriesDic
            string serieskey = filename + @"|" + SOPClassUID + @"\" + seriesUIDMap[SeriesUID];
            if (!seriesDic.ContainsKey(serieskey))
            {
                string seriesfolder = Path.Combine(foldername, seriesUIDMap[SeriesUID]);
                string sopfolder = Path.Combine(seriesfolder, SOPClassUID);
                // The SOP class UID is also file content and becomes a folder name, so it gets the
                // same containment check against its series folder.
                if (!IsInsideFolder(sopfolder, seriesfolder))
                {
                    return string.Empty;
                }

                // A new series starts with count 1, and the count tracks how many files have been
                // grouped into it.
                string SerieStr = SeriesDesc + @"|1";
                seriesDic.Add(serieskey, SerieStr);
                // create series folder

                foldername = sopfolder;
                if (!Directory.Exists(foldername))
                    Directory.CreateDirectory(foldername);
            }
            else
            {
                // A repeat file increments the stored count, so "SERIES|3" becomes "SERIES|4", and
                // the description is taken from this file. Convert.ToUInt16 throws past 65535, and
                // AdvancedGroupDCM catches that as a failed walk.
                int index = Convert.ToUInt16(seriesDic[serieskey].Split('|')[1]) + 1;
                string SerieStr = SeriesDesc + @"|" + index;
                seriesDic[serieskey] = SerieStr;

                //proper foldername
                string studystr = serieskey.Split('\\')[0];
                string seriesstr = serieskey.Split('\\')[1];
                string studyfilename = studystr.Split('|')[0];
                string orgSOPClassUID = studystr.Split('|')[1];
                string foldername1 = Path.Combine(ShareTypes.settings.ProcessTempFolder, studyfilename);
                string foldername2 = Path.Combine(foldername1, seriesstr);
                foldername = Path.Combine(foldername2, orgSOPClassUID);
            }
            return foldername;
        }

        /// <summary>
        /// Resolves both paths to absolute form and tests, case-insensitively, that path lies under
        /// baseFolder. Adding one separator to the base stops a sibling such as "C:\Temp2" from
        /// passing as inside "C:\Temp", and the base itself without a trailing separator does not
        /// count as inside. An empty base stands for the current directory.
        /// </summary>
        private static bool IsInsideFolder(string path, string baseFolder)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Walks root depth-first, moving every groupable file into the folder
        /// GroupDCMByStudySeriesUID picks and naming it IMAGE_nn.pwpk. An exception shows a message
        /// and returns false from the call where it occurred. The return values of the recursive
        /// calls are ignored, so a failure inside a subfolder does not change the result
        /// ProcessFolder sees.
        /// </summary>
        public static bool AdvancedGroupDCM(DirectoryInfo root, ref Dictionary<string, string> studyDic, ref Dictionary<string, string> seriesDic, string dirname, ref Dictionary<string, string> seriesUIDMap)
        {
            try
            {
                FileInfo[] files = null;
                DirectoryInfo[] subDirs = null;
                // First, process all the files directly under this folder 
                files = root.GetFiles("*.*");

                if (files != null)
                {
                    foreach (FileInfo fi in files)
                    {
                        string foldername = GroupDCMByStudySeriesUID(fi, ref studyDic, ref seriesDic, ref seriesUIDMap);
                        if (!string.IsNullOrEmpty(foldername))
                        {
                            string imagename = "IMAGE_";
                            // The number is the count of files already in the target folder: 0
                            // gives IMAGE_00, 9 gives IMAGE_09, 12 gives IMAGE_12. The folder is
                            // counted twice per file, and a file whose computed name already
                            // exists is left in place.
                            if (FileNumber(foldername) < 10)
                                imagename += "0" + FileNumber(foldername);
                            else
                                imagename += "" + FileNumber(foldername);
                            string fullname = foldername + @"\" + imagename + ".pwpk";
                            if (!File.Exists(fullname))
                                fi.MoveTo(fullname);
                        }
                    }
                    // Now find all the subdirectories under this directory.
                    subDirs = root.GetDirectories();

                    foreach (DirectoryInfo dirInfo in subDirs)
                    {
                        bool isStudyFolder = false;
                        // Subfolders named exactly like a trimmed study key are skipped, so study
                        // folders already built in the temp folder are not walked again when the
                        // walk reaches them.
                        foreach (string dd in studyDic.Keys)
                        {
                            string names = dd.Trim();
                            if (names.Equals(dirInfo.Name))
                            {
                                isStudyFolder = true;
                                break;
                            }
                        }
                        if (!isStudyFolder)
                        {
                            // dirname accumulates nested folder names joined by "_", so root\a\b
                            // is visited with "a" and then "a_b".
                            if (!string.IsNullOrEmpty(dirname))
                                AdvancedGroupDCM(dirInfo, ref studyDic, ref seriesDic, dirname + "_" + dirInfo.Name, ref seriesUIDMap);
                            else
                                AdvancedGroupDCM(dirInfo, ref studyDic, ref seriesDic, dirInfo.Name, ref seriesUIDMap);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("error:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts only the files directly in folder, not those in subfolders. A missing folder
        /// makes GetFiles throw.
        /// </summary>
        public static int FileNumber(string folder)
        {
            int index = 0;
            DirectoryInfo di = new DirectoryInfo(folder);
            FileInfo[] fi = di.GetFiles("*.*");
            foreach (FileInfo x in fi)
            {
                index++;
            }
            return index;
        }

        /// <summary>
        /// Zips inputfoldername recursively into outputzipname with SharpZipLib's FastZip; the null
        /// filter includes every file.
        /// </summary>
        public static void DoCompress(string outputzipname, string inputfoldername)
        {
            ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
            bool recurse = true;
            string filter = null;
            fz.CreateZip(outputzipname, inputfoldername, recurse, filter);
        }

        /// <summary>
        /// Uploads strFile in chunks of sizeOfEachFile bytes through UserServiceProxy.DataUpload,
        /// starting after currentChunk so that an interrupted upload can continue. foldername is
        /// filled on first use and saved encrypted in DalsaTro.ini, and MergeFiles later removes
        /// it. Returns false when stopSending is set or an exception occurs. When sender is given,
        /// it must be a BackgroundWorker that reports progress.
        /// </summary>
        public static bool SendFiles(string strFile, string serverFolder, int currentChunk, ref string foldername, object sender)
        {
            FileInfo fileinfo = new FileInfo(strFile);
            long filesize = fileinfo.Length;
            // A 200000-byte file gives 200000 / 65535 ≈ 3.05, truncated to 3; because 3.05 % 10 is
            // not zero, the count becomes 4, and the last chunk holds 3395 bytes. The result goes
            // into the static filenumber, which every call shares.
            double chunks = (double)filesize / sizeOfEachFile;
            filenumber = (int)chunks;
            if (chunks % 10 != 0)
                filenumber++;

            if (string.IsNullOrEmpty(foldername)) //not foldername available yet
            {
                // Without a server folder, the name is the current time formatted as
                // yyyyMMddHHmmssFFF.
                if (!string.IsNullOrEmpty(serverFolder))
                    foldername = serverFolder;
                else
                    foldername = DateTime.Now.ToString("yyyyMMddHHmmssFFF");
                string encp = CryptorEngine.Encrypt(foldername, true);
                ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "folderName", encp, Functions.GetWinTempPath() + @"DalsaTro.ini");
            }

            try
            {
                if (stopSending == true)
                    return false;
                using (FileStream fs = new FileStream(strFile, FileMode.Open, FileAccess.Read))
                {
                    // Continuing skips the bytes already sent: with currentChunk 2, reading starts
                    // at byte 131070 and the loop sends chunk 3 onward.
                    if (currentChunk > 0)
                        fs.Seek(currentChunk * sizeOfEachFile, SeekOrigin.Begin);
                    for (int i = currentChunk + 1; i <= filenumber; i++)
                    {
                        if (stopSending == true)
                            return false;

                        string basename = Path.GetFileNameWithoutExtension(strFile);
                        string extname = Path.GetExtension(strFile);
                        // Each chunk is trimmed to the bytes actually read and uploaded as
                        // basename.NNNNN.ext.tmp, so chunk 3 of scan.dcm becomes
                        // scan.00003.dcm.tmp.
                        byte[] chunk = new byte[sizeOfEachFile];
                        int read = fs.Read(chunk, 0, sizeOfEachFile);
                        if (read > 0)
                        {
                            Array.Resize(ref chunk, read);
                            string fn = basename + "." + i.ToString().PadLeft(5, '0') + extname + ".tmp";
                            UserServiceProxy.DataUpload(foldername, fn, chunk);
                        }
                        if (sender != null)
                            (sender as BackgroundWorker).ReportProgress((int)(100d / filenumber * i), null);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("error :" + ex.Message);
                return false;
            }
            // A stop requested after the last chunk still turns the result into false.
            return stopSending == true ? false : true;
        }

        /// <summary>
        /// Asks the server to merge the chunks uploaded to foldername, and only an exact "OK" reply
        /// counts as success. Only then are the folderName and SendChunk entries removed from
        /// DalsaTro.ini, so after a failed merge they stay in place.
        /// </summary>
        public static bool MergeFiles(string foldername)
        {
            string reply = UserServiceProxy.Merge(foldername);
            if (!reply.Equals("OK"))
            {
                return false;
            }
            ReadWriteINIfile.DeleteSectionValue(ShareTypes.settings.DATA_TRANSFER, "folderName", Functions.GetWinTempPath() + @"DalsaTro.ini");
            ReadWriteINIfile.DeleteSectionValue(ShareTypes.settings.DATA_TRANSFER, "SendChunk", Functions.GetWinTempPath() + @"DalsaTro.ini");
            return true;
        }

        /// <summary>
        /// Deletes a folder tree bottom-up, clearing subfolders before files. The folder itself is
        /// kept when it equals DataTempFolder, ProcessTempFolder or UnProcessedFileTempFolder by
        /// exact string comparison, so those roots are emptied rather than removed; a trailing
        /// backslash or different letter case defeats the match. An exception silently ends the
        /// current level while parent levels carry on.
        /// </summary>
        public static void Empty(string foldername)
        {
            if (!Directory.Exists(foldername))
                return;
            try
            {
                foreach (string d in Directory.GetDirectories(foldername))
                {
                    Empty(d);
                }
                foreach (string f in Directory.GetFiles(foldername))
                {
                    File.SetAttributes(f, FileAttributes.Normal);
                    File.Delete(f);
                }
                if (!foldername.Equals(ShareTypes.settings.DataTempFolder) && !foldername.Equals(ShareTypes.settings.ProcessTempFolder)
                    && !foldername.Equals(ShareTypes.settings.UnProcessedFileTempFolder))
                {
                    Directory.Delete(foldername);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Empties a tree like Empty, but any folder whose path contains excludeFolder as a
        /// substring keeps its files and is not deleted. Folders below it contain the same
        /// substring and are kept too. A missing folder throws inside the try and is ignored.
        /// </summary>
        public static void EmptyExclude(string foldername, string excludeFolder)
        {

            try
            {
                foreach (string d in Directory.GetDirectories(foldername))
                {

                    EmptyExclude(d, excludeFolder);

                }
                if (!foldername.Contains(excludeFolder))
                {
                    foreach (string f in Directory.GetFiles(foldername))
                    {
                        File.SetAttributes(f, FileAttributes.Normal);
                        File.Delete(f);
                    }
                }
                if (!foldername.Equals(ShareTypes.settings.DataTempFolder) && !foldername.Equals(ShareTypes.settings.ProcessTempFolder) && !foldername.Contains(excludeFolder))
                {
                    // A parent that still holds an excluded child is not empty, so
                    // Directory.Delete throws and the catch leaves the parent in place.
                    Directory.Delete(foldername);

                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The per-user Run key of Windows under HKEY_CURRENT_USER; values there name programs
        /// started at logon.
        /// </summary>
        const string RUN_LOCATION = @"Software\Microsoft\Windows\CurrentVersion\Run";

        // Add specified value to the registry and set to run assembly location 
        public static void SetAutoStart(string keyName, string assemblyLocation)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RUN_LOCATION))
                rk.SetValue(keyName, assemblyLocation);
        }

        /// <summary>
        /// Reports enabled only when the value exists and equals assemblyLocation exactly, letter
        /// case and quoting included. A value that is not a string makes the cast throw.
        /// </summary>
        public static bool IsAutoStartEnabled(string keyName, string assemblyLocation)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(RUN_LOCATION);
            if (rk == null) return false;
            Object regvalue = rk.GetValue(keyName);
            rk.Close();
            string value = regvalue == null ? null : (string)regvalue;
            if (value == null)
                return false;
            return value == assemblyLocation;
        }

        // Remove the specific registry after un-autostart the app
        public static void UnSetAutoStart(string keyName)
        {
            // The false argument makes deleting an absent value do nothing instead of throwing.
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RUN_LOCATION))
                rk.DeleteValue(keyName, false);
        }

        /// <summary>
        /// Returns the connection state from ExternFunctions.InternetGetConnectedState and discards
        /// the flags it reports.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            int Desc;
            return ExternFunctions.InternetGetConnectedState(out Desc, 0);
        }
        /// <summary>
        /// Splits an element string whose first eight characters are the tag and whose "//" marker
        /// is followed by "VR: value". For example, "00100020 ... //LO: 12345" gives tag
        /// "00100020", vr "LO" and value "12345". The value starts after the first colon, so it may
        /// contain colons itself. A string without "//" or a later ":", or shorter than eight
        /// characters, throws ArgumentOutOfRangeException.
        /// </summary>
        public static void ExtractStrings(string element, out string vr, out string value, out string tag)
        {
            int Position;
            Position = element.IndexOf("//");
            string prefix = element.Substring(0, Position);
            tag = element.Substring(0, 8);
            string suffix = element.Substring(Position + 2);
            Position = suffix.IndexOf(":");
            vr = suffix.Substring(0, Position).Trim();
            value = suffix.Substring(Position + 1).Trim();
        }

        /// <summary>
        /// Moves everything in root into root\Uploaded\&lt;timestamp&gt;, a new folder for each
        /// call, leaving Uploaded itself out so that earlier batches are not moved again. CD
        /// sources are left alone and report success.
        /// </summary>
        public static bool MoveToUploadedFolder(string root, bool isCD)
        {
            try
            {
                if (!isCD)
                {
                    string uploaded_rootfolder = Path.Combine(root, "Uploaded");
                    if (!Directory.Exists(uploaded_rootfolder))
                        Directory.CreateDirectory(uploaded_rootfolder);
                    string strdt = DateTime.Now.ToString("yyyyMMddHHmmssFFF");
                    string child_folder = Path.Combine(uploaded_rootfolder, strdt);
                    if (!Directory.Exists(child_folder))
                        Directory.CreateDirectory(child_folder);
                    // Passing uploaded_rootfolder as the exclusion also keeps the walk out of the
                    // new child folder, which lies inside it.
                    return MoveDirectoryExcludeFolder(root, child_folder, uploaded_rootfolder);
                }
                else //if the folder is from CD, do nothing
                    return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Recursively sets the last write time to dt. With exclude false, this applies to files
        /// whose time equals dt_other exactly; with exclude true, it applies to all other files. An
        /// exception shows a message and returns false from that level, and the results of
        /// subfolder calls are ignored.
        /// </summary>
        public static bool SetTimeStampForFolderFiles(DirectoryInfo root, DateTime dt, DateTime dt_other, bool exclude = false)
        {
            FileInfo[] files = null;
            DirectoryInfo[] subDirs = null;
            try
            {
                // First, process all the files directly under this folder 
                files = root.GetFiles("*.*");
                if (files != null)
                {

                    foreach (FileInfo fi in files)
                    {
                        if(exclude)
                        {
                            if(DateTime.Compare(fi.LastWriteTime,dt_other) != 0)
                             File.SetLastWriteTime(fi.FullName, dt);
                        }
                        else
                        {
                            if (DateTime.Compare(fi.LastWriteTime, dt_other) == 0)
                                File.SetLastWriteTime(fi.FullName, dt);
                        }
                    }
                    // Now find all the subdirectories under this directory.
                    subDirs = root.GetDirectories();

                    foreach (DirectoryInfo dirInfo in subDirs)
                    {
                        // Resursive call for each subdirectory.
                        SetTimeStampForFolderFiles(dirInfo, dt, dt_other, exclude);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in SetTimeStampForFolderFiles:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares drive.Name exactly, and a root name has the form "D:\", so "D:" or "d:\" never
        /// matches. A drive that is not ready is skipped.
        /// </summary>
        public static bool IsDriveReady(string drivename)
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                if (drive.IsReady)
                {
                    // To detect the optical drive
                    if (drive.Name.Equals(drivename))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the encrypted Login entry from DalsaTro.ini in the Windows temp path and decrypts
        /// it.
        /// </summary>
        public static string ReadLoginString()
        {
            string loginstr = ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "Login", Functions.GetWinTempPath() + @"DalsaTro.ini");
            return CryptorEngine.Decrypt(loginstr, true);
        }

        /// <summary>
        /// The stored string must have exactly four ';'-separated fields, passed as user, password
        /// and server. A fourth field of "0", or any other field count, skips the login and returns
        /// false. loginStr receives the decrypted string either way.
        /// </summary>
        public static bool Login(ref string loginStr)
        {
            bool retb = false;
            loginStr = ReadLoginString();
            if (!string.IsNullOrEmpty(loginStr))
            {
                string[] arrstr = loginStr.Split(';');
                if (arrstr.Length == 4 && arrstr[3] != "0")
                {
                    retb = Login(arrstr[0],arrstr[1],arrstr[2]);
                }
            }
            return retb;
        }
        /// <summary>
        /// ServerIP and the service base address are set before the call, so they change even when
        /// the login fails. Only on success are the user name, password and OWNER stored in
        /// settings; the part of OWNER before '|' later prefixes study keys and request files. Any
        /// exception counts as a failed login.
        /// </summary>
        public static bool Login(string username, string password, string URL)
        {
            bool login = false;
            ShareTypes.AppUserCredentail credentials = new ShareTypes.AppUserCredentail();
            credentials.UserName = username;
            credentials.Password = password;
            credentials.ServerIP = URL;
            ShareTypes.settings.ServerIP = credentials.ServerIP;
            ShareTypes.settings.BaseAddressUrl = @"https://" + ShareTypes.settings.ServerIP + "/JalmetixDataService/dataTransfer";
            try
            {
                ShareTypes.ServiceStatus sret = UserServiceProxy.Login(credentials);
                if (!sret.Success)
                {
                    login = false;
                }
                else
                {
                    login = true;
                    ShareTypes.settings.UserName = credentials.UserName;
                    ShareTypes.settings.PassWord = credentials.Password;
                    ShareTypes.settings.OWNER = sret.Owner; //actually this value is the Account ID, not Account Hospital
                }
            }
            catch
            {
                login = false;
            }
            return login;
        }

        /// <summary>
        /// Loads two encrypted switches from DalsaTro.ini. A missing run-on-startup entry keeps the
        /// current setting, while a missing listener entry defaults to true. Only the exact text
        /// "True" enables either switch.
        /// </summary>
        public static void ReadINI()
        {
            string Prefix = Functions.GetWinTempPath();
            string filename = Prefix + @"DalsaTro.ini";
            
            string str = ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "Start On Startup", filename);
            string strh = CryptorEngine.Decrypt(str, true);
            if (!string.IsNullOrEmpty(strh))
            {
                ShareTypes.settings.bRunOnStartup = strh.Equals("True") ? true : false;
            }

            string str1 = ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "Start Listener", filename);
            string strh1 = CryptorEngine.Decrypt(str1, true);
            if (!string.IsNullOrEmpty(strh1))
            {
                ShareTypes.settings.bStartListener = strh1.Equals("True") ? true : false;
            }
            else
                ShareTypes.settings.bStartListener = true;
        }

        /// <summary>
        /// Sets DataTempFolder from the encrypted Default Work Folder entry. When that entry is
        /// missing or empty, it uses a DalsaTro folder in the user profile, creating it if needed.
        /// </summary>
        public static void getDefaultFolder()
        {
            string Prefix = Functions.GetWinTempPath();
            string filename = Prefix + @"DalsaTro.ini";

            string str = ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "Default Work Folder", filename);
            string strh = CryptorEngine.Decrypt(str, true);
            if (!string.IsNullOrEmpty(strh))
            {
                ShareTypes.settings.DataTempFolder = strh;
            }
            else
            {
                //if not specify it set a default one
                string userProfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                string dalsaTro = userProfile + "\\DalsaTro";
                if (!Directory.Exists(dalsaTro))
                {
                    Directory.CreateDirectory(dalsaTro);
                }
                ShareTypes.settings.DataTempFolder = dalsaTro;
            }
        }
        /// <summary>
        /// Returns the last IPv4 address of the local host, since later matches overwrite earlier
        /// ones, or "?" when there is none. "InterNetwork" is the name of
        /// AddressFamily.InterNetwork.
        /// </summary>
        public static string GetIPAddress()
        {
            System.Net.IPHostEntry host;
            string localIP = "?";
            host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            foreach (System.Net.IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    localIP = ip.ToString();
                }
            }
            return localIP;
        }

        /// <summary>
        /// Chunk size in bytes that SendFiles uses for reading, seeking and counting chunks.
        /// </summary>
        private static int sizeOfEachFile = 65535;
        /// <summary>
        /// Chunk count of the file SendFiles is sending. It is static, so each call overwrites it.
        /// </summary>
        private static int filenumber = 0;
        /// <summary>
        /// Setting this to true stops SendFiles before its next chunk. Nothing in this class resets
        /// it, so it stays in effect for later calls until it is cleared.
        /// </summary>
        public static bool stopSending = false;
    }

}
