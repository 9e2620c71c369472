/*
 * Caches the list of projects (ID in column 0, name in column 1) in one DataTable and wraps the
 * project calls of the database layer. Callers get one shared instance through GetInstance; the
 * constructor loads the list once, and later writes go through methods that change the database
 * and then patch the cached rows, so the list follows the database without a reload.
 * RefreshInstance rereads everything. Each database call turns a DataDBException into a
 * DataBLException that carries the method name and the original message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DiverOffice.DB;
using DiverOffice.BL;

namespace DiverOffice.BL
{
    public class ProjectCollection : IDisposable
    {
        /// <summary>
        /// Shared instance returned by GetInstance; both dispose methods set it to null, so the
        /// next GetInstance builds a fresh one that reloads the list from the database.
        /// </summary>
        private static ProjectCollection projectCollection = null;
        private IDataDB db;
        /// <summary>
        /// Column 0 holds the project ID and column 1 the name, as the helpers below read them;
        /// ProjectList returns this same table, so callers holding it see every later row change.
        /// </summary>
        private DataTable dtProjectList; 

        /// <summary>
        /// Closes the database handle, drops the list and clears the shared instance; after this,
        /// this object can't serve calls because db and dtProjectList are null.
        /// </summary>
        public void Dispose()
        {
            if (db != null)
            {
                db.Dispose();
                db = null;
            }

            if (dtProjectList != null)
            {
                dtProjectList.Dispose();
                dtProjectList = null;
            }

            projectCollection = null;
        }

        /// <summary>
        /// Unlike Dispose, this leaves the database handle open and only drops the cached list and
        /// the shared reference.
        /// </summary>
        public void DisposeInstanceIfExists()
        {
            if (dtProjectList != null)
            {
                dtProjectList.Dispose();
                dtProjectList = null;
            }

            projectCollection = null;
        }

        /// <summary>
        /// Private, so instances come only from GetInstance or RefreshInstance; the list is filled
        /// at once, and a database failure surfaces as DataBLException.
        /// </summary>
        private ProjectCollection()
        {
            try
            {
                db = DataDBController.GetInstance().IDataDB;

                dtProjectList = new DataTable();
                db.GetProjectList(dtProjectList);
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("ProjectCollection.ProjectCollection()", ex.Message);
            }
        }

        /// <summary>
        /// Builds the instance on the first call and returns that same one until a dispose method
        /// clears it.
        /// </summary>
        public static ProjectCollection GetInstance()
        {
            if (projectCollection == null)
            {
                projectCollection = new ProjectCollection();
            }
            return projectCollection;
        }

        /// <summary>
        /// Always builds a new instance and rereads the list; the previous instance isn't disposed
        /// here, so anyone still holding it keeps its old table.
        /// </summary>
        public static ProjectCollection RefreshInstance()
        {
            projectCollection = new ProjectCollection();
            return projectCollection;
        }

        /// <summary>
        /// Changes the ID in the first row whose column 0 equals the old ID, then accepts the
        /// change so the row isn't left marked modified; if no row matches, nothing changes.
        /// Example: old -1 and new 12 turn the row (-1, name) into (12, name).
        /// </summary>
        private void UpdateProjectIDInProjectList(int nOldProjectID, int nNewProjectID)
        {
            foreach (DataRow dr in dtProjectList.Rows)
            {
                if (Convert.ToInt32(dr[0]) == nOldProjectID)
                {
                    dr.BeginEdit();
                    dr[0] = nNewProjectID;
                    dr.AcceptChanges();
                    break;
                }
            }
        }

        /// <summary>
        /// Inserts at position 0 so the newest project heads the list; there is no check for a
        /// duplicate ID or name, and the result is always true.
        /// </summary>
        private bool AddNewProjectIntoProjectList(Project project)
        {
            DataRow newDR = dtProjectList.NewRow();
            newDR[0] = project.ProjectID;
            newDR[1] = project.ProjectName;

            dtProjectList.Rows.InsertAt(newDR, 0);
            dtProjectList.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Removes only the first matching row; the break right after Remove keeps the foreach from
        /// going on over the changed collection. Returns true whether or not a row was found.
        /// </summary>
        private bool RemoveProjectFromProjectList(int projectID)
        {
            foreach (DataRow dr in dtProjectList.Rows)
            {
                if (Convert.ToInt32(dr[0]) == projectID)
                {
                    dtProjectList.Rows.Remove(dr);
                    dtProjectList.AcceptChanges();
                    break;
                }
            }
            return true;
        }

        public bool RenameProjectInProjectList(Project project)
        {
            // The filter expression is built from the ID's digits. When no row matches, the method
            // returns false; it only edits the cache and never the database.
            DataRow dr = dtProjectList.Select(DataDBConsts.strProjectTable_project_id + "=" + project.ProjectID.ToString()).FirstOrDefault();

            if (dr != null)
            {
                dr[DataDBConsts.strProjectTable_project_name] = project.ProjectName;
                dtProjectList.AcceptChanges();
                return true;
            }
            return false;
        }

        public DataTable ProjectList
        {
            get
            {
                return dtProjectList;
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison on column 1, so 'Well' and 'well' count as different
        /// names.
        /// </summary>
        public bool ProjectNameUsed(string strProjectName)
        {
            foreach (DataRow dr in dtProjectList.Rows)
            {
                if ((string)dr[1] == strProjectName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only touches the cache; the database row is written by SaveNewProject.
        /// </summary>
        public bool AddNewProject(Project project)
        {
            AddNewProjectIntoProjectList(project);
            return true;
        }

        public bool SaveExistingProject(Project project)
        {
            try
            {

                // Writes every stored setting for the existing ID; XLSX columns go as their enum
                // names, the time type as its integer and the merge option as its name. The result
                // is whatever the database layer returns.
                return db.SaveExistingProject(project.ProjectID, project.ProjectName, project.ProjectFolder, project.FileNameFormatID1, project.FileNameFormatID2, project.FileNameFormatID3, project.ExportOnDownload, 
                    project.ExportDAT, project.ExportMON, project.ExportCSV, project.ExportNITG, project.ExportXLSX, 
                    project.XlsxColumns.Select(x => x.ToString()).ToList(), 
                    project.VerticalReferenceDatum.ID,
                    (int)project.ProjectTimeType, project.MergeTimeSeriesOption.ToString()); 
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("ProjectCollection.SaveExistingProject(Project project)", ex.Message);
            }
        }

        public bool SaveNewProject(Project project)
        {
            try
            {
                int nProjectID = project.ProjectID;
                
                // The ID is kept before the call because SaveNewProject overwrites nProjectID with
                // the ID the database assigns.
                int nOldProjectID = nProjectID;

                // Turns each export column into its enum name, the same form SaveExistingProject
                // builds with LINQ.
                List<string> strings = new List<string>();
                foreach (XlsxExportColumn column in project.XlsxColumns)
                {
                    strings.Add(column.ToString());
                }

                db.SaveNewProject(out nProjectID, project.ProjectName, project.ProjectFolder, project.FileNameFormatID1, project.FileNameFormatID2, project.FileNameFormatID3, project.ExportOnDownload, 
                    project.ExportDAT, project.ExportMON, project.ExportCSV, project.ExportNITG, project.ExportXLSX, 
                    strings,
                    project.VerticalReferenceDatum.ID,
                    (int)project.ProjectTimeType, project.MergeTimeSeriesOption.ToString());


                // Writes the assigned ID back to the caller's project, then retags any cached row
                // that still carries the old ID.
                project.ProjectID = nProjectID;
                UpdateProjectIDInProjectList(nOldProjectID, nProjectID);

                return true;
            }
            catch (DataBaseFullDBException ex)
            {
                // A full database becomes a user-facing message with the original exception kept
                // as inner; other database failures reach the next handler and keep only their
                // message.
                throw new DataBLException(AppStrings.appMsgDatabaseFullMessage, ex);
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("ProjectCollection.SaveNewProject(Project project)", ex.Message);
            }
        }

        /// <summary>
        /// Fills the given project from the rows the database returns; with no row it returns false
        /// and leaves the project untouched. If several rows came back, the last one wins, because
        /// each pass overwrites every field.
        /// </summary>
        public bool LoadProject(Project project, int nProjectID)
        {
            try
            {
                DataTable dtProject = new DataTable();
                db.GetProject(nProjectID, dtProject);

                if (dtProject.Rows.Count == 0)
                {
                    return false;
                }

                foreach (DataRow dr in dtProject.Rows)
                {
                    project.ProjectID = nProjectID;
                    project.ProjectName = (string)dr[DataDBConsts.strProjectTable_project_name]; 
                    project.FileNameFormatID1 = (int)dr[DataDBConsts.strProjectTable_file_name_format_id1];
                    project.FileNameFormatID2 = (int)dr[DataDBConsts.strProjectTable_file_name_format_id2];
                    project.FileNameFormatID3 = (int)dr[DataDBConsts.strProjectTable_file_name_format_id3];
                    
                    project.ProjectFolder = (string)dr[DataDBConsts.strProjectTable_project_folder];
                    project.ExportOnDownload = (bool)dr[DataDBConsts.strProjectTable_export_on_download];
                    project.ExportMON = (bool)dr[DataDBConsts.strProjectTable_export_MON];
                    project.ExportCSV = (bool)dr[DataDBConsts.strProjectTable_export_CSV];
                    project.ExportNITG = (bool)dr[DataDBConsts.strProjectTable_export_NITG];

                    MergeTimeSeries mergeTimeSeriesType;
                    // TryParse leaves the default enum value when the stored text isn't a known
                    // name, so an unreadable value doesn't stop the load.
                    Enum.TryParse(dr[DataDBConsts.strProjectTable_merge_time_series].ToString(), out mergeTimeSeriesType);
                    project.MergeTimeSeriesOption = mergeTimeSeriesType;

                    // The XLSX flag is read as an integer: 0 means off and 1 means on.
                    if ((int)dr[DataDBConsts.strProjectTable_export_XLSX] == 0)
                    {
                        project.ExportXLSX = false;
                    }
                    else if ((int)dr[DataDBConsts.strProjectTable_export_XLSX] == 1)
                    {
                        project.ExportXLSX = true;
                    }
                    else
                    {
                        project.ExportXLSX = (bool)dr[DataDBConsts.strProjectTable_export_XLSX];
                    }

                    // The stored list is semicolon-separated enum names, matched
                    // case-insensitively, so 'TimeStamp;Pressure' gives two columns. An empty
                    // string leaves the list empty. An unknown name makes Enum.Parse throw an
                    // exception that the DataDBException handler doesn't catch.
                    project.XlsxColumns.Clear();
                    string xlsxColumns = (string)dr[DataDBConsts.strProjectTable_xlsx_columns];
                    if (xlsxColumns.Length > 0)
                    {
                        List<string> strings = new List<string>(xlsxColumns.Split(';'));
                        foreach (string s in strings)
                        {
                            project.XlsxColumns.Add((XlsxExportColumn)Enum.Parse(typeof(XlsxExportColumn), s, true));
                        }
                    }

                    project.ExportDAT = (bool)dr[DataDBConsts.strProjectTable_export_DAT];

                    project.ProjectTimeType = (ProjectTimeType)(int)dr[DataDBConsts.strProjectTable_project_time_type];
                    // The stored datum ID is the key into the controller's datum collection, and
                    // the project gets its own new VerticalReferenceDatum built from that entry.
                    project.VerticalReferenceDatum = new VerticalReferenceDatum(VerticalReferenceDatumController.GetInstance().AllVerticalReferenceDatum[(int)dr[DataDBConsts.strProjectTable_vertical_reference_datum_id]]);

                    project.DiverHubUsername = (string)dr[DataDBConsts.strProjectTable_diver_hub_username];

                    // Nullable DiverHub columns fall back to an empty string, so later code can
                    // read them without a DBNull check.
                    if (dr[DataDBConsts.strProjectTable_diver_hub_project_name] != DBNull.Value)
                    {
                        project.DiverHubProject = (string)dr[DataDBConsts.strProjectTable_diver_hub_project_name]; 
                    }
                    else
                    {
                        project.DiverHubProject = "";
                    }
                    project.DiverHubUid = (string)dr[DataDBConsts.strProjectTable_diver_hub_uid];
                    if (dr[DataDBConsts.strProjectTable_diver_hub_password] != DBNull.Value)
                    {
                        project.DiverHubPassword = (byte[])dr[DataDBConsts.strProjectTable_diver_hub_password];
                    }
                    else
                    {
                        // With no stored password a one-byte array is set;
                        // ProjectController.GetDiverHubPassword treats any array of length one or
                        // less as no password.
                        project.DiverHubPassword = new byte[1];
                    }

                    if (dr[DataDBConsts.strProjectTable_diver_hub_ftp_username] != DBNull.Value)
                    {
                        project.DiverHubFtpUsername = (string)dr[DataDBConsts.strProjectTable_diver_hub_ftp_username];
                    }
                    else
                    {
                        project.DiverHubFtpUsername = "";
                    }

                    if (dr[DataDBConsts.strProjectTable_diver_hub_ftp_password] != DBNull.Value)
                    {
                        project.DiverHubFtpPassword = (string)dr[DataDBConsts.strProjectTable_diver_hub_ftp_password];
                    }
                    else
                    {
                        project.DiverHubFtpPassword = "";
                    }

                }
                return true;
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("ProjectCollection.LoadProject(Project project, int nProjectID)", ex.Message);
            }
        }

        /// <summary>
        /// Deletes the dependent settings first, then the project row, then the cached row. If a
        /// database call throws, the later steps don't run and the cache keeps the row.
        /// </summary>
        public bool DeleteProject(int projectID)
        {
            try
            {
                db.DeleteDefaultBaroCompensationParameters(projectID);
                db.DeleteQuickProgramSettings(projectID);
                db.DeleteProject(projectID);
                RemoveProjectFromProjectList(projectID);
                return true;
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("ProjectCollection.DeleteProject(Project project, bool bRecordInDB)", ex.Message);
            }
        }

        public bool SaveDiverHubUsernamePassword(Project project)
        {
            try
            {
                // The password bytes are stored as they arrive; ProjectController protects them
                // before calling.
                return db.SaveDiverHubUsernamePassword(project.ProjectID, project.DiverHubUsername, project.DiverHubPassword);
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("ProjectCollection.SaveDiverHubUsernamePassword(Project project)", ex.Message);
            }

        }

        public bool SaveDiverHubProjectName(Project project)
        {
            try
            {
                return db.SaveDiverHubProjectName(project.ProjectID, project.DiverHubProject);
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("ProjectCollection.SaveDiverHubProjectName(Project project)", ex.Message);
            }
            
        }

        public bool SaveDiverHubProjectUid(Project project)
        {
            try
            {
                return db.SaveDiverHubProjectUid(project.ProjectID, project.DiverHubUid);
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("ProjectCollection.SaveDiverHubProjectUid(string diverHubUid)", ex.Message);
            }

        }

        public bool SaveDiverHubFtpCredentials(Project project)
        {
            try
            {
                return db.SaveDiverHubFtpCredentials(project.ProjectID, project.DiverHubFtpUsername, project.DiverHubFtpPassword);
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("ProjectCollection.SaveDiverHubProjectUid(string diverHubUid)", ex.Message);
            }

        }

        /// <summary>
        /// Reflects the cached table only: what was loaded plus the changes made through this
        /// class.
        /// </summary>
        public bool IsProjectListEmpty()
        {
            if (dtProjectList.Rows.Count == 0)
            {
                return true;
            }
            return false;
        }
    }
}
