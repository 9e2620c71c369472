/*
 * Holds the choices for an export: target folder, whether uncompensated data is included, a
 * from/to time window, an advanced flag, and approved/unapproved filters with an approval enum.
 * Both constructors set the same defaults and differ only in where the folder comes from. The
 * window starts with both ends at the construction time, both approval flags start true, and the
 * enum starts at ALL. The folder setter keeps the stored path ending in a directory separator.
 */
using System;

namespace DiverOffice.BL
{
    public class ExportSettings
    {
        private string m_exportFolder =string.Empty;
        private bool m_exportUncompensated;
        private DateTime m_dateTimeFrom;
        private DateTime m_dateTimeTo;
        private bool m_advanced;
        private bool m_approved;
        private bool m_unapproved;
        private EnumExportApprovedData m_enumExportApprove;

        public  ExportSettings()
        {
            m_exportUncompensated = true;
            // Takes the default folder from the temporary project and passes it through the
            // ExportFolder setter, so the separator rule applies.
            ExportFolder = ProjectController.Instance.TempProject.ProjectFolder;
            m_advanced =  false;
            m_dateTimeFrom = DateTime.Now;
            m_dateTimeTo = DateTime.Now;
            m_approved = true;
            m_unapproved = true;
            m_enumExportApprove = EnumExportApprovedData.ALL;
        }
        public ExportSettings(string exportFolder)
        {
            m_exportUncompensated = true;
           // Goes through the setter rather than the field, so the trailing separator is added
           // here too.
           ExportFolder = exportFolder;
            m_advanced = false;
            m_dateTimeFrom = DateTime.Now;
            m_dateTimeTo = DateTime.Now;
            m_approved = true;
            m_unapproved = true;
            m_enumExportApprove = EnumExportApprovedData.ALL;
        }

        public string ExportFolder
        {
            get
            {
                return m_exportFolder ;
            }
            set
            {
                // Appends the platform separator when it is missing: on Windows "C:\Data" becomes
                // "C:\Data\" and "C:\Data\" is kept as is. An empty string makes Substring throw,
                // because the start index is -1.
                if(value.Substring(value.Length - 1, 1) != System.IO.Path.DirectorySeparatorChar.ToString()) { value = value + System.IO.Path.DirectorySeparatorChar; }
                m_exportFolder = value;
            }
        }
        public bool ExportUncompensated
        {
            get
            {
                return m_exportUncompensated;
            }
            set
            {
                m_exportUncompensated = value;
            }
        }
        public DateTime DateTimeFrom
        {
            get
            {
                return m_dateTimeFrom;
            }
            set
            {
                m_dateTimeFrom = value;
            }
        }
        public DateTime DateTimeTo
        {
            get
            {
                return m_dateTimeTo;
            }
            set
            {
                m_dateTimeTo = value;
            }
        }
        public bool Advance
        {
            get
            {
                return m_advanced;
            }
            set
            {
                m_advanced = value;
            }
        }
        public bool Approved
        {
            get
            {
                return m_approved;
            }
            set
            {
                m_approved = value;
            }
        }
        public bool Unapproved
        {
            get
            {
                return m_unapproved;
            }
            set
            {
                m_unapproved = value;
            }
        }
        public EnumExportApprovedData EnumExportApprove
        {
            get
            {
                return m_enumExportApprove;
            }
            set
            {
                m_enumExportApprove = value;
            }
        }
        
    }
}
