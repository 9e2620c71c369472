/*
 * Column names of the Projects table, as returned by GetProjectList/GetProject.
 */
namespace DiverOffice.DB
{
    /// <summary>
    /// Each constant holds the exact column name that follows its strProjectTable_ prefix. Code
    /// that reads a project DataRow through these keys stays in step with the table only while the
    /// values match the column names used in the SQL.
    /// </summary>
    public static class DataDBConsts
    {
        public const string strProjectTable_project_id = "project_id";
        public const string strProjectTable_project_name = "project_name";
        public const string strProjectTable_file_name_format_id1 = "file_name_format_id1";
        public const string strProjectTable_file_name_format_id2 = "file_name_format_id2";
        public const string strProjectTable_file_name_format_id3 = "file_name_format_id3";
        public const string strProjectTable_project_folder = "project_folder";
        public const string strProjectTable_export_on_download = "export_on_download";
        /// <summary>
        /// The export_ constants name one column per export format, alongside export_on_download
        /// and xlsx_columns.
        /// </summary>
        public const string strProjectTable_export_MON = "export_MON";
        public const string strProjectTable_export_CSV = "export_CSV";
        public const string strProjectTable_export_NITG = "export_NITG";
        public const string strProjectTable_export_XLSX = "export_XLSX";
        public const string strProjectTable_xlsx_columns = "xlsx_columns";
        public const string strProjectTable_export_DAT = "export_DAT";
        public const string strProjectTable_merge_time_series = "merge_time_series";
        public const string strProjectTable_project_time_type = "project_time_type";
        public const string strProjectTable_vertical_reference_datum_id = "vertical_reference_datum_id";
        /// <summary>
        /// The diver_hub_ constants name the columns that hold the account and project settings
        /// read together with each project row.
        /// </summary>
        public const string strProjectTable_diver_hub_username = "diver_hub_username";
        public const string strProjectTable_diver_hub_project_name = "diver_hub_project_name";
        public const string strProjectTable_diver_hub_uid = "diver_hub_uid";
        public const string strProjectTable_diver_hub_password = "diver_hub_password";
        public const string strProjectTable_diver_hub_ftp_username = "diver_hub_ftp_username";
        public const string strProjectTable_diver_hub_ftp_password = "diver_hub_ftp_password";
    }
}
