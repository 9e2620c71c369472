/*
 * Maps a project row to SQLite and JSON, with its export options, file name formats, sample rate
 * and time settings. SampleRateUnit and SampleRateValue parse FieldSampleRate through the same
 * extensions that Location uses, on every read. The selection flag, Time and Locations are not
 * columns, so a load leaves them at their defaults and other code must fill them. Locations relate
 * back through Location.ProjectId.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System.Collections.Generic;
using DiverField.Core.Extensions;

namespace DiverField.Core.Domain
{
    [Table("Projects")]
    public class Project : Entity<int>
    {
        /// <summary>
        /// There is no AutoIncrement, so the id comes from the caller or the JSON source. The JSON
        /// key matches the column name.
        /// </summary>
        [Column("project_id")]
        [JsonProperty("project_id")]
        public override int Id { get; set; }

        [Column("project_name")]
        public string Name { get; set; }

        [Column("vertical_reference_datum_id")]
        public int VerticalReferenceDatumId { get; set; }

        [Column("project_folder")]
        public string ProjectFolder { get; set; }

        [Column("file_name_format_id1")]
        public int FileNameFormatId1 { get; set; }

        [Column("file_name_format_id2")]
        public int FileNameFormatId2 { get; set; }

        [Column("file_name_format_id3")]
        public int FileNameFormatId3 { get; set; }

        [Column("export_on_download")]
        public bool ExportOnDownload { get; set; }

        [Column("export_MON")]
        public bool ExportMon { get; set; }

        [Column("export_CSV")]
        public bool ExportCsv { get; set; }

        [Column("export_NITG")]
        public bool ExportNitg { get; set; }

        [Column("export_DAT")]
        public bool ExportDat { get; set; }

        [Column("project_time_type")]
        public int ProjectTimeType { get; set; }

        [Column("export_XLSX")]
        public int ExportXlsx { get; set; }

        [Column("xlsx_columns")]
        public string XlsxColumns { get; set; }

        [Column("field_sample_rate")]
        public string FieldSampleRate { get; set; }

        [Column("diver_hub_uid")]
        public string DiverHubUid { get; set; }

        [Column("merge_time_series")]
        public string MergeTimeSeries { get; set; }

        [Ignore]
        public DiverOffice.BL.LoggerSampleRateUnit? SampleRateUnit
        {
            get
            {
                return FieldSampleRate.ToSampleRateUnit();
            }
        }

        [Ignore]
        public int? SampleRateValue
        {
            get
            {
                return FieldSampleRate.ToSampleRateValue();
            }
        }

        [Ignore]
        public bool IsSelectedProject { get; set; }

        [Ignore]
        public System.DateTime Time { get; set; }

        /// <summary>
        /// Not stored and not loaded by the table mapping. It is null until the caller assigns the
        /// project's locations.
        /// </summary>
        [Ignore]
        public IList<Location> Locations { get; set; }
    }
}
