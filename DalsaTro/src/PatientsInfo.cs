/*
 * Shows the studies found in a chosen folder of DICOM files and documents, lets the user pick
 * series and set source, prefix, suffix and static or dynamic per study, then packs and uploads
 * them. loadData turns ProcessData's study and series dictionaries into mediaPatient and
 * mediaSeries, which feed the two grids. Activating a study row runs activeStudy, which sets
 * m_patientinfoKey; the combo, text box and radio handlers then write user edits into the study
 * found by that key, and the series grid's edits reach mediaSeries through CellChanged.
 * btnPost_Click writes per-study text files, removes unselected series, zips ProcessTempFolder and
 * starts a BackgroundWorker whose completion handler reports the outcome through iExit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls.Events;
using FenviBex.Common;
using FenviBex.Utils;

using static SharedLibraries.ShareTypes;
using DalsaTro.AppClass;

namespace DalsaTro
{
    /// <summary>
    /// Interaction logic for PatientsInfo.xaml
    /// </summary>
    
    public partial class PatientsInfo:Window
    {
        /// <summary>
        /// The PatientsInfo.xaml to display the basic information before uploading
        /// after selecting the study foler or DCMs un the media foler.
        /// 1) The folders may contain multiple patients.  The information to be displayed in the grid
        ///    for user to select when more than one patient contained in the foler.
        /// 2) A grid shows the patients' information, highlighted by red when the patient is found on the server.
        /// 3) The series grid displays the series of the selected study.
        /// </summary>

        #region  member variables
        private DirectoryInfo m_rootDir;

        //list of patient(one childfolder iscorrespondly to one study)

        private BindingList<PatientInfoClass> mediaPatient;
        
        /// <summary>
        /// Every series and document of every loaded study, built by loadData. This list, not the
        /// grid's copies, decides what btnPost_Click keeps, moves or deletes.
        /// </summary>
        private BindingList<SeriesClass> mediaSeries;
        /// <summary>
        /// Copies of the active study's mediaSeries entries made by getSeriesSource. It is replaced
        /// whenever another study becomes active.
        /// </summary>
        private BindingList<SeriesClass> SeriesForGrid;

        /// <summary>
        /// Created and wired in PatientInfo_Loaded, so btnPost_Click and btnCancel_Click depend on
        /// the window having loaded first.
        /// </summary>
        private System.ComponentModel.BackgroundWorker m_worker;
        /// <summary>
        /// Set by DRP_Loaded the first time it meets the row matching mediaPatient[0], so the
        /// automatic selection of that row happens once per window.
        /// </summary>
        private bool bHighlighted  = false;
        /// <summary>
        /// Row last loaded, clicked or activated in the patient grid. The edit handlers do not use
        /// it; they look the study up through m_patientinfoKey.
        /// </summary>
        private PatientInfoClass SelectedStudyRecord;
        /// <summary>
        /// Server matches per study, keyed as MRN-LastName-DOB-Accession-StudyUID. DRP_Loaded fills
        /// it so activeStudy can skip a second GetDBdata call for a study already queried.
        /// </summary>
        private Dictionary<string, List<SharedLibraries.ShareTypes.Patient>> jalmetixPatientList = new Dictionary<string, List<SharedLibraries.ShareTypes.Patient>>();

        /// <summary>
        /// Given to the constructor. It names the subfolder in each study's Temfolder, is passed to
        /// writeTXT and SendFiles, and identifies the upload to CancelDataUpload.
        /// </summary>
        private string m_sendToServerFoldername = string.Empty;
        /// <summary>
        /// Set just before the worker starts; worker_DoWork sends this zip and
        /// worker_RunWorkerCompleted deletes it after a successful upload.
        /// </summary>
        private string outputzipname = string.Empty;
        /// <summary>
        /// Key of the study being edited, in the same format as the jalmetixPatientList keys. While
        /// it is empty, getPatientRecord returns null and the edit handlers change nothing.
        /// </summary>
        private string m_patientinfoKey = string.Empty;
        /// <summary>
        /// Outcome of the window: worker_DoWork sets it on the worker thread,
        /// worker_RunWorkerCompleted on an exception, btnCancel_Click to cancel and the DONE click
        /// to success. It is public, so code holding the window can read it after closing.
        /// </summary>
        public settings.sendState iExit=  settings.sendState.success;

        /// <summary>
        /// Set true only when the session had expired and the re-login failed, just before the
        /// window closes itself.
        /// </summary>
        public bool  bExpired;

        /// <summary>
        /// Filled by ProcessFolder: each study UID maps to a '|' separated record that loadData
        /// reads as MRN, name, DOB, sex, accession, modality, description and study date.
        /// </summary>
        private Dictionary<string, string> study = new Dictionary<string, string>();
        /// <summary>
        /// Filled by ProcessFolder with keys shaped studyUID|SOPUID\seriesUID and values shaped
        /// description|count.
        /// </summary>
        private Dictionary<string, string> series = new Dictionary<string, string>();
        /// <summary>
        /// Passed to ProcessFolder by reference and cleared with the other two dictionaries on each
        /// new selection.
        /// </summary>
        private Dictionary<string, string> seriesUIDMap = new Dictionary<string, string>();

        #endregion

        #region Constructor
        public PatientsInfo()
        {
            InitializeComponent();

            // Both lists exist before any handler runs, so the Count checks and getPatientRecord
            // never meet a null list.
            mediaPatient = new BindingList<PatientInfoClass>();
            mediaSeries = new BindingList<SeriesClass>();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the window and the lists are created before
        /// the folder name is stored.
        /// </summary>
        public PatientsInfo(string sendToServerFoldername )
            : this()
        {
            try
            {
                m_sendToServerFoldername = sendToServerFoldername;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Initialize PatientInfo error:" + ex.Message);
            }
        }

        #endregion


        #region Event




        /// <summary>
        /// Runs once as the window loads. It checks the session and fetches the source list,
        /// restores the position, removes an old zip, wires the worker, fills the source combo and,
        /// in listener mode, loads the data at once.
        /// </summary>
        private void PatientInfo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // OWNER holds '|' separated values; its first value is the modality passed to
                // every service call here.
                string modality = settings.OWNER.Split('|')[0];

                ServiceResult<List<string>> sourcelist = UserServiceProxy.GetSourcedata(modality, SharedLibraries.ShareTypes.settings.UserName);
                if (!sourcelist.Status.Success)
                {
                    // Only an "Expired" failure starts a re-login. After a successful login the
                    // modality and the source list are fetched again; any other failure carries on
                    // with whatever Result the first call returned.
                    if (sourcelist.Status.Message.Equals("Expired"))
                    {
                        string loginStr = "";
                        if (AppClass.ProcessData.Login(ref loginStr) == false)
                        {
                            System.Windows.MessageBox.Show("Re-login failed.", "Warning",
                                                           MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            bExpired = true;
                            this.btnPost.IsEnabled = false;
                            this.Close();
                            return;
                        }
                        else
                        {
                            modality = settings.OWNER.Split('|')[0];
                            sourcelist = UserServiceProxy.GetSourcedata(modality,
                            SharedLibraries.ShareTypes.settings.UserName);
                        }

                    }
                }

                LoadLayout();
                // btnPost_Click builds the zip under this same name, so one left from an earlier
                // run is removed before anything new is packed.
                string tempname = settings.TEMPPATH + "DalsaTro_00_IMAGE.ZIP";
                // Up to 100 attempts with no wait between them. The loop ends after the first
                // successful delete or as soon as no file is there; an exception from File.Delete
                // simply moves on to the next attempt.
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        if (File.Exists(tempname))
                        {
                            File.Delete(tempname);
                            break;
                        }
                        else
                            break;
                    }
                    catch
                    {
                    }
                }

                // Cancellation is enabled for btnCancel_Click's CancelAsync, and progress
                // reporting feeds worker_ProgressChanged and the progress bar.
                m_worker = new System.ComponentModel.BackgroundWorker();
                m_worker.WorkerSupportsCancellation = true;
                m_worker.WorkerReportsProgress = true;
                m_worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
                m_worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                m_worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(worker_ProgressChanged);

             
                UserServiceProxy.GetMrnPrefix(modality, SharedLibraries.ShareTypes.settings.UserName);
                UserServiceProxy.GetAccPrefix(modality, SharedLibraries.ShareTypes.settings.UserName);

                this.comboSource.ItemsSource = sourcelist.Result;

                // In listener mode the files are already in DataTempFolder, so Select is hidden and
                // the data loads at once. Upload stays off if no patient was found.
                if (SharedLibraries.ShareTypes.settings.isDicomListener)
                {
                    btnSelect.Visibility = Visibility.Hidden;
                    loadData(SharedLibraries.ShareTypes.settings.DataTempFolder);
                    if (this.mediaPatient.Count == 0)
                    {
                        btnPost.IsEnabled = false;
                    }
                }
                else
                {
                    // Outside listener mode Upload stays off until btnSelect_Click has loaded at
                    // least one patient.
                    this.btnPost.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only the position is restored, from SettingsINI.UploadPanelSizeClass;
        /// PatientsInfo_Closed writes Top and Left under the Upload Panel section of DalsaTro.ini.
        /// </summary>
        private void LoadLayout()
        {
            SettingsINI.UploadPanelSizeClass objUploadPanelSizeClass = new SettingsINI.UploadPanelSizeClass();
            this.Top = objUploadPanelSizeClass.top;
            this.Left = objUploadPanelSizeClass.left;
        }

        private void PatientsInfo_Closed(object sender, EventArgs e)
        {
            string inipath = FenviBex.Common.Functions.GetWinTempPath() + "DalsaTro.ini";
            // The window position is stored under Upload Panel Top and Left in DalsaTro.ini in the
            // Windows temp folder.
            ReadWriteINIfile.SaveSectionValue("Upload Panel", "Top", this.Top.ToString(), inipath);
            ReadWriteINIfile.SaveSectionValue("Upload Panel", "Left", this.Left.ToString(), inipath);

            // Cleared on every close, whatever the outcome of the upload.
            settings.bUploadOpen = false;
            if (SharedLibraries.ShareTypes.settings.isDicomListener)
            {
                // In listener mode the fixed ScpCache folder on drive C is emptied when the window
                // closes, on success and on cancel alike.
                DirectoryInfo dir = new DirectoryInfo("C:\\JalmetixOnline\\ScpCache\\");
                FenviBex.Common.Functions.Empty(dir);
            }
        }

        /// <summary>
        /// Shows or hides the labels and text boxes of the server match panel as one group.
        /// activeStudy and DRP_Loaded show it only when the server returned a patient.
        /// </summary>
        private void ShowHideJalmetixServerInfo(Visibility v) {
            JalmetixServer.Visibility = v;
            JalmetixMRN.Visibility = v;
            JalmetixSex.Visibility = v;
            JalmetixDOB.Visibility = v;
            JalmetixLN.Visibility = v;
            JalmetixFN.Visibility = v;
            JalmetixMI.Visibility = v;
            txtDOB.Visibility = v;
            txtMRN.Visibility = v;
            txtfirstname.Visibility = v;
            txtlastname.Visibility = v;
            txtMI.Visibility = v;
            txtSex.Visibility = v;
        }

        /// <summary>
        /// Runs for each row presenter of the patient grid as it loads. It queries the server for
        /// that study, caches the answer, tags matched rows Red and, for the row equal to the first
        /// study in mediaPatient, fills the panels and makes it the active, selected study once.
        /// </summary>
        private void DRP_Loaded(object sender, RoutedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.DataRecordPresenter drp = sender as Infragistics.Windows.DataPresenter.DataRecordPresenter;
            DataRecord record = drp.Record as DataRecord;


            // Record types other than DataRecord carry no PatientInfoClass, so they are skipped
            // before the cast.
            if (record.RecordType.ToString() != "DataRecord")
            {
                return;
            }

            PatientInfoClass data = (PatientInfoClass)record.DataItem;
            this.SelectedStudyRecord = data;
            try
            {
                List<SharedLibraries.ShareTypes.Patient> plist = new List<SharedLibraries.ShareTypes.Patient>();
                // A null result leaves plist empty; a result whose Result is null makes plist
                // null, which the null check below covers.
                ServiceResult<List<SharedLibraries.ShareTypes.Patient>> retobj = UserServiceProxy.GetDBdata(data.MRN, data.Name, data.DOB, data.Sex);
                if( retobj != null )
                {
                    plist = retobj.Result;
                }
                string key = data.MRN + "-" + data.LastName + "-" + data.DOB + "-" + data.Accession + "-" + data.StudyUID;
                // The first list cached for a key stays. A later load of the same row queries the
                // server again but does not replace the cached entry.
                if (!jalmetixPatientList.ContainsKey(key))
                {
                    jalmetixPatientList.Add(key, plist);
                }
                if (plist != null && plist.Count > 0)
                {
                    int index = record.Index;
                    // The Tag value Red marks rows whose patient was found on the server, so they
                    // can be shown highlighted.
                    xamDataGrid_Records.Records[index].Tag = "Red";
                    
                    // A server match turns off GenerateNewPatientID, the flag writeTXT later
                    // receives for this study; loadData starts every study with it true.
                    data.GenerateNewPatientID = false;

                    // Only the row matching the first study by MRN and Name fills the server panel
                    // here; other rows fill it when activated through activeStudy.
                    if (data.MRN.Equals(mediaPatient[0].MRN) && data.Name.Equals(mediaPatient[0].Name))
                    {
                        this.txtDOB.Text = plist[0].Birthdate;
                        this.txtMRN.Text = plist[0].MRN;
                        this.txtfirstname.Text = plist[0].FirstName;
                        this.txtlastname.Text = plist[0].LastName;
                        this.txtMI.Text = plist[0].MI;
                        this.txtSex.Text = plist[0].Sex;
                    }
                }
                else if (data.MRN.Equals(mediaPatient[0].MRN) && data.Name.Equals(mediaPatient[0].Name))
                {
                    ShowHideJalmetixServerInfo(Visibility.Hidden);
                }
                if (bHighlighted == false)
                {
                    if (data.MRN.Equals(mediaPatient[0].MRN) && data.Name.Equals(mediaPatient[0].Name))
                    {
                        bHighlighted = true;
                        this.mediaPatient[0].Selected = true;
                        data.Selected = true;
                        // The key is set before the radio buttons below change, because their
                        // Checked handlers look the study up through it.
                        this.m_patientinfoKey = data.MRN + "-" + data.LastName + "-" + data.DOB + "-" + data.Accession + "-" + data.StudyUID;
                        this.txtmediaDOB.Text = data.DOB;
                        this.txtmediaMRN.Text = data.MRN;
                        this.txtmediafirstname.Text = data.FirstName;
                        this.txtmedialastname.Text = data.LastName;
                        this.txtmediasex.Text = data.Sex;
                        this.txtmediaMI.Text = data.MI;

                        record.IsActive = true;
                      
                        // Starts true because getSeriesSource can only change it to false.
                        bool isStatic =true;
                        string StudyUID = this.mediaPatient[0].StudyUID;
                        this.SeriesForGrid = this.getSeriesSource(StudyUID, ref isStatic);
                        xamDataGrid_Series.DataSource = SeriesForGrid;
                        rbStatic.IsChecked = isStatic;
                        rbDynamic.IsChecked = !isStatic;
                        data.IsStatic = isStatic;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns copies of a study's series and reports through isStatic whether all of them are
        /// static. The flag is cleared as soon as one series is dynamic and never set true, so
        /// callers must pass true: three series with one dynamic gives false.
        /// </summary>
        private BindingList<SeriesClass> getSeriesSource(string StudyUID, ref bool isStatic) {
            var rows = from item in mediaSeries
                       where item.StudyUID.Equals(StudyUID)
                       select item;
            foreach (SeriesClass s in rows) {
                if (!s.IsStatic) {
                    isStatic = false;
                    break;
                }
            }

            // Each copy carries StudyUID, seriesUID, seriesDesc, DCMNumber, Selected and SOPUID
            // only. Its filepath and IsStatic stay at SeriesClass defaults, and edits made in the
            // grid reach mediaSeries only through xamDataGrid_Series_CellChanged.
            BindingList<SeriesClass> seriesList = new BindingList<SeriesClass>();
            foreach (SeriesClass b in rows)
            {
                SeriesClass c = new SeriesClass();
                c.StudyUID = b.StudyUID;
                c.seriesUID = b.seriesUID;
                c.seriesDesc = b.seriesDesc;
                c.DCMNumber = b.DCMNumber;
                c.Selected = b.Selected;
                c.SOPUID = b.SOPUID;
                seriesList.Add(c);
            }
            return seriesList;
        }

        /// <summary>
        /// A left click on a patient row stores its item and, only when the click lands inside a
        /// cell, makes that record the grid's active record.
        /// </summary>
        private void DRP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataRecord drData = (sender as DataRecordPresenter).DataRecord;
            PatientInfoClass data = (PatientInfoClass)drData.DataItem;
            this.SelectedStudyRecord = data;

            CellValuePresenter valuePresenter = Infragistics.Windows.Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(CellValuePresenter), false) as CellValuePresenter;
            if (drData != null && valuePresenter != null)
            {
                drData.IsActive = true;
            }
        }

        /// <summary>
        /// Carries edits from the series grid over to mediaSeries, since the grid is bound to
        /// copies and only mediaSeries is used for the upload.
        /// </summary>
        private void xamDataGrid_Series_CellChanged(object sender, CellChangedEventArgs e)
        {
            if (e.Editor == null || e.Editor.Value == null)
            {
                return;
            }

            //some variable for cell
            DataRecord row = e.Cell.Record;
            if (row == null || row.Cells == null)
            {
                return;
            }
            SeriesClass sc = (SeriesClass)row.DataItem;
            if (e.Cell.Field.Name == "Selected")
            {
                //that is not a document
                if (!string.IsNullOrEmpty(sc.seriesUID))
                {
                    // Image series are matched on StudyUID, seriesUID and SOPUID together.
                    // Documents have an empty seriesUID, so they are matched on description and
                    // SOPUID instead.
                    var rows = from item in mediaSeries
                               where item.StudyUID.Equals(sc.StudyUID) && item.seriesUID.Equals(sc.seriesUID) && item.SOPUID.Equals(sc.SOPUID)
                               select item;

                    foreach (SeriesClass s in rows)
                    {
                        s.Selected = Convert.ToBoolean(e.Editor.Value);
                    }
                }
                else
                {
                    var rows = from item in mediaSeries
                               where item.StudyUID.Equals(sc.StudyUID) && item.seriesDesc.Equals(sc.seriesDesc) && item.SOPUID.Equals(sc.SOPUID)
                               select item;

                    foreach (SeriesClass s in rows)
                    {
                        s.Selected = Convert.ToBoolean(e.Editor.Value);
                    }
                }
            }
            else if (e.Cell.Field.Name == "seriesDesc")
            {
                // Only document descriptions are carried over; a description edit on an image
                // series stays on the grid copy. The break means only the first document of the
                // study whose description equals the row's current seriesDesc is renamed.
                if (string.IsNullOrEmpty(sc.seriesUID))
                {
                    var rows = from item in mediaSeries
                               where item.StudyUID.Equals(sc.StudyUID) && item.seriesDesc.Equals(sc.seriesDesc)
                               select item;
                    foreach (SeriesClass s in rows)
                    {
                        s.seriesDesc = e.Editor.Value.ToString();
                        break;
                    }
                }
            }
        }

        ///when click "Upload" button, the document files are copied with renamed file names.
        private void renameDocumentFiles()
        {
            // Copies each selected document (empty seriesUID) from its filepath into its study
            // folder under a numbered name made from its current, possibly edited, description.
            // Example: count 7, description REPORT and extension .pdf give
            // DOCUMENT_07_REPORT.pdf.pwpk in ProcessTempFolder\StudyUID.
            try
            {
                var rows = from item in mediaSeries
                           where string.IsNullOrEmpty(item.seriesUID) && item.Selected
                           select item;

                foreach (SeriesClass s in rows)
                {
                    string filename = s.filepath;
                    string extension = Path.GetExtension(filename);
                    int lastSeparator = filename.LastIndexOf('\\');
                    // A path with no backslash, or with one only at position 0, is skipped and not
                    // copied.
                    if (lastSeparator > 0)
                    {
                        string seriesDesc = s.seriesDesc;
                        string studypath = System.IO.Path.Combine(settings.ProcessTempFolder, s.StudyUID);
                        // The number is whatever FileNumber returns for the study folder. Counts
                        // below 10 get a leading zero; 10 and above are written as they are.
                        int count = AppClass.ProcessData.FileNumber(studypath);
                        string destination = "DOCUMENT_";
                        if (count < 10)
                            destination = destination + "0" + count;
                        else
                            destination = destination + count;
                        destination = studypath + "\\" + destination + "_" + seriesDesc + extension + ".pwpk";

                        // The copy does not overwrite. If the target name already exists,
                        // File.Copy throws and the catch ends the loop, so later documents are not
                        // copied.
                        File.Copy(filename, destination);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error in Renaming Documents:" + ex.Message);
            }
        }
        /// <summary>
        /// Activating a patient row loads its study into the editors through activeStudy and tags
        /// the row Red when the server has a match.
        /// </summary>
        private void xamDataGrid_Records_RecordActived(object sender, RecordActivatedEventArgs e)
        {
            if (e.Record.RecordType.ToString() == "DataRecord")
            {
                DataRecord dataRecord = e.Record as DataRecord;

                if (dataRecord != null)
                {
                    SelectedStudyRecord = (PatientInfoClass)dataRecord.DataItem;
                    bool bFound = activeStudy(SelectedStudyRecord);
                    if (bFound)
                    {
                        int index = dataRecord.Index;
                        xamDataGrid_Records.Records[index].Tag = "Red";
                    }
                }
            }
        }

        /// <summary>
        /// Makes p the study being edited and fills the media panel, source, prefixes, suffixes,
        /// series grid, static choice and server panel from it. It returns whether the server has a
        /// matching patient. m_patientinfoKey is set first because the combo, text box and radio
        /// handlers fired below find p through it.
        /// </summary>
        private bool activeStudy(PatientInfoClass p)
        {
            bool found = false;

            m_patientinfoKey = p.MRN + "-" + p.LastName + "-" + p.DOB + "-" + p.Accession + "-" + p.StudyUID;
            this.txtmediaDOB.Text = p.DOB;
            this.txtmediaMRN.Text = p.MRN;
            this.txtmediafirstname.Text = p.FirstName;
            this.txtmedialastname.Text = p.LastName;
            this.txtmediaMI.Text = p.MI;
            this.txtmediasex.Text = p.Sex;

            // The combo is set before the prefix boxes. When the selection changes,
            // comboSource_SelectionChanged loads the source's fields into the boxes and, through
            // the TextChanged handlers, into p, before the lines below copy p's values back into
            // the boxes.
            if ( p.Source != null) {
                this.comboSource.SelectedItem = p.Source;
            }
            else {
                // Cleared first, so SelectionChanged runs for this study even when index 0 was
                // already selected.
                this.comboSource.SelectedIndex = -1;
                this.comboSource.SelectedIndex = 0;
            }

            this.MRNPrefix.Text = (p.MRNprefix == null ? "": p.MRNprefix);
            this.AccPrefix.Text = (p.ACCprefix == null ? "" : p.ACCprefix);

            this.MRNsuffix.Text = (p.MRNsuffix == null ? "" : p.MRNsuffix);
            this.AccSuffix.Text = (p.ACCsuffix == null ? "" : p.ACCsuffix);

            bool isStatic = true;
            this.SeriesForGrid = getSeriesSource(p.StudyUID, ref isStatic);
            xamDataGrid_Series.DataSource = SeriesForGrid;
            // A stored IsStatic wins over the series scan, so a choice made with the radio buttons
            // survives switching rows. A null IsStatic is filled in from the scan.
            if (p.IsStatic != null)
            {
                this.rbStatic.IsChecked = p.IsStatic;
                this.rbDynamic.IsChecked = !p.IsStatic;
            }
            else {
                this.rbStatic.IsChecked = isStatic;
                this.rbDynamic.IsChecked = !isStatic;
                p.IsStatic = isStatic;
            }
            List<SharedLibraries.ShareTypes.Patient> plist = new List<SharedLibraries.ShareTypes.Patient>();
            // The list cached by DRP_Loaded is reused; only a study not yet cached costs another
            // GetDBdata call.
            if (jalmetixPatientList.ContainsKey(m_patientinfoKey)) {
                plist = jalmetixPatientList[m_patientinfoKey];
            }
            else {
                ServiceResult<List<SharedLibraries.ShareTypes.Patient>> retobj = UserServiceProxy.GetDBdata(p.MRN, p.Name, p.DOB, p.Sex);
                if( retobj != null)
                {
                    plist = retobj.Result;
                }
            }
            if (plist == null)
            {
                plist = new List<SharedLibraries.ShareTypes.Patient>();
            }
            if (plist.Count > 0)
            {
                ShowHideJalmetixServerInfo(Visibility.Visible);
                this.txtDOB.Text = plist[0].Birthdate;
                this.txtMRN.Text = plist[0].MRN;
                this.txtfirstname.Text = plist[0].FirstName;
                this.txtlastname.Text = plist[0].LastName;
                this.txtMI.Text = plist[0].MI;
                this.txtSex.Text = plist[0].Sex;
                found = true;
            }
            else
            {
                this.txtDOB.Text = "";
                this.txtMRN.Text = "";
                this.txtfirstname.Text = "";
                this.txtlastname.Text = "";
                this.txtMI.Text = "";
                this.txtSex.Text = "";
                ShowHideJalmetixServerInfo(Visibility.Hidden);
                found = false;

            }
            // Selected is flipped, not set, on each activation, so activating the same study twice
            // leaves it unselected.
            if (p.Selected == false)
            {
                p.Selected = true;
            }
            else
            {
                p.Selected = false;
            }
            return found;
        }

        /// <summary>
        /// The radio handlers write to the study found through m_patientinfoKey and do nothing
        /// until a study is active. Setting IsChecked from code, as activeStudy does, runs them
        /// too.
        /// </summary>
        private void rbStatic_Checked(object sender, RoutedEventArgs e)
        {
            PatientInfoClass p = this.getPatientRecord();
            if (p != null) {
                p.IsStatic = true;
            }
        }
        private void rbDynamic_Checked(object sender, RoutedEventArgs e)
        {
            PatientInfoClass p = this.getPatientRecord();
            if (p != null) { 
                p.IsStatic = false;
            }
        }

        /// <summary>
        /// The four prefix and suffix boxes update the active study the same way. Assigning their
        /// Text from code, as activeStudy and comboSource_SelectionChanged do, also goes through
        /// these handlers.
        /// </summary>
        private void MRNsuffix_TextChanged(object sender, TextChangedEventArgs e)
        {
            PatientInfoClass p = this.getPatientRecord();
            if (p != null)
            {
                p.MRNsuffix = MRNsuffix.Text;
            }
        }

        private void AccSuffix_TextChanged(object sender, TextChangedEventArgs e)
        {
            PatientInfoClass p = this.getPatientRecord();
            if (p != null)
            {
                p.ACCsuffix = AccSuffix.Text;
            }
        }


        private void MRNPrefix_TextChanged(object sender, TextChangedEventArgs e)
        {
            PatientInfoClass p = this.getPatientRecord();
            if (p != null)
            {
                p.MRNprefix = MRNPrefix.Text;
            }
        }

        private void AccPrefix_TextChanged(object sender, TextChangedEventArgs e)
        {
            PatientInfoClass p = this.getPatientRecord();
            if (p != null)
            {
                p.ACCprefix = AccPrefix.Text;
            }
        }
        /// <summary>
        /// Loads the chosen source's prefix and suffix fields from the service into the boxes and
        /// stores the source name on the active study.
        /// </summary>
        private void comboSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1, set for a moment by activeStudy, means there is nothing to load.
            if (comboSource.SelectedIndex < 0)
                return;

            string source = (sender as ComboBox).SelectedItem.ToString();
            string modality = settings.OWNER.Split('|')[0];
            Source srecord = UserServiceProxy.GetSourceFields(modality, SharedLibraries.ShareTypes.settings.UserName, source).Result;
            PatientInfoClass p = this.getPatientRecord();
            
            // In both branches all four boxes are disabled, so their values come only from the
            // source record or from the study's stored values.
            if (srecord != null && srecord.source != null)
            {
                MRNPrefix.Text = srecord.mrnprefix;
                MRNPrefix.IsEnabled = false;
                AccPrefix.Text = srecord.accprefix;
                AccPrefix.IsEnabled = false;
                MRNsuffix.Text = srecord.mrnsuffix;
                AccSuffix.Text = srecord.accsuffix;
                MRNsuffix.IsEnabled = false;
                AccSuffix.IsEnabled = false;
            }
            else
            {
                MRNPrefix.Text = "";
                AccPrefix.Text = "";
                MRNsuffix.Text = "";
                AccSuffix.Text = "";
                MRNPrefix.IsEnabled = false;
                AccPrefix.IsEnabled = false;
                MRNsuffix.IsEnabled = false;
                AccSuffix.IsEnabled = false;
            }
            if (p != null)
            {
                p.Source = source;
            }
        }
        //Get the current PatientInfoClass object fames by patientinfoKey to update the 
        //user changing fields.
        private PatientInfoClass getPatientRecord() {
            // Keys are only compared whole and never split, so the dashes inside a DOB like
            // 1980-01-02 do no harm. The format must stay the same as in DRP_Loaded, activeStudy
            // and the jalmetixPatientList cache. An example key is 12345-DOE-1980-01-02-A77-S1.
            if (this.mediaPatient != null && !string.IsNullOrEmpty(this.m_patientinfoKey))
            {
                foreach (PatientInfoClass p in this.mediaPatient) {
                    string key = p.MRN + "-" + p.LastName + "-" + p.DOB + "-" + p.Accession + "-" + p.StudyUID;
                    if (key.Equals(this.m_patientinfoKey))
                    {
                        return p;
                    }
                }
            }
            return null;
        }

        #endregion

        #region load data
        ///<summary>
        ///
        /// to fill all columns of the dataGrid
        /// </summary>
        /// 
        /// the patient info list 
        ///  mediaPatient
        /// the series lists grouped by study
        ///  mediaSeries

        private void loadData(string folder = "")
        {
            // Turns the DICOM files into mediaPatient and mediaSeries. ProcessDCM prepares
            // ProcessTempFolder, then ProcessFolder fills study, series and seriesUIDMap. A result
            // of 1 means data was found, 3 means no DCMs, and anything else is shown as a
            // processing error in lblerror.
            using (WaitCursor cursor = new WaitCursor())
            {
                lblerror.Visibility = Visibility.Hidden;
                if (!string.IsNullOrEmpty(folder))
                {
                    // Listener mode passes the source folder and an "Uploaded" folder under it.
                    // The Select path has already copied files into ProcessTempFolder, so it
                    // processes only that folder.
                    if (!AppClass.ProcessData.ProcessDCM(folder, settings.ProcessTempFolder, Path.Combine(folder, "Uploaded")))
                        return;
                }
                else
                {
                    AppClass.ProcessData.ProcessDCM(settings.ProcessTempFolder);
                }
                object myLock = new Object();
                lock (myLock)
                {
                    int iResult = AppClass.ProcessData.ProcessFolder(settings.ProcessTempFolder, ref study, ref series, ref seriesUIDMap);
                    if (iResult == 1)
                    {
                        // Kept for btnPost_Click, which passes it to CompressDCMFileByQRC.
                        m_rootDir = new DirectoryInfo(settings.ProcessTempFolder);
                        foreach (string studyUID in study.Keys)
                        {
                            string tempData = study[studyUID];
                            string[] studyFields = tempData.Split('|');


                            PatientInfoClass pic = new PatientInfoClass();
                            pic.StudyUID = studyUID;
                            pic.MRN = studyFields[0];
                            string sName = studyFields[1];
                            pic.Name = sName;
                            // Names are '^' separated: DOE^JOHN^Q gives LastName DOE, FirstName
                            // JOHN and MI Q, and any missing part becomes empty.
                            string[] names = sName.Split('^');
                            pic.LastName = names.Length >= 1 ? names[0] : "";
                            pic.FirstName = names.Length >= 2 ? names[1] : "";
                            pic.MI = names.Length >= 3 ? names[2] : "";

                            string sDOB = studyFields[2];
                            // An eight-character date is read as yyyyMMdd, so 19800102 becomes
                            // 1980-01-02; any other length is kept as it is.
                            if (sDOB.Length == 8)
                            {
                                sDOB = string.Format("{0}-{1}-{2}", sDOB.Substring(0, 4), sDOB.Substring(4, 2), sDOB.Substring(6, 2));
                            }
                            pic.DOB = sDOB;
                            pic.Sex = studyFields[3];
                            // The path is ProcessTempFolder\studyUID\ followed by the folder name
                            // given to the constructor.
                            pic.Temfolder = Path.Combine(settings.ProcessTempFolder, studyUID, this.m_sendToServerFoldername);
                            pic.Subfolder = studyUID;
                            pic.Selected = false;
                            // Every study starts out asking for a new patient ID; DRP_Loaded
                            // clears this when the server has a match.
                            pic.GenerateNewPatientID = true;
                            pic.Accession = studyFields[4];
                            pic.Modality = studyFields[5];
                            pic.DESC = studyFields[6];

                            string studyDate = studyFields[7];
                            if (studyDate.Length == 8)
                            {
                                studyDate = string.Format("{0}-{1}-{2}", studyDate.Substring(0, 4), studyDate.Substring(4, 2), studyDate.Substring(6, 2));
                            }
                            pic.StudyDate = studyDate;

                            // A study is not added again when an entry with the same Accession,
                            // MRN, Name, DOB and StudyUID already exists, nor when its MRN or
                            // StudyUID is empty.
                            PatientInfoClass pinfo = mediaPatient.Where(x => x.Accession.Equals(pic.Accession) && x.MRN.Equals(pic.MRN) && x.Name.Equals(pic.Name) && x.DOB.Equals(pic.DOB) && x.StudyUID.Equals(pic.StudyUID)).FirstOrDefault();
                            if (pic.MRN != "" && pic.StudyUID != "" && pinfo == null)
                            // avoiding series without MRN or StudyUID
                            {
                                mediaPatient.Add(pic);
                            }

                            // list for all seriesheader
                            // item  - StudyList:StudyRecord:SerieRecord
                            // Study|Series:StudyUID:SeriesUID:Series description:Quantity 
                            // series key - studyUID|sopUId\SeriesUID
                            var slist = from item in series.Keys
                                        select new { item, key = item.Split('\\')[0] } into itemList
                                        where itemList.key.Split('|')[0].Equals(studyUID)
                                        select itemList.item;


                            foreach (string s in slist)
                            {
                                SeriesClass sin = new SeriesClass();


                                string[] ss = s.Split('\\');
                                sin.StudyUID = studyUID;
                                sin.SOPUID = ss[0].Split('|')[1];
                                sin.seriesUID = ss[1];

                                // The value is description|count, so CT HEAD|120 gives seriesDesc
                                // CT HEAD and DCMNumber 120.
                                string[] descs = series[s].Split('|');


                                sin.seriesDesc = descs[0];
                                // A document (no seriesUID) is the file named by its description in
                                // the study folder. The path is kept, as the description may be edited.
                                sin.filepath = Path.Combine(settings.ProcessTempFolder, studyUID, sin.seriesDesc);
                                sin.DCMNumber = descs[1];
                                // A series is static unless IsDynamicImage reports its SOPUID as
                                // dynamic; getSeriesSource later combines these flags per study.
                                sin.IsStatic = !AppClass.ProcessData.IsDynamicImage(sin.SOPUID);
                                mediaSeries.Add(sin);
                            }

                            // Rebinding runs after each study, so the grid is rebuilt once per
                            // study and ends up showing all of them.
                            BindDataSource();
                        }
                    }
                    else if (iResult == 3)
                    {
                        lblerror.Visibility = Visibility.Visible;
                        lblerror.Content = "No DCMs !";
                    }
                    else
                    {
                        lblerror.Visibility = Visibility.Visible;
                        lblerror.Content = "Error in processing files!";
                    }
                }
            }
        }

        /// <summary>
        /// Setting DataSource to null first makes the grid drop the list, so assigning the same
        /// list again rebuilds its records. The first study then becomes the active record.
        /// </summary>
        private void BindDataSource()
        {
            this.xamDataGrid_Records.DataSource = null;
            this.xamDataGrid_Records.DataSource = mediaPatient;

            if (mediaPatient.Count > 0)
                this.xamDataGrid_Records.Records[0].IsActive = true;
        }
        #endregion

        #region Buttons' click

        private void btnPost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.btnPost.Content.Equals("Upload"))
                {
                    using (WaitCursor cursor = new WaitCursor())
                    {
                        // All three buttons are off while the data is prepared; Cancel comes back
                        // on only when sending starts.
                        btnSelect.IsEnabled = false;
                        btnPost.IsEnabled = false;
                        btnCancel.IsEnabled = false;
                        this.textSend.Visibility = Visibility.Visible;
                        this.textSend.Text = "Processing Data...";
                        textSend.Refresh();
                        // Cleared so the sending code runs; btnCancel_Click sets it again to stop
                        // that code.
                        AppClass.ProcessData.stopSending = false;

                        // The order matters here. Documents are copied under their new names
                        // first, then each study's text file is written, then unselected series
                        // are removed, and only then is the tree compressed. The zip therefore
                        // holds exactly what is left in ProcessTempFolder.
                        renameDocumentFiles();
                        foreach (PatientInfoClass pinfo in mediaPatient)
                        {
                            // A study that was never activated has no IsStatic yet. It is taken
                            // from its series as activeStudy would take it, because writeTXT needs
                            // a value.
                            if (pinfo.IsStatic == null)
                            {
                                bool isStatic = true;
                                getSeriesSource(pinfo.StudyUID, ref isStatic);
                                pinfo.IsStatic = isStatic;
                            }
                            // The name goes to writeTXT rejoined with '^', with empty parts
                            // skipped: LastName DOE, an empty FirstName and MI Q give DOE^Q.
                            AppClass.ProcessData.writeTXT(Path.Combine(settings.ProcessTempFolder, pinfo.Subfolder),
                                pinfo.MRN,
                                pinfo.Source == null? "" : pinfo.Source,
                                pinfo.MRNprefix == null ? "" : pinfo.MRNprefix,
                                pinfo.ACCprefix == null ? "" : pinfo.ACCprefix,
                                pinfo.GenerateNewPatientID,
                                m_sendToServerFoldername, pinfo.Subfolder,
                                pinfo.LastName + (pinfo.FirstName == "" ? "" : "^" + pinfo.FirstName) + (pinfo.MI == "" ? "" : "^" + pinfo.MI),
                                pinfo.DOB, pinfo.Sex, pinfo.Accession,
                                pinfo.IsStatic.Value,
                                (pinfo.MRNsuffix == null ? "" : pinfo.MRNsuffix),
                                (pinfo.ACCsuffix == null ? "" : pinfo.ACCsuffix));

                            System.Threading.Thread.Sleep(100);
                        }
                        // remove series which are not selected.

                        var rows = from item in mediaSeries
                                   where item.Selected == false
                                   select item;
                        Dictionary<string, int> StudyUIDDic = new Dictionary<string, int>();
                        int folderStart = 0;
                        // Unselected image series are moved out of the upload tree. Each is copied
                        // to UnProcessedFileTempFolder\<n>0\seriesUID\SOPUID and its source folder
                        // is then emptied. Here n counts studies in the order their first
                        // unselected series is met, so the first study gets folder 00 and the
                        // second gets 10.
                        foreach (SeriesClass row in rows)
                        {
                            // Only image series are moved out; an unselected document is deleted
                            // in the else branch instead.
                            if (!string.IsNullOrEmpty(row.seriesUID))
                            {
                                if (!StudyUIDDic.Keys.Contains(row.StudyUID))
                                {
                                    StudyUIDDic.Add(row.StudyUID, folderStart++);
                                }

                                string SeriesUIDfolderPath = System.IO.Path.Combine(System.IO.Path.Combine(settings.ProcessTempFolder, row.StudyUID), row.seriesUID);
                                SeriesUIDfolderPath = System.IO.Path.Combine(SeriesUIDfolderPath, row.SOPUID);
                                DirectoryInfo uncompressedSeriesUIDFolder = new DirectoryInfo(SeriesUIDfolderPath);
                                string targetStudyPath = System.IO.Path.Combine(System.IO.Path.Combine(settings.UnProcessedFileTempFolder, StudyUIDDic[row.StudyUID] + "0"), row.seriesUID);
                                targetStudyPath = System.IO.Path.Combine(targetStudyPath, row.SOPUID);
                                // The series is copied, with extension .dcm, before its folder is
                                // emptied, so its files survive outside the zip tree.
                                AppClass.ProcessData.CopyDirectoryChangeExtension(uncompressedSeriesUIDFolder.FullName, targetStudyPath, true, ".dcm");

                                FenviBex.Common.Functions.Empty(uncompressedSeriesUIDFolder);
                            }
                            else {
                                // Deletes the document's original file from filepath. The
                                // read-only flag is cleared first because FileInfo.Delete throws
                                // on a read-only file.
                                string documentPath = row.filepath;
                                FileInfo doc = new FileInfo(documentPath);
                                doc.IsReadOnly = false;
                                doc.Delete();
                            }
                        }
                        // m_rootDir is the ProcessTempFolder set by loadData; the tree is
                        // processed there before DoCompress packs the folder into the zip name
                        // that PatientInfo_Loaded clears.
                        AppClass.ProcessData.CompressDCMFileByQRC(m_rootDir);
                        outputzipname = settings.TEMPPATH + "DalsaTro_00_IMAGE.ZIP";
                        AppClass.ProcessData.DoCompress(outputzipname, settings.ProcessTempFolder);

                        //progress bar display
                        progressBar1.Visibility = Visibility.Visible;
                        percentage.Visibility = Visibility.Visible;
                        textPer.Visibility = Visibility.Visible;
                        textPercentage.Visibility = Visibility.Visible;
                        textSend.Text = "Sending...";
                        //refresh before worker - condition in loop
                        textSend.Refresh();
                        btnCancel.IsEnabled = true;
                    }
                    // Started after the using block, so the wait cursor is gone while sending runs
                    // in the background.
                    m_worker.RunWorkerAsync();
                }
                else if (this.btnPost.Content.Equals("DONE"))
                {
                    // DONE is set only by worker_RunWorkerCompleted after a successful upload, so
                    // this branch closes with success.
                    this.iExit = settings.sendState.success;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error in Posting:" + ex.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation, then signals the stop through stopSending and the worker, waits
        /// two seconds if the worker was busy, tells the service to cancel the upload for
        /// m_sendToServerFoldername and closes with the cancel state.
        /// </summary>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            const string message =
            "Are you sure you want to cancel? Studies will have to be resent.";

            MessageBoxResult result = MessageBox.Show(message, "Information", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                // Stop progressing when ConvertFiles or SendFiles is running.
                AppClass.ProcessData.stopSending = true;
                if (m_worker.IsBusy)
                {
                    m_worker.CancelAsync();
                    System.Threading.Thread.Sleep(2000);
                }
                UserServiceProxy.CancelDataUpload(m_sendToServerFoldername);
                this.iExit = settings.sendState.cancel;
                this.Close();
            }
        }

        #endregion

        #region Worker

        /// <summary>
        /// Runs on the worker thread. Cancellation is checked once, before sending; a later stop
        /// relies on stopSending. SendFiles gets the worker as sender, and a successful send is
        /// followed by MergeFiles on the folder name it returns through foldername.
        /// </summary>
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            string foldername = "";
            if (AppClass.ProcessData.SendFiles(outputzipname, m_sendToServerFoldername, 0, ref foldername, sender))
            {
                if (AppClass.ProcessData.MergeFiles(foldername))
                    iExit = settings.sendState.success;
                else
                    iExit = settings.sendState.mergeError;
            }
            else
            {
                iExit = settings.sendState.sendError;
            }
        }
        /// <summary>
        /// Runs on the UI thread once DoWork ends, and shows the outcome kept in iExit.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // An exception in DoWork leaves iExit as it was, so the upload failed.
            if (e.Error != null)
                iExit = settings.sendState.sendError;
            if (iExit == settings.sendState.success)
            {
                this.textSend.Text = "Loading Successful...";

                // ProcessTempFolder and the zip are removed only on success. On failure the
                // prepared files remain, and Upload stays disabled as btnPost_Click left it, with
                // Cancel enabled.
                AppClass.ProcessData.Empty(settings.ProcessTempFolder);
                this.btnPost.Content = "DONE";
                this.btnPost.IsEnabled = true;
                this.btnCancel.Visibility = Visibility.Hidden;
                File.Delete(outputzipname);
                return;
            } 
            else if (iExit == settings.sendState.sendError)
            {
                this.textSend.Text = "Posting failed! Please Re-try.";
                return;
            }
            else if (iExit == settings.sendState.mergeError)
            {
                this.textSend.Text = "Merging failed! Please Re-try.";
                return;
            }
            else
            {
                this.textSend.Text= "Processing failed! Please Re-try.";
                return;
            }
        }
        /// <summary>
        /// The percentage is rounded up, so 42.3 shows as 43. At 100 the text switches to Merging
        /// while DoWork calls MergeFiles.
        /// </summary>
        private void worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.progressBar1.Value = e.ProgressPercentage;
            percentage.Text = ((int)Math.Ceiling(progressBar1.Value)).ToString();
            if ((int)this.progressBar1.Value == 100)
            {
                this.textSend.Text = "Merging...";
                textSend.Refresh();
            }
        }
        #endregion

        #region Select

        /// <summary>
        /// Replaces the loaded data with a new selection. The chosen files are copied into a new
        /// subfolder of ProcessTempFolder, the source folder is remembered, and loadData reads the
        /// copies.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            AppClass.ProcessData.getDefaultFolder();
            FileFolderDialog ffDialog = new FileFolderDialog();
            ffDialog.SelectedPath = settings.DataTempFolder;
            if (ffDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                mediaSeries.Clear();
                mediaPatient.Clear();
                // The earlier selection's studies and copies go, so only this selection is loaded.
                study.Clear();
                series.Clear();
                seriesUIDMap.Clear();
                AppClass.ProcessData.Empty(settings.ProcessTempFolder);
                // A subfolder named from the current time in yyyyMMddHHmmssFFF form; FFF drops
                // trailing zeros, so names differ in length.
                string subfoldName = System.DateTime.Now.ToString("yyyyMMddHHmmssFFF");
                string newFoldPath = Path.Combine(settings.ProcessTempFolder, subfoldName);
                Directory.CreateDirectory(newFoldPath); 
                // Paths under the shell's CD burning staging folder are redirected to the drive
                // returned by ReturnCDDrive.
                string cdBurningPath = Environment.GetFolderPath(Environment.SpecialFolder.CDBurning);
                string FolderPaths = ffDialog.SelectedPaths;
                // A null SelectedPaths means one path was chosen, either a file or a folder.
                if (FolderPaths == null)
                {
                    
                    string path = ffDialog.SelectedPath;
                    if (path.Contains(cdBurningPath))
                    {
                        string currentCd = FenviBex.Common.Functions.ReturnCDDrive();
                        path = path.Replace(cdBurningPath, currentCd);
                    }
                    // A single file is copied on its own and its folder is remembered; anything
                    // else is treated as a folder and copied whole.
                    if (!Directory.Exists(path) && File.Exists(path))
                    {
                        String fileName = Path.GetFileName(path);
                        File.Copy(path, newFoldPath + "\\" + fileName, true);
                        settings.DataTempFolder = Path.GetDirectoryName(path);
                    }
                    else
                    {
                        settings.DataTempFolder = path;
                        AppClass.ProcessData.CopyDirectory(path, newFoldPath, true);
                    }
                }
                else {

                    // A multiple selection is ';' separated. Only entries that exist as files are
                    // copied; folders in the list are ignored.
                    string[] paths = FolderPaths.Split(';');
                    string DataTempFolder = "";
                    for (int i =0; i< paths.Length; i++)
                    {
                        string path = paths[i];
                        if (File.Exists(path))
                        {
                            string fileName = Path.GetFileName(path);
                            if (path.Contains(cdBurningPath))
                            {
                                string currentCd = FenviBex.Common.Functions.ReturnCDDrive();
                                path = path.Replace(cdBurningPath, currentCd);
                            }
                            // DataTempFolder becomes the folder of the first file found. It stays
                            // "" if none of the paths is a file.
                            if (string.IsNullOrEmpty( DataTempFolder))
                                 DataTempFolder = Path.GetDirectoryName(path);

                            // Copies overwrite, so two selected files with the same name leave
                            // only the later one.
                            File.Copy(path, newFoldPath + "\\" + fileName, true);
                        }
                    }
                    settings.DataTempFolder = DataTempFolder;
                }
                this.saveFolder();
                // Called without a folder, so only the copies already placed in ProcessTempFolder
                // are processed.
                loadData();

                // Upload is turned on only when a patient was loaded; it is not turned off here
                // when nothing was.
                if (mediaPatient.Count > 0) {
                    btnPost.IsEnabled = true;
                }

            }
        }
        //Save the latest datafolder
        private void saveFolder()
        {
            // Saves the DataTempFolder that btnSelect_Click has just set.
            string inipath = FenviBex.Common.Functions.GetWinTempPath() + "DalsaTro.ini";
            // The folder path is stored encrypted under Default Work Folder in DalsaTro.ini.
            string DefaultWorkFolder = FenviBex.Utils.CryptorEngine.Encrypt(settings.DataTempFolder, true);
            FenviBex.Utils.ReadWriteINIfile.SaveSectionValue(settings.DATA_TRANSFER, "Default Work Folder", DefaultWorkFolder, inipath);
        }
        #endregion
    }
}
