/*
 * Declares enums and delegate types shared across the business layer, from chart layout and export
 * choices to device, parameter and type identifiers. Many enums give one value several names; for
 * example, Baudrate.Bd9600 and baud9k6 are both 9600. For such values, Enum.ToString and
 * Enum.GetName return one of the names with no guaranteed choice, so comparisons should use values
 * rather than names.
 */
using System.Collections.Generic;

namespace DiverOffice.BL
{
    public enum AxisID
    {
        TopLeft = 0,
        TopRight = 1,
        BottomLeft = 2,
        BottomRight = 3
    }

    public enum BarometricCompensationMethod
    {
        /// <summary>
        /// Unknown is -1, so it is not the default; default(BarometricCompensationMethod) is None
        /// (0).
        /// </summary>
        Unknown = -1,
        None = 0,
        WaterColumnAboveDiver = 1,
        WaterLevelWithRespectToVerticalReferenceDatumBasedOnCableLength = 2,
        WaterLevelWithRespectToVerticalReferenceDatumBasedOnManualMeasurement = 3,
        WaterLevelWithRespectToTopOfCasingBasedOnCableLength = 4,
        WaterLevelWithRespectToTopOfCasingBasedOnManualMeasurement = 5
    }

    /// <summary>
    /// Member values are the bit rates themselves, so (int)Baudrate.baud115k2 is 115200.
    /// </summary>
    public enum Baudrate
    {
        baud9k6 = 9600,
        baud19k2 = 19200,
        baud115k2 = 115200,
        Bd9600 = baud9k6,
        Bd19200 = baud19k2
    }

    public enum ButtonClicked
    {
        Diver = 0,
        DiverGate = 1,
        Data = 2,
        BaroComp = 3
    }

    public enum ChartAxis
    {
        Left = 0,
        Right = 1
    }

    /// <summary>
    /// none is -1, so the default value 0 is monitoringPoint.
    /// </summary>
    public enum ChartTitleOrder
    {
        none = -1,
        monitoringPoint = 0,
        serialNumber = 1,
        timeInterval = 2
    }

    public enum ChartType
    {
        Line = 0,
        Bar = 1
    }

    /// <summary>
    /// No member is 0, so default(CompensationStatus) is a value that names no status.
    /// </summary>
    public enum CompensationStatus
    {
        Uncompensated = 1,
        Compensated = 2,
        PartiallyCompensated = 3
    }

    /// <summary>
    /// The members take implicit values: Auto is 0 and Semi is 1.
    /// </summary>
    public enum CompensationType
    {
        Auto,
        Semi
    }

    public enum ConductivityRange
    {
        Thirty = 0,
        Eighty = 1,
        HundredTwenty = 2,
        ThreeHundred = 3
    }

    /// <summary>
    /// K1 is an alias of Normal (1) and carries the same StringValue text. No member is 0.
    /// </summary>
    public enum ConductivityType
    {
        [StringValue("Conductivity")]
        Normal = 1,
        [StringValue("Spec.cond.")]
        Special = 2,
        [StringValue("Conductivity")]
        K1 = Normal
    }

    public enum DataDownloadMethod
    {
        All = 0,
        New = 1,
        Backup = 2,
        NonCorrupt = 3,
        Automatic = 4
    }

    public enum DateFormat
    {
        DMY = 0,
        MDY = 1,
        YMD = 2
    }

    public delegate void DelegateProgressBar(EventArgsProgressBar eventArgsProgressBar);

    /// <summary>
    /// NO_COMPENSATION is -1, so the default 0 is STANDARD.
    /// </summary>
    public enum DensityType
    {
        NO_COMPENSATION = -1,
        STANDARD = 0,
        CONSTANT = 1,
        TEMPERATURECORRECTED = 2
    }

    public enum DestinationMap
    {
        location = 0,
        field_sequence_number = 1,
        cablelength = 2,
        topofcasing = 3,
        field_action_diver = 4,
        field_sample_rate = 5,
        field_instructions = 6,
        maxdifferencemanualmeasurementdiver = 7,
        field_max_project_time_and_diver_time_difference = 8
    }

    // Instrument type ids (LoggerTypes.logger_type_id) named in the MON export
    public enum DiverType
    {
        RainDiver = 6,
        DdiverAlt = 7,
        CtdDiverK8 = 9,
        TdDiverZ8 = 10,
        TdDiverK8 = 12,
        FlowManDiver = 13,
        MiniDiverUS = 14,
        MicroDiver = 15,
        CeraDiver = 16,
        CTDDiver = 17,
        BaroDiver = 18,
        TDDiver = 19,
        Baro = 20,
        Diver = 21,
        LinkBaro = 23,
        ExternalBaro1ch = 98,
        ExternalBaro2ch = 99
    }

    public enum EnumExportApprovedData
    {
        ALL = 0,
        Approved = 1,
        Unapproved = 2,
        NULL = 3,
        /// <summary>
        /// None aliases ALL (0), while NULL is a separate member with value 3.
        /// </summary>
        None = ALL
    }

    public enum ExportFileType
    {
        NITG = 0,
        XLSX = 1,
        MON = 2,
        CSV = 3,
        DAT = 4
    }

    public enum FieldDeviceType
    {
        DiverMate = 0,
        DiverPocket = 1
    }

    /// <summary>
    /// As in DensityType, NO_COMPENSATION is -1 and DEFAULT is the 0 default.
    /// </summary>
    public enum GravityType
    {
        NO_COMPENSATION = -1,
        DEFAULT = 0,
        CALCULATED = 1,
        USERDEFINED = 2
    }

    public enum LocationImportStatus
    {
        imported = 0,
        updated = 1,
        notimported = 2,
        importedwitherrors = 3,
        updatedwitherrors = 4
    }

    /// <summary>
    /// Each plural name aliases a singular one; Milliseconds shares value 3 with HalfSecond.
    /// </summary>
    public enum LoggerSampleRateUnit
    {
        Hour = 0,
        Minute = 1,
        Second = 2,
        HalfSecond = 3,
        Hours = Hour,
        Minutes = Minute,
        Seconds = Second,
        Milliseconds = HalfSecond
    }

    /// <summary>
    /// Started is 0, so an unset status reads as Started rather than Unknown (3).
    /// </summary>
    public enum LoggerStatus
    {
        Started = 0,
        Stopped = 1,
        FutureStart = 2,
        Unknown = 3,
        ProgrammedNotCommunicated = 4,
        InvalidMemory = 5
    }

    /// <summary>
    /// Diver type ids (LoggerTypes.logger_type_id, the type number at characters 13-14 of the serial information).
    /// </summary>
    public enum LoggerType
    {
        M1 = 1,
        M2 = 2,
        M3 = 3,
        M4 = 4,
        M5 = 5,
        M6 = 6,
        M7 = 7,
        M8 = 8,
        M9 = 9,
        M10 = 10,
        M11 = 11,
        M12 = 12,
        M13 = 13,
        M14 = 14,
        M15 = 15,
        M16 = 16,
        M17 = 17,
        M18 = 18,
        M19 = 19,
        M20 = 20,
        M21 = 21,
        M22 = 22,
        M23 = 23,
        M24 = 24,
        /// <summary>
        /// eBARO and eMOISTURE break the run at 52 and 53; the last three names alias M18, M20 and
        /// M22.
        /// </summary>
        eBARO = 52,
        eMOISTURE = 53,
        M98 = 98,
        M99 = 99,
        DXTT = M18,
        DXT20 = M20,
        DXTTL = M22
    }

    public enum MergeTimeSeries
    {
        Manual = 0,
        Auto = 1
    }

    public enum MethodListCategory
    {
        All = 0,
        NewTDEditor = 1,
        TD14_15_16 = 2,
        Micro15_Cera16 = 3,
        OldTD = 4,
        NotTD = 5,
        Fixed = 6,
        Average = 7,
        CTD17 = 8,
        DXT19 = 9,
        TD19 = 10,
        TD21 = 11,
        CTD24 = 12,
        None = 13
    }

    /// <summary>
    /// Several names share values: None is 0, Pressure and AbsolutePressure are 1, Flow is 4,
    /// P1P2Level is 5, Level, Depth, DeviceDepth and L_ReferenceMarkBelowSurface are 6, and the
    /// three barometric aliases are 13. EChannel1 to EChannel3 jump to 31 to 33.
    /// </summary>
    public enum ParameterType
    {
        Unknown = 0,
        DiverPressure = 1,
        Temperature = 2,
        Conductivity = 3,
        Flowman = 4,
        CompensatedPressure = 5,
        Length = 6,
        Altitude = 7,
        Rain = 8,
        Intergrator = 9,
        Permittivity = 10,
        Moisture = 11,
        Velocity = 12,
        BaroPressure = 13,
        AirTemperature = 14,
        EChannel1 = 31,
        EChannel2 = 32,
        EChannel3 = 33,
        None = Unknown,
        Pressure = DiverPressure,
        AbsolutePressure = DiverPressure,
        Flow = Flowman,
        P1P2Level = CompensatedPressure,
        Level = Length,
        Depth = Length,
        DeviceDepth = Length,
        L_ReferenceMarkBelowSurface = Length,
        BarometricPressure = BaroPressure,
        Barometric_Pressure = BaroPressure,
        AirPressure = BaroPressure
    }

    public enum PlotPosition
    {
        Top = 0,
        Bottom = 1
    }

    public enum PlotStyle
    {
        Line = 0,
        Bar = 1
    }

    public enum PlotVerticalAxis
    {
        Left = 0,
        Right = 1
    }

    /// <summary>
    /// Same signature as CalibrationProcessEventHandler, but delegate types are distinct, so one
    /// cannot be assigned to the other without wrapping.
    /// </summary>
    public delegate void ProcessingEventHandler(object sender, ProcessEventArgs e);

    /// <summary>
    /// Starts at 1, so the default 0 names no time type.
    /// </summary>
    public enum ProjectTimeType
    {
        SystemTime = 1,
        WinterTime = 2,
        SummerTime = 3,
        UTC = 4
    }

    public enum QuickProgramSettingsMPType
    {
        File = 0,
        Manual = 1,
        NoChange = 2
    }

    /// <summary>
    /// Null is an ordinary member with value 5, not a null reference.
    /// </summary>
    public enum RequestType
    {
        Typeid = 0,
        PressureRange = 1,
        ConductivityRange = 2,
        Reference = 3,
        Temperature = 4,
        Null = 5
    }

    public enum SectionType
    {
        Head = 0,
        Loggersettings = 1,
        Channel = 2,
        ChannelFromDataHead = 3,
        Seriessettings = 4,
        Data = 5,
        ChannelOfESense = 6
    }

    public delegate void SqlCeConversionHandler(bool done, bool success, int percent, string msg);

    public delegate List<TableSchema> SqlTableSelectionHandler(List<TableSchema> schema);

    /// <summary>
    /// Diver aliases ReadingUnit (0).
    /// </summary>
    public enum TypeOfConnectedDevice
    {
        ReadingUnit = 0,
        DiverGate = 1,
        Diver = ReadingUnit,
        BLE = 2,
        WaveNode = 3,
        DiverHard = 4,
        UnitSoft = 5
    }

    /// <summary>
    /// Diver type ids that select a controller (CalibrationController, CalibrationHistoryController).
    /// </summary>
    public enum TypeID
    {
        /// <summary>
        /// Takes its value from LoggerType.M24, so it equals 24. The controllers compare it with an
        /// int type id and treat every other id the same way.
        /// </summary>
        CTD24 = LoggerType.M24
    }

    public enum TypeOfReadingUnit
    {
        ReadingUnit = 0,
        InterfaceCable = 1,
        InterfaceCableWithBaroSensor = 2,
        DiverGate = 3
    }

    public enum XlsxExportColumn
    {
        MonitoringPoint = 0,
        SerialNumber = 1,
        TimeStamp = 2,
        Pressure = 3,
        Temperature = 4,
        Conductivity = 5,
        WaterLevel = 6,
        WaterLevelReference = 7,
        Salinity = 8
    }
}
