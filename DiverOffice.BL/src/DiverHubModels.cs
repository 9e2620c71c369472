/*
 * Nested data classes that describe a project as exchanged with DiverHub. A project holds one
 * DataForCurrentProject, which lists monitoring points and hardware, and each of these lists its
 * own time-series records. Most scalar properties use snake_case names, while the list properties
 * use PascalCase; no class has behaviour beyond default values. Every class that owns a list
 * creates it empty in its constructor, so the lists are non-null unless a setter replaces them.
 */
using System;
using System.Collections.Generic;

namespace DiverOffice.BL
{
    public class DiverHubModels
    {
        /// <summary>
        /// The constructor does not create Data, so it stays null until it is assigned.
        /// </summary>
        public class ProjectForDiverOfficeModel
        {
            public int project_id { get; set; }

            public string project_name { get; set; }

            public DataForCurrentProject Data { get; set; }

            public ProjectForDiverOfficeModel()
            {
            }
        }

        public class DataForCurrentProject
        {
            public DataForCurrentProject()
            {
                this.MonitoringPoints = new List<MonitoringPointForDiverOfficeModel>();
                this.Hardwares = new List<HardwareForDiverOfficeModel>();
            }

            public string diver_hub_uid { get; set; }

            public string diver_hub_project_name { get; set; }

            public string diver_hub_username { get; set; }

            public string diver_hub_password { get; set; }

            public string ftp_username { get; set; }

            public string ftp_password { get; set; }

            public List<MonitoringPointForDiverOfficeModel> MonitoringPoints { get; set; }

            public List<HardwareForDiverOfficeModel> Hardwares { get; set; }
        }

        /// <summary>
        /// Links a hardware item to a project and optionally to a monitoring point;
        /// monitoring_point_id is nullable, so unassigned hardware carries null rather than 0.
        /// </summary>
        public class HardwareForDiverOfficeModel
        {
            public HardwareForDiverOfficeModel()
            {
                DataloggerInfos = new List<DataloggerInfo>();
                DataloggerInfoTs = new List<DataloggerInfoTS>();
            }

            public int hardware_id { get; set; }

            public string serial_number { get; set; }

            public string diver_location_code { get; set; }

            public int project_id { get; set; }

            public List<DataloggerInfo> DataloggerInfos { get; set; }

            public List<DataloggerInfoTS> DataloggerInfoTs { get; set; }

            public int? monitoring_point_id { get; set; }
        }

        /// <summary>
        /// ec_range and ec_type are nullable, so a record can leave them out; date_from is a
        /// non-nullable DateTime and defaults to DateTime.MinValue.
        /// </summary>
        public class DataloggerInfoTS
        {
            public int hardware_id { get; set; }

            public int sample_rate { get; set; }

            public string sample_mode { get; set; }

            public int? ec_range { get; set; }

            public int? ec_type { get; set; }

            public DateTime date_from { get; set; }

            public DataloggerInfoTS()
            {
            }
        }

        /// <summary>
        /// pressure_range is a nullable decimal, so a logger record can leave it unset.
        /// </summary>
        public class DataloggerInfo
        {
            public int hardware_id { get; set; }

            public int diver_type { get; set; }

            public decimal? pressure_range { get; set; }

            public DataloggerInfo()
            {
            }
        }

        /// <summary>
        /// Each item in the three lists repeats monitoring_point_id, and nothing here checks that
        /// value against the owning point's ID.
        /// </summary>
        public class MonitoringPointForDiverOfficeModel
        {
            public MonitoringPointForDiverOfficeModel()
            {
                this.baro_sources = new List<BaroSourceTS>();
                this.cable_data = new List<CableDataTS>();
                this.top_of_casings = new List<TopOfCasingTS>();
            }

            public int monitoring_point_id { get; set; }

            public string mon_point_name { get; set; }

            public string location_name { get; set; }

            public List<BaroSourceTS> baro_sources { get; set; }

            public List<CableDataTS> cable_data { get; set; }

            public List<TopOfCasingTS> top_of_casings { get; set; }
        }

        public class TopOfCasingTS
        {
            public int monitoring_point_id { get; set; }

            public decimal toc_elevation { get; set; }

            public TopOfCasingTS()
            {
            }
        }

        /// <summary>
        /// Both lengths are decimals, not doubles, so values are held exactly in base ten.
        /// </summary>
        public class CableDataTS
        {
            public int monitoring_point_id { get; set; }

            public decimal cable_length { get; set; }

            public decimal cable_length_effective { get; set; }

            public CableDataTS()
            {
            }
        }

        /// <summary>
        /// The baro source is identified by a string code, not by a numeric ID.
        /// </summary>
        public class BaroSourceTS
        {
            public int monitoring_point_id { get; set; }

            public string baro_location_code { get; set; }

            public BaroSourceTS()
            {
            }
        }
    }
}
