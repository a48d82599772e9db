using System;

namespace DalsaTro
{
    /// <summary>
    /// One series (or document) of a study, a row of the series grid. A series is uploaded
    /// unless its Selected box is cleared.
    /// </summary>
    public class SeriesClass
    {
        public SeriesClass()
        {
            Selected = true;
        }

        public string StudyUID { get; set; }
        public string SOPUID { get; set; }
        public string seriesUID { get; set; }
        public string seriesDesc { get; set; }
        public string DCMNumber { get; set; }
        public string filepath { get; set; }
        public bool Selected { get; set; }
        public bool IsStatic { get; set; }
    }
}
