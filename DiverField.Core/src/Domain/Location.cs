/*
 * Maps one monitoring location row of the Locations table for SQLite.Net and JSON. It holds the
 * project link, unit ids, control limits, reference settings and field work instructions.
 * Properties marked Ignore are not columns, so a plain table read leaves them unset until other
 * code fills them. The diver action, sample rate unit and sample rate value are read-only views,
 * recomputed from stored strings on every get.
 */
using SQLite.Net.Attributes;
using Newtonsoft.Json;
using DiverField.Core.Extensions;

namespace DiverField.Core.Domain
{
    [Table("Locations")]
    public class Location : Entity<int>
    {
        /// <summary>
        /// SQLite assigns this on insert. The JSON name matches the column name, so serialized
        /// locations use the same key as the table.
        /// </summary>
        [AutoIncrement]
        [Column("location_id")]
        [JsonProperty("location_id")]
        public override int Id { get; set; }

        [Column("project_id")]
        public int ProjectId { get; set; }

        [Column("location")]
        [MaxLength(20)]
        public string Name { get; set; }

        [Column("baro_location_id")]
        public int? BaroLocationId { get; set; }

        [Column("length_unit_id")]
        public int? LengthUnitId { get; set; }

        /// <summary>
        /// Not a column. It stays null after a load unless the caller sets it, and the same holds
        /// for PressureUnit below.
        /// </summary>
        [Ignore]
        public string LengthUnit { get; set; }

        [Column("is_baro")]
        public bool IsBaro { get; set; }

        [Column("top_of_casing")]
        public double? TopOfCasing { get; set; }

        [Column("cable_length")]
        public double? CableLength { get; set; }

        [Column("calculated_cable_length")]
        public double? CalculatedCableLength { get; set; }

        [Column("use_calculated_cable_length")]
        public bool UseCalculatedCableLength { get; set; }

        [Column("water_level_upper_control_limit")]
        public double? WaterLevelUpperControlLimit { get; set; }

        [Column("water_level_lower_control_limit")]
        public double? WaterLevelLowerControlLimit { get; set; }

        [Column("water_level_reference_control_limit")]
        public int WaterLevelReferenceControlLimit { get; set; }

        [Column("water_level_step_detection_threshold")]
        public double? WaterLevelStepDetectionThreshold { get; set; }

        [Column("threshold_unit_id")]
        public int? ThresholdUnitId { get; set; }

        [Column("pressure_unit_id")]
        public int? PressureUnitId { get; set; }

        [Ignore]
        public string PressureUnit { get; set; }

        [Column("diver_manualmeasurement_difference")]
        public double? DiverManualMeasurementDifference { get; set; }

        [Column("barometric_step_detection_threshold")]
        public double? BarometricStepDetectionThreshold { get; set; }

        [Column("barometric_threshold_unit_id")]
        public int? BarometricThresholdUnitId { get; set; }

        [Column("is_reference")]
        public bool IsReference { get; set; }

        [Column("reference_location_id")]
        public int? ReferenceLocationId { get; set; }

        /// <summary>
        /// These four navigation values are not columns. Nothing here loads them, so they are null
        /// after a plain read.
        /// </summary>
        [Ignore]
        public ManualMeasurement LastManualMeasurement { get; set; }

        [Ignore]
        public DataSeries LastDataSeries { get; set; }
        
        [Ignore]
        public LocationLoggerSettings LocationLoggerSettings { get; set; }

        [Ignore]
        public Logger Logger { get; set; }

        /// <summary>
        /// Raw action text that ActionDiver turns into an ActionsEnum. The stored value must spell
        /// an enum member name exactly to map to anything other than None.
        /// </summary>
        [Column("field_action_diver")]
        public string FieldActionDiver { get; set; }

        [Column("field_action_diver_status")]
        public string FieldActionDiverStatus { get; set; }

        [Column("field_action_diver_completed")]
        public bool ActionDiverCompleted { get; set; }

        /// <summary>
        /// This getter is read-only and case-sensitive. An exact member name maps to that member,
        /// while null, empty or any other text falls to default and returns None; for example
        /// "restartdiver" gives None. To change the action, set FieldActionDiver.
        /// </summary>
        [Ignore]
        public ActionsEnum ActionDiver
        {
            get
            {
                switch (FieldActionDiver)
                {
                    case "None":
                        return ActionsEnum.None;
                    case "RestartDiver":
                        return ActionsEnum.RestartDiver;
                    case "ReprogramExistingDiver":
                        return ActionsEnum.ReprogramExistingDiver;
                    case "ReplaceExistingDiver":
                        return ActionsEnum.ReplaceExistingDiver;
                    case "InstallNewDiver":
                        return ActionsEnum.InstallNewDiver;
                    default:
                        return ActionsEnum.None;
                }
            }
        }

        [Column("field_max_project_time_and_diver_time_difference")]
        public decimal? MaxProjectTimeAndDiverTimeDifference { get; set; }

        [Column("field_instructions")]
        public string Instructions { get; set; }

        [Column("field_notes")]
        public string Notes { get; set; }

        [Column("field_sequence_number")]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Raw sample rate text. SampleRateUnit and SampleRateValue parse it through extension
        /// methods on each read.
        /// </summary>
        [Column("field_sample_rate")]
        public string FieldSampleRate { get; set; }

        [Column("field_length_unit_id")]
        public int? FieldLengthUnitId { get; set; }

        [Column("field_compare_diver_to_barometric_pressure")]
        public bool CompareDiverToBarometricPressure { get; set; }

        /// <summary>
        /// Nothing is cached here: every get calls ToSampleRateUnit on FieldSampleRate again.
        /// Project exposes the same pair of computed properties.
        /// </summary>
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
    }
}
