/*
 * Holds one study's values as plain settable properties with no logic of their own; text fields
 * start as null, flags as false and IsStatic as null.
 */
using System;

namespace DalsaTro
{
    /// <summary>
    /// One study of the media, a row of the Upload Studies window's patient grid.
    /// </summary>
    public class PatientInfoClass
    {
        public string StudyUID { get; set; }
        public string MRN { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MI { get; set; }
        public string DOB { get; set; }
        public string Sex { get; set; }
        public string Accession { get; set; }
        public string Modality { get; set; }
        public string DESC { get; set; }
        public string StudyDate { get; set; }
        public string Temfolder { get; set; }
        public string Subfolder { get; set; }
        public bool Selected { get; set; }
        public bool GenerateNewPatientID { get; set; }
        /// <summary>
        /// Source and the four prefix and suffix properties share their names with the members of
        /// ShareTypes.Source.
        /// </summary>
        public string Source { get; set; }
        public string MRNprefix { get; set; }
        public string ACCprefix { get; set; }
        public string MRNsuffix { get; set; }
        public string ACCsuffix { get; set; }
        /// <summary>
        /// Nullable, so not yet set stays apart from true and false.
        /// </summary>
        public bool? IsStatic { get; set; }
    }
}
