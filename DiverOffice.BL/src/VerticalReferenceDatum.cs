/*
 * Holds vertical reference datums loaded from the database. VerticalReferenceDatumController
 * creates one collection from the data layer's datum table on the first GetInstance call. The
 * collection keeps that table and builds VerticalReferenceDatum objects on lookup by ID. Disposing
 * the controller disposes the collection and its table and clears the instance, so the next
 * GetInstance reloads from the database.
 */
using System;
using System.Data;
using DiverOffice.DB;

namespace DiverOffice.BL
{
    public class VerticalReferenceDatum
    {
        public VerticalReferenceDatum(int id, string datumName, string shortDatumName)
        {
            ID = id;
            DatumName = datumName;
            ShortDatumName = shortDatumName;
        }

        public VerticalReferenceDatum(VerticalReferenceDatum verticalReferenceDatum)
        {
            ID = verticalReferenceDatum.ID;
            DatumName = verticalReferenceDatum.DatumName;
            ShortDatumName = verticalReferenceDatum.ShortDatumName;
        }

        public int ID { get; }
        public string DatumName { get; }
        public string ShortDatumName { get; }
    }

    public class VerticalReferenceDatumCollection : IDisposable
    {
        private DataTable m_AllDatum;
        private const string ID = "vertical_reference_datum_id";
        private const string DATUMNAME = "datum_name";
        private const string SHORTDATUMNAME = "short_datum_name";

        /// <summary>
        /// Takes ownership of the table: Dispose disposes it.
        /// </summary>
        public VerticalReferenceDatumCollection(DataTable allDatum)
        {
            m_AllDatum = allDatum;
            foreach (DataRow row in allDatum.Rows)
            {
                // Where the short name differs, it is appended to the full name, so "Sea Level"
                // with short name "SL" becomes "Sea Level (SL)"; identical names are left as they
                // are.
                if (row[DATUMNAME].ToString() != row[SHORTDATUMNAME].ToString())
                {
                    row[DATUMNAME] = row[DATUMNAME]?.ToString() + string.Format(" ({0})", row[SHORTDATUMNAME]);
                }
            }
            // Accepting changes marks the renamed rows as unchanged, so they do not show as
            // pending edits.
            m_AllDatum.AcceptChanges();
        }

        public void Dispose()
        {
            if (m_AllDatum != null)
            {
                m_AllDatum.Dispose();
                m_AllDatum = null;
            }
        }

        public DataTable AllDatum
        {
            get { return m_AllDatum; }
        }

        /// <summary>
        /// These properties return column names, not datum values.
        /// </summary>
        public string DatumName
        {
            get { return DATUMNAME; }
        }

        public string ShortDatumName
        {
            get { return SHORTDATUMNAME; }
        }

        public string DatumCode
        {
            get { return ID; }
        }

        public VerticalReferenceDatum this[int id]
        {
            get
            {
                // Linear search by the ID column; each hit returns a new object built from the
                // row, and an unknown ID gives null.
                foreach (DataRow row in m_AllDatum.Rows)
                {
                    int datumId = Convert.ToInt32(row[ID]);
                    if (id == datumId)
                    {
                        // The returned name includes any short-name suffix added by the
                        // constructor.
                        return new VerticalReferenceDatum(datumId, (string)row[DATUMNAME], (string)row[SHORTDATUMNAME]);
                    }
                }
                return null;
            }
        }
    }

    public class VerticalReferenceDatumController
    {
        protected static VerticalReferenceDatumController m_verticalReferenceDatumController;

        protected VerticalReferenceDatumController()
        {
            IDataDB dataDB = DataDBController.GetInstance().IDataDB;
            AllVerticalReferenceDatum = new VerticalReferenceDatumCollection(dataDB.LoadAllVerticalReferenceDatum());
        }

        /// <summary>
        /// Creates the instance lazily, loading the datum table on the first call.
        /// </summary>
        public static VerticalReferenceDatumController GetInstance()
        {
            if (m_verticalReferenceDatumController == null)
            {
                m_verticalReferenceDatumController = new VerticalReferenceDatumController();
            }
            return m_verticalReferenceDatumController;
        }

        public VerticalReferenceDatumCollection AllVerticalReferenceDatum { get; private set; }

        /// <summary>
        /// Also clears the static instance, so a later GetInstance builds a new one.
        /// </summary>
        public void Dispose()
        {
            if (AllVerticalReferenceDatum != null)
            {
                AllVerticalReferenceDatum.Dispose();
                AllVerticalReferenceDatum = null;
            }
            m_verticalReferenceDatumController = null;
        }

        public static void DisposeInstanceIfExists()
        {
            if (m_verticalReferenceDatumController != null)
            {
                m_verticalReferenceDatumController.Dispose();
                m_verticalReferenceDatumController = null;
            }
        }
    }
}
