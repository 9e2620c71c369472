/*
 * Wraps the data table of one unit category, adds a display-name column filled from localized
 * resources, and returns ApplicationUnit objects looked up by id or by export name. The display
 * and id column names are exposed as the display and value members for binding. Disposing releases
 * the table.
 */
using System;
using System.Data;
using System.Text;
namespace DiverOffice.BL
{
    /// <summary>
    /// One collection means one category and contains all acquisition units belongs to this category
    /// </summary>
    public class ApplicationUnitCollectionInOneCategory : IDisposable
    {
        /// <summary>
        /// The only column this class adds; the other three must already exist in the table it
        /// receives.
        /// </summary>
        private const string DISPLAYNAME = "gui_name";
        private const string EXPORTNAME = "export_name";
        private const string RESOURCENAME = "resource_name"; 
        private const string UNITID = "unit_id";
        
       public void Dispose()
       {
           if (AllUnits != null)
           {
               AllUnits.Dispose();
               AllUnits = null;
           }
       }

        /// <summary>
        /// Takes the caller's table and changes it in place. If the table already has a gui_name
        /// column, Columns.Add throws DuplicateNameException.
        /// </summary>
        public ApplicationUnitCollectionInOneCategory(DataTable dtApplicationUnitInOneCategory)
        {
            AllUnits = dtApplicationUnitInOneCategory;
            AllUnits.Columns.Add(DISPLAYNAME, typeof(String));

            foreach (DataRow row in AllUnits.Rows)
            {
                row[DISPLAYNAME] = AppStrings.ResourceManager.GetString((string)row[RESOURCENAME]);
            }
            // AcceptChanges marks the filled display names as original values, so the table shows
            // no pending edits afterwards.
            AllUnits.AcceptChanges();
           
        }

        public DataTable AllUnits
        {
            get; private set;
        }

        public String DisplayMemberInDataTable
        {
            get
            {
                return DISPLAYNAME;
            }
        }

        public String ValueMemberInDataTable
        {
            get
            {
                return UNITID;
            }
        }

        /// <summary>
        /// Linear scan that returns a new ApplicationUnit for the first row whose unit_id matches,
        /// or null when none matches; for example, asking for id 99 in a table holding ids 1 to 3
        /// gives null.
        /// </summary>
        public ApplicationUnit GetApplicationUnit(int nUnitID)
        {
            foreach (DataRow row in AllUnits.Rows)
            {
                if (nUnitID == (int)row[UNITID])
                {
                    return new ApplicationUnit((int)row[UNITID], (string)row[RESOURCENAME], (string)row[EXPORTNAME], (string)row[DISPLAYNAME]);
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan, but on export_name using C# string equality, which is ordinal and
        /// case-sensitive, so "m" does not find "M".
        /// </summary>
        public ApplicationUnit GetApplicationUnit(string unitName)
        {
            foreach (DataRow row in AllUnits.Rows)
            {
                if (unitName == (string)row[EXPORTNAME])
                {
                    return new ApplicationUnit((int)row[UNITID], (string)row[RESOURCENAME], (string)row[EXPORTNAME], (string)row[DISPLAYNAME]);
                }
            }
            return null;
        }

   }

}
