/*
 * Holds one project's settings: identity and folder, export flags and XLSX columns, file-name
 * format ids, vertical reference datum, time type, hub credentials and the merge option. The
 * constructor starts every project on the datum with the fixed default id looked up from
 * VerticalReferenceDatumController. Equality is field by field through operator ==, which Equals
 * and != reuse, and CopyValueFrom copies the same set of fields. The XLSX column list keeps no
 * duplicates when columns are added through AddExportXlsxColumn.
 */
using System;
using System.Collections.Generic;


namespace DiverOffice.BL
{
    public class Project
    {
        private const int DEFAULTVERTICALREFERENCEDATUMID = 5100;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Project()
        {
            // The datum is looked up by the default id and wrapped in a new VerticalReferenceDatum
            // built from that entry.
            VerticalReferenceDatum = new VerticalReferenceDatum(VerticalReferenceDatumController.GetInstance().AllVerticalReferenceDatum[DEFAULTVERTICALREFERENCEDATUMID]);        
        }

        public static int DefaultVerticalReferenceDatumID
        {
            get { return DEFAULTVERTICALREFERENCEDATUMID; }
        }

        public static bool operator ==(Project lProject, Project rProject)
        {	// lProject == rProject
            // Casting to Object makes these null checks compare references, rather than calling
            // this operator again recursively.
            if ((Object)lProject == null && (Object)rProject == null)
            {
                return true;
            }
            if ((Object)lProject == null)
            {
                return false;
            }
            if ((Object)rProject == null)
            {
                return false;
            }
            if (lProject.ProjectName != rProject.ProjectName)
            {
                return false;
            }
            if (lProject.ProjectID != rProject.ProjectID)
            {
                return false;
            }
            if (lProject.ProjectFolder != rProject.ProjectFolder)
            {
                return false;
            }
            if (lProject.ExportOnDownload != rProject.ExportOnDownload)
            {
                return false;
            }
            
            if (lProject.ExportCSV != rProject.ExportCSV)
            {
                return false;
            }            

            if (lProject.ExportDAT != rProject.ExportDAT)
            {
                return false;
            }

            if (lProject.ExportMON != rProject.ExportMON)
            {
                return false;
            }

            if (lProject.ExportNITG != rProject.ExportNITG)
            {
                return false;
            }

            if (lProject.ExportXLSX != rProject.ExportXLSX)
            {
                return false;
            }

            // The two loops check that every column of each list is contained in the other, so
            // order and repeat counts are ignored. For example, [A, B] equals [B, A], and [A, A,
            // B] equals [A, B].
            foreach (XlsxExportColumn column in lProject.XlsxColumns)
            {
                if (!rProject.XlsxColumns.Contains(column))
                    return false;
            }

            foreach (XlsxExportColumn column in rProject.XlsxColumns)
            {
                if (!lProject.XlsxColumns.Contains(column))
                    return false;
            }

            if (lProject.FileNameFormatID1 != rProject.FileNameFormatID1)
            {
                return false;
            }
            if (lProject.FileNameFormatID2 != rProject.FileNameFormatID2)
            {
                return false;
            }
            if (lProject.FileNameFormatID3 != rProject.FileNameFormatID3)
            {
                return false;
            }
            // Both datums are dereferenced here, so a project whose VerticalReferenceDatum was set
            // to null throws NullReferenceException.
            if (lProject.VerticalReferenceDatum.ID != rProject.VerticalReferenceDatum.ID)
            {
                return false;
            }
            if (lProject.ProjectTimeType != rProject.ProjectTimeType)
            {
                return false;
            }
            // DiverHubPassword is a byte array, so != here compares array references, not their
            // contents.
            if (lProject.DiverHubPassword != rProject.DiverHubPassword)
            {
                return false;
            }
            if (lProject.DiverHubProject != rProject.DiverHubProject)
            {
                return false;
            }
            if (lProject.DiverHubUid != rProject.DiverHubUid)
            {
                return false;
            }
            if (lProject.DiverHubUsername != rProject.DiverHubUsername)
            {
                return false;
            }
            if (lProject.DiverHubFtpUsername != rProject.DiverHubFtpUsername)
            {
                return false;
            }
            if (lProject.DiverHubFtpPassword != rProject.DiverHubFtpPassword)
            {
                return false;
            }
            if (lProject.MergeTimeSeriesOption != rProject.MergeTimeSeriesOption)
            {
                return false;
            }
            return true;
        }

        public static bool operator !=(Project lProject, Project rProject)
        {	// lProject != rProject
            return (!(lProject == rProject));
        }

        public override bool Equals(System.Object obj)
        {	// Delegate to operator==
            // A non-null obj of another type makes the cast throw InvalidCastException; a null obj
            // reaches operator == and gives false.
            return this == (Project)obj;
        }

        public bool CopyValueFrom(Project project)
        {
            // On null input nothing is changed and false is returned; otherwise every field used
            // by operator == is assigned and true is returned.
            if (project == null)
            {
                return false;
            }
            this.ProjectName = project.ProjectName;
            this.ProjectID = project.ProjectID;
            this.ProjectFolder = project.ProjectFolder;
            this.ExportOnDownload = project.ExportOnDownload;
            this.ExportCSV = project.ExportCSV;
            this.ExportDAT = project.ExportDAT;
            this.ExportMON = project.ExportMON;

            this.ExportNITG = project.ExportNITG;
            this.ExportXLSX = project.ExportXLSX;
            // A new list is built, so later adds or clears on either project's column list do not
            // affect the other; the column elements themselves are the same values.
            this.ExportColumnsXLSX = new List<XlsxExportColumn>(project.ExportColumnsXLSX);

            this.FileNameFormatID1 = project.FileNameFormatID1;
            this.FileNameFormatID2 = project.FileNameFormatID2;
            this.FileNameFormatID3 = project.FileNameFormatID3;
            // The datum is rebuilt through the VerticalReferenceDatum constructor instead of
            // sharing the source's reference.
            this.VerticalReferenceDatum = new VerticalReferenceDatum(project.VerticalReferenceDatum);
            this.ProjectTimeType = project.ProjectTimeType;
            this.DiverHubPassword = project.DiverHubPassword;
            this.DiverHubProject = project.DiverHubProject;
            this.DiverHubUid = project.DiverHubUid;
            this.DiverHubUsername = project.DiverHubUsername;
            this.DiverHubFtpUsername = project.DiverHubFtpUsername;
            this.DiverHubFtpPassword = project.DiverHubFtpPassword;
            this.MergeTimeSeriesOption = project.MergeTimeSeriesOption;
            return true;
        }

        public override int GetHashCode()
        {
            // Returns Object's reference-based hash, which is not derived from the fields that
            // operator == compares.
            return base.GetHashCode();
        }

        /// <summary>
        /// Id. Name and Folder.
        /// </summary>
        public int ProjectID { get; set; }

        public string ProjectFolder { get; set; }

        /// <summary>
        /// Export settings
        /// </summary>
        public bool ExportOnDownload { get; set; }

        public int FileNameFormatID1 { get; set; }

        public int FileNameFormatID2 { get; set; }

        public int FileNameFormatID3 { get; set; }

        public string ProjectName { get; set; }

        public bool ExportMON { get; set; }

        public bool ExportDAT { get; set; }

        public bool ExportNITG { get; set; }

        public bool ExportCSV { get; set; }

        public bool ExportXLSX { get; set; }

        /// <summary>
        /// The setter is private, so outside code changes the list only through
        /// AddExportXlsxColumn, ClearXlsxColumns, or by mutating the returned list.
        /// </summary>
        public List<XlsxExportColumn> ExportColumnsXLSX { get; private set; } = new List<XlsxExportColumn>();

        public void AddExportXlsxColumn(XlsxExportColumn column)
        {
            // Skips a column already present by ==, so each column appears at most once and the
            // order of first insertion is kept.
            if (!ExportColumnsXLSX.Exists(a => a == column)) // If it doesnt exist in our list
            {
                ExportColumnsXLSX.Add(column);
            }
        }

        public void ClearXlsxColumns()
        {
            ExportColumnsXLSX.Clear();
        }

        public List<XlsxExportColumn> XlsxColumns
        {
            // Returns the same list instance as ExportColumnsXLSX, so changes made through either
            // property are visible through both.
            get { return ExportColumnsXLSX; }
        }

        public VerticalReferenceDatum VerticalReferenceDatum { get; set; }

        public ProjectTimeType ProjectTimeType { get; set; }

		public string DiverHubUid { get; set; }

		public string DiverHubProject { get; set; }

		public string DiverHubUsername { get; set; }

        public Byte[] DiverHubPassword { get; set; }

		public string DiverHubFtpUsername { get; set; }

		public string DiverHubFtpPassword { get; set; }

        public MergeTimeSeries MergeTimeSeriesOption { get; set; }
    }
}
